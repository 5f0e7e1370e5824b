/*
 * Turns a minute's input sample and the minutes before it into two signals: an efficiency score
 * with a relevance weight, and a distractedness level. Efficiency weighs keyboard, mouse, click
 * and pasteboard rates by the minute's purpose. Distractedness adds up outlier scores for the
 * current minute and a decaying run of earlier ones. An outlier score measures how rare a minute's
 * purpose and app are within the latest full window of non-away minutes. History is read oldest
 * first, with the newest minute last. Both signals are clamped to 0..1 or come back null when
 * there is nothing to judge.
 */
using System.Collections;
using RalneTec.Core;
namespace RalneTec.Algorithm;

internal static class SignalCalculator
{
    /// <summary>
    /// Iterating every enum value means a feature missing from a purpose's weights contributes zero
    /// instead of being skipped.
    /// </summary>
    private static readonly IReadOnlyList<EfficiencyFeature> efficiencyFeatures = Enum.GetValues<EfficiencyFeature>();

    public static MinuteSignals Signals(DerivedMinute @for, Sample? sample, IReadOnlyList<DerivedMinute> history,
        IReadOnlySet<ContextMetric> disabledMetrics)
    {
        var (score, relevance) = Efficiency(@for, sample, disabledMetrics);
        return new(score, relevance, Distractedness(@for, history));
    }

    public static Efficiency Efficiency(DerivedMinute of, Sample? sample, IReadOnlySet<ContextMetric> disabledMetrics)
    {
        // No score is given for inactive minutes or minutes without a sample. If any efficiency
        // metric is disabled, the whole score is dropped rather than computed from the remaining
        // features.
        if (of.Mode.IsActive() is false
            || sample is null
            || disabledMetrics.Overlaps(Weights.EfficiencyMetrics))
            return RalneTec.Algorithm.Efficiency.None;
        var features = EfficiencyFeatures(sample);
        // A purpose with no weight table gets an empty one, so the sum stays 0.
        var weights = Weights.EfficiencyWeights.GetValueOrDefault(of.Purpose) ?? new Dictionary<EfficiencyFeature, double>();
        var sum = 0d;
        foreach (var feature in efficiencyFeatures)
            sum += weights.GetValueOrDefault(feature) * features.GetValueOrDefault(feature);
        // Work purposes and all other purposes get different relevance constants.
        var relevance = Weights.WorkPurposes.Contains(of.Purpose) ? Weights.WorkEfficiencyRelevance : Weights.OtherEfficiencyRelevance;
        return new(Clamped(sum), relevance);
    }

    public static IReadOnlyDictionary<EfficiencyFeature, double> EfficiencyFeatures(Sample of)
    {
        // Adds the two counts so that the modifier share is a fraction of all presses. For
        // example, 30 keys and 10 modifiers give 10 / 40 = 0.25, and zero presses give 0.
        double total = of.KeyPresses + of.ModifierPresses;
        return new Dictionary<EfficiencyFeature, double>
        {
            [EfficiencyFeature.ModifierShare] = total > 0 ? of.ModifierPresses / total : 0,
            [EfficiencyFeature.KeyRate] = Share(of.KeyPresses, Weights.ReferenceKeyPressesPerMinute),
            [EfficiencyFeature.MouseMovement] = Share(of.MouseDistance, Weights.ReferenceMouseDistancePerMinute),
            [EfficiencyFeature.ClickRate] = Share(of.Clicks, Weights.ReferenceClicksPerMinute),
            [EfficiencyFeature.PasteboardRate] = Share(of.PasteboardChanges, Weights.ReferencePasteboardChangesPerMinute)
        };
    }

    public static double? OutlierScore(DerivedMinute of, IReadOnlyList<DerivedMinute> history)
    {
        // Returns null for away minutes or when the history does not end in a full theme window.
        // Otherwise the result is 0 or the larger outlier weight that applies.
        if (of.Mode.IsAway() || ThemeMinutes(history) is not { } theme)
            return null;
        double themeCount = theme.Count;
        var score = 0d;
        // A value is rare when its share of the theme falls below ReferenceThemeShare. For
        // example, 2 matches in a 20-minute theme give a share of 0.1.
        bool IsRare(Func<DerivedMinute, bool> matches) => theme.Count(matches) / themeCount < Weights.ReferenceThemeShare;
        if (IsRare(minute => minute.Purpose == of.Purpose))
            score = Math.Max(score, Weights.OutlierWeights.GetValueOrDefault(OutlierLevel.Purpose));
        if (of.FocusedApp is { } app && IsRare(minute => minute.FocusedApp == app))
            score = Math.Max(score, Weights.OutlierWeights.GetValueOrDefault(OutlierLevel.App));
        return score;
    }

    /// <summary>Latest unbroken non-away minutes, capped at 20; shorter trailing windows are not themes.</summary>
    public static IReadOnlyList<DerivedMinute>? ThemeMinutes(IReadOnlyList<DerivedMinute> before)
    {
        var minutes = new List<DerivedMinute>();
        // Walks backward from the newest minute, so the returned list is newest first. An away
        // minute ends the run early.
        for (var index = before.Count - 1; index >= 0; index--)
        {
            var minute = before[index];
            if (minute.Mode.IsAway() || minutes.Count == Weights.ThemeWindowMinutes)
                break;
            minutes.Add(minute);
        }
        return minutes.Count == Weights.ThemeWindowMinutes ? minutes : null;
    }

    public static double? Distractedness(DerivedMinute of, IReadOnlyList<DerivedMinute> history)
    {
        // A null outlier score for the current minute makes the whole signal null.
        if (OutlierScore(of, history) is not { } total)
            return null;
        var decay = 1d;
        // The decay compounds with each step back. With a factor of 0.5, the minutes one and two
        // back count at 0.5 and 0.25. Walking stops at the start of history or at the first away
        // minute.
        for (var age = 1; age < Weights.DistractionWindowMinutes; age++)
        {
            var previous = history.Count - age;
            if (previous < 0 || history[previous].Mode.IsAway())
                break;
            decay *= Weights.DistractionDecayFactor;
            // Each earlier minute is judged against only the history before it. A null score there
            // counts as zero.
            total += decay * (OutlierScore(history[previous], new ListPrefix<DerivedMinute>(history, previous)) ?? 0);
        }
        return Clamped(total / Weights.ReferenceOutlierSum);
    }

    /// <summary>
    /// Caps the ratio at 1, so any count at or above the reference counts as full.
    /// </summary>
    public static double Share(double count, double of) => Math.Min(count / of, 1);
    public static double Clamped(double value) => Math.Min(Math.Max(value, 0), 1);
}

/// <summary>
/// Read-only view of the first Count items of a list, reading through to the source list on each
/// access.
/// </summary>
internal sealed class ListPrefix<T> : IReadOnlyList<T>
{
    private readonly IReadOnlyList<T> source;
    public ListPrefix(IReadOnlyList<T> list, int count) { source = list; Count = count; }
    public int Count { get; }
    /// <summary>
    /// The unsigned cast also makes negative indices fail the bounds check.
    /// </summary>
    public T this[int index] => (uint)index < (uint)Count ? source[index] : throw new ArgumentOutOfRangeException(nameof(index));
    public IEnumerator<T> GetEnumerator() { for (var index = 0; index < Count; index++) yield return source[index]; }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
