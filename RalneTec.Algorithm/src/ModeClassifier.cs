/*
 * Classifies one Sample into a Mode with an intensity. Classify first applies gates in a fixed
 * order: absent, talking, idle, watching, then pausing. Any gated result has intensity 0.
 * Otherwise the active modes with positive weighted seconds are ranked: most weighted seconds
 * first, then the previous mode, then position in ActiveModes. The top mode's intensity combines
 * its event rates with the input-active time.
 */
using RalneTec.Core;

namespace RalneTec.Algorithm;

internal static class ModeClassifier
{
    /// <summary>
    /// This order is the last tie-breaker in Rank, through CanonicalIndex.
    /// </summary>
    public static readonly IReadOnlyList<Mode> ActiveModes = new[] { Mode.Typing, Mode.Clicking, Mode.Scrolling, Mode.Navigating };

    public static ModeClassification Classify(
        Sample? sample,
        bool isAbsent,
        bool isIdle,
        Mode? previousMode,
        bool isMusic = false)
    {
        if (sample is null || isAbsent) return Gated(Mode.Absent);
        // Talking is tested before idle, so enough microphone time yields Talking even when the
        // sample is idle.
        if (sample.MicrophoneSeconds >= Weights.TalkingMicrophoneThresholdSeconds) return Gated(Mode.Talking);
        var quiet = sample.InputActiveSeconds <= Weights.LowInputThresholdSeconds;
        var watchable = quiet && HasWatchableMedia(sample, isMusic);
        var watchableVideo = quiet && HasWatchableVideo(sample, isMusic);
        // An idle sample becomes Watching only through focused-app video; output seconds alone
        // leave it Idle. Watchable video implies watchable media, so the next line catches it.
        if (isIdle && !watchableVideo) return Gated(Mode.Idle);
        if (watchable) return Gated(Mode.Watching);
        if (quiet) return Gated(Mode.Pausing);

        var candidates = ActiveModes
            .Where(mode => WeightedSeconds(mode, sample) > 0)
            .ToList();
        var ranked = Rank(candidates, sample, previousMode);
        // Ranked is empty when input was active but no active mode has positive weighted seconds,
        // for example when all four activity seconds are zero.
        if (ranked.Count == 0) return Gated(Mode.Pausing);

        var dominant = ranked[0];
        return new ModeClassification(dominant, Intensity(dominant, sample));
    }

    /// <summary>
    /// Either output or video time can reach the threshold, but music always fails this test.
    /// </summary>
    public static bool HasWatchableMedia(Sample sample, bool isMusic) =>
        !isMusic && Math.Max(sample.FocusedAppOutputSeconds, sample.FocusedAppVideoSeconds) >= Weights.WatchingMediaThresholdSeconds;

    public static bool HasWatchableVideo(Sample sample, bool isMusic) =>
        !isMusic && sample.FocusedAppVideoSeconds >= Weights.WatchingMediaThresholdSeconds;

    /// <summary>
    /// A mode with no entry in ActivitySecondsWeights is weighted 1.
    /// </summary>
    public static double WeightedSeconds(Mode of, Sample @in) =>
        ActivitySeconds(of, @in) * Weights.ActivitySecondsWeights.GetValueOrDefault(of, 1);

    public static int ActivitySeconds(Mode of, Sample @in) => of switch
    {
        Mode.Typing => @in.KeyPressSeconds,
        Mode.Clicking => @in.PointerSeconds,
        Mode.Scrolling => @in.ScrollSeconds,
        Mode.Navigating => @in.SwitchSeconds,
        _ => 0,
    };

    /// <summary>
    /// Each primary activity adds its count divided by its per-minute reference. The sum is capped
    /// at 1 and multiplied by the input-active share of a minute, which is also capped at 1.
    /// </summary>
    public static double Intensity(Mode of, Sample @in)
    {
        var primaryLevel = 0d;
        foreach (var (value, capacity) in PrimaryActivities(of, @in))
            primaryLevel += value / capacity;
        var duration = @in.InputActiveSeconds / TimeUnits.SecondsPerMinute;
        return Math.Min(primaryLevel, 1) * Math.Min(duration, 1);
    }

    /// <summary>
    /// Clicking has two activities. For example, 10 clicks against a reference of 20 plus 5 drags
    /// against 10 gives a level of 0.5 + 0.5 = 1. Modes outside ActiveModes have none, so their
    /// level is 0.
    /// </summary>
    public static IReadOnlyList<(double value, double capacity)> PrimaryActivities(Mode of, Sample @in) => of switch
    {
        Mode.Typing => [(@in.KeyPresses, Weights.ReferenceKeyPressesPerMinute)],
        Mode.Clicking => [(@in.Clicks, Weights.ReferenceClicksPerMinute), (@in.Drags, Weights.ReferenceDragsPerMinute)],
        Mode.Scrolling => [(@in.ScrollTicks, Weights.ReferenceScrollTicksPerMinute)],
        Mode.Navigating => [(@in.FocusSwitches, Weights.ReferenceFocusSwitchesPerMinute)],
        _ => [],
    };

    public static IReadOnlyList<Mode> Rank(IReadOnlyList<Mode> modes, Sample @in, Mode? previousMode)
    {
        var ranked = modes.ToList();
        ranked.Sort((left, right) =>
        {
            var leftSeconds = WeightedSeconds(left, @in);
            var rightSeconds = WeightedSeconds(right, @in);
            // The comparison is reversed, so higher weighted seconds sort first.
            if (leftSeconds != rightSeconds) return rightSeconds.CompareTo(leftSeconds);
            var leftPrevious = left == previousMode;
            var rightPrevious = right == previousMode;
            // On equal weighted seconds the previous mode goes first, which keeps the result from
            // switching between tied modes.
            if (leftPrevious != rightPrevious) return leftPrevious ? -1 : 1;
            return CanonicalIndex(left).CompareTo(CanonicalIndex(right));
        });
        return ranked;
    }

    public static ModeClassification Gated(Mode mode) => new(mode, 0);
    private static int CanonicalIndex(Mode of)
    {
        for (var index = 0; index < ActiveModes.Count; index++)
            if (ActiveModes[index] == of) return index;
        // Modes not in ActiveModes sort after all of them.
        return ActiveModes.Count;
    }
}
