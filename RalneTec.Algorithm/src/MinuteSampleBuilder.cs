/*
 * Builds one minute's Sample from the session buckets recorded in it, or returns null when there
 * are none. Buckets are put in a fixed order: by the start of their focus session, then by
 * identifier. The first bucket supplies device and timezone. The bucket with the most interaction
 * samples supplies the session, app and role. Counts are summed across buckets, second figures are
 * capped at sixty, and media seconds are scaled from sample ratios. Microphone coverage comes from
 * MediaCoverage, and the result pairs the sample with the dominant session and whether a
 * microphone session overlapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalneTec.Core;

namespace RalneTec.Algorithm;

internal static class MinuteSampleBuilder
{
    public static MinuteSample? Build(
        DateInterval minute,
        IReadOnlyList<SessionMinute> buckets,
        IReadOnlyDictionary<Guid, FocusSession> sessionsByIdentifier,
        int focusSwitches,
        int switchSeconds,
        IReadOnlyList<MediaSession> mediaSessions,
        DateTimeOffset now)
    {
        // Sorting first makes the chosen first and dominant buckets independent of the order the
        // caller passed them in.
        var ordered = buckets
            .OrderBy(bucket => BucketOrderStart(bucket, sessionsByIdentifier))
            .ThenBy(bucket => UuidString(bucket.SessionIdentifier), StringComparer.Ordinal)
            .ToList();
        if (ordered.Count == 0) return null;

        var first = ordered[0];
        // The busiest bucket gives the minute's session and role, and a tie keeps the first of them.
        var dominant = first;
        foreach (var bucket in ordered.Skip(1))
        {
            if (bucket.InteractionSampleCount > dominant.InteractionSampleCount) dominant = bucket;
        }

        // A bucket whose session is not in the dictionary yields a null session, and so a null app
        // in the sample.
        var dominantSession = sessionsByIdentifier.GetValueOrDefault(dominant.SessionIdentifier);
        // Seconds of the minute covered by microphone sessions.
        var mediaSeconds = MediaCoverage.Seconds(MediaStream.AudioInput, minute, mediaSessions, now);

        // Clamping happens after summing, so two buckets with 40 input seconds each give 60, not
        // 80.
        var sample = new Sample(
            minute.Start,
            first.DeviceIdentifier,
            first.Timezone,
            Sum(ordered, bucket => bucket.KeyPresses),
            Sum(ordered, bucket => bucket.ModifierPresses),
            Sum(ordered, bucket => bucket.Clicks),
            Sum(ordered, bucket => bucket.Drags),
            Sum(ordered, bucket => bucket.ScrollTicks),
            ordered.Sum(bucket => bucket.MouseDistance),
            Sum(ordered, bucket => bucket.PasteboardChanges),
            ClampedToMinute(Sum(ordered, bucket => bucket.SamplesWithInput)),
            ClampedToMinute(Sum(ordered, KeyPressSamples)),
            ClampedToMinute(Sum(ordered, PointerSamples)),
            ClampedToMinute(Sum(ordered, ScrollSamples)),
            focusSwitches,
            ClampedToMinute(switchSeconds),
            dominantSession?.App,
            dominant.DominantRole,
            Sum(ordered, bucket => bucket.CharactersAdded),
            ClampedToMinute(ScaledSeconds(ordered,
                bucket => bucket.SamplesWithForegroundAudio, bucket => bucket.MediaSampleCount)),
            ClampedToMinute(ScaledSeconds(ordered,
                bucket => bucket.SamplesWithForegroundVideo, bucket => bucket.MediaSampleCount)),
            ClampedToMinute(WholeSeconds(mediaSeconds)),
            0);

        // Any positive coverage counts as an overlap, even 0.4 seconds, which WholeSeconds rounds
        // to 0 in the sample itself.
        return new MinuteSample(sample, dominantSession, MicrophoneOverlaps: mediaSeconds > 0);
    }

    /// <summary>
    /// Buckets without a known session sort after all others.
    /// </summary>
    public static DateTimeOffset BucketOrderStart(SessionMinute bucket, IReadOnlyDictionary<Guid, FocusSession> sessionsByIdentifier)
        => !sessionsByIdentifier.TryGetValue(bucket.SessionIdentifier, out var session)
            ? DateTimeOffset.MaxValue : session.Start;

    /// <summary>
    /// The uppercase D format gives the string compared ordinally to break ties between buckets of
    /// equal start.
    /// </summary>
    public static string UuidString(Guid identifier) => identifier.ToString("D").ToUpperInvariant();

    // Whether the bucket carries per-sample activity counts: some of them are nonzero, or there was no
    // activity to count. Otherwise they are estimated from the raw counts, capped at the input samples.
    public static bool RecordedActivitySamples(SessionMinute bucket)
        => bucket.SamplesWithKeyPresses + bucket.SamplesWithPointerActions + bucket.SamplesWithScrollTicks > 0
           || bucket.KeyPresses + bucket.Clicks + bucket.Drags + bucket.ScrollTicks == 0;

    /// <summary>
    /// Without recorded per-sample counts, 5 key presses over 3 input samples are estimated as 3
    /// key-press samples.
    /// </summary>
    public static int KeyPressSamples(SessionMinute bucket)
        => RecordedActivitySamples(bucket)
            ? bucket.SamplesWithKeyPresses : Math.Min(bucket.KeyPresses, bucket.SamplesWithInput);

    public static int PointerSamples(SessionMinute bucket)
        => RecordedActivitySamples(bucket)
            ? bucket.SamplesWithPointerActions : Math.Min(bucket.Clicks + bucket.Drags, bucket.SamplesWithInput);

    public static int ScrollSamples(SessionMinute bucket)
        => RecordedActivitySamples(bucket) ? bucket.SamplesWithScrollTicks : Math.Min(bucket.ScrollTicks, bucket.SamplesWithInput);

    public static int Sum(IReadOnlyList<SessionMinute> buckets, Func<SessionMinute, int> field)
    {
        var total = 0;
        foreach (var bucket in buckets) total = total + field(bucket);
        return total;
    }

    // The observed seconds the count has a reading for, scaled to the bucket; a bucket with nothing
    // to scale against adds nothing.
    public static int ScaledSeconds(
        IReadOnlyList<SessionMinute> buckets, Func<SessionMinute, int> count, Func<SessionMinute, int> of)
    {
        var seconds = 0;
        foreach (var bucket in buckets)
        {
            var total = of(bucket);
            // Multiplying before the integer division keeps precision: 10 of 30 samples over 45
            // observed seconds gives 450 / 30 = 15. Any remainder is dropped per bucket.
            if (total > 0) seconds = seconds + (count(bucket) * bucket.ObservedSeconds / total);
        }
        return seconds;
    }

    /// <summary>
    /// Rounds halves upward, so 29.5 becomes 30 and 29.4 becomes 29.
    /// </summary>
    public static int WholeSeconds(double seconds) => (int)Math.Floor(seconds + 0.5);

    // Caps a count of seconds at the sixty seconds of a minute.
    public static int ClampedToMinute(int seconds) => Math.Min(seconds, 60);
}
