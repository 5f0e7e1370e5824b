/*
 * Turns one day's recorded sessions, per-minute samples, events and idle setting into one derived
 * row for each whole minute elapsed before now. MinuteInputs first prepares the inputs for each
 * minute. It indexes the minute samples of non-blocked sessions and the session starts by minute,
 * and pairs absence events into intervals. For each minute it builds a sample, marks absence,
 * looks up purpose weights and tracks the idle run with a QuietRun. The internal Derive then walks
 * those inputs strictly in order. Each row's mode and purpose depend on the previous row, and its
 * signals depend on all earlier rows. Meters are applied over the finished list. Merge, EventOrder
 * and MergeOrder fix an ordering so that results do not depend on input order.
 */
namespace RalneTec.Algorithm;

using RalneTec.Core;

/// <summary>
/// The shared derivation pipeline:
/// samples, events, and idle minutes → one <see cref="DerivedMinute"/>
/// row per minute, in sequence.
/// </summary>
public static class DerivationPipeline
{
    /// <summary>
    /// Derives every minute of one UTC day from recorded inputs, with
    /// minutes after <paramref name="now"/> excluded from every average or sum.
    /// </summary>
    public static IReadOnlyList<DerivedMinute> Derive(DerivationInput input, DateTimeOffset now) =>
        Derive(MinuteInputs(input, now), input.DisabledMetrics);

    /// <summary>Derives rows from already-prepared per-minute inputs.</summary>
    internal static IReadOnlyList<DerivedMinute> Derive(
        IReadOnlyList<MinuteInput> minuteInputs,
        IReadOnlySet<ContextMetric>? disabledMetrics = null)
    {
        // A null set becomes the shared empty set, so code further down never has to handle null.
        var disabled = disabledMetrics ?? noDisabledMetrics;
        var rows = new List<DerivedMinute>(minuteInputs.Count);
        foreach (var input in minuteInputs)
        {
            // The first minute has no predecessor, so classification and purpose resolution get
            // null instead of a previous mode and purpose.
            DerivedMinute? previous = rows.Count > 0 ? rows[^1] : null;

            // Sequential heuristics: mode, then purpose, then base signals.
            var classification = ModeClassifier.Classify(
                input.Sample, input.IsAbsent, input.IsIdle, previous?.Mode, input.PurposeWeights.IsMusic);
            // Purpose is resolved after classification because it takes the freshly classified
            // mode as input.
            var purpose = PurposeResolver.Resolve(input.PurposeWeights, classification.Mode, previous?.Purpose);

            // The row is built with empty signals and meters first, because SignalCalculator needs
            // the row itself. Meters are filled in later over the whole list.
            var derived = new DerivedMinute(
                input.MinuteStart,
                classification.Mode,
                classification.Intensity,
                purpose,
                input.Sample?.FocusedApp,
                AlgorithmVersion.Current,
                input.Sample?.CharactersAdded ?? 0,
                MinuteSignals.None,
                MinuteMeters.None);
            // At this point rows holds only the earlier minutes, because the current row is
            // appended after its signals are known.
            MinuteSignals signals = SignalCalculator.Signals(
                derived, input.Sample, rows, disabled);

            // The record copy carries the computed signals. It becomes the "previous" row for the
            // next minute.
            rows.Add(derived with { Signals = signals });
        }

        // One sample is passed per row, in the same order. For minutes without a sample the entry
        // is null; the null-forgiving operator changes no value.
        return MeterCalculator.ApplyMeters(rows, minuteInputs.Select(input => input.Sample!).ToList());
    }

    /// <summary>Prepares one <see cref="MinuteInput"/> for every minute of the day.</summary>
    internal static IReadOnlyList<MinuteInput> MinuteInputs(DerivationInput day, DateTimeOffset now)
    {
        DateInterval target_day = day.Day;
        DateTimeOffset derived_end = MediaCoverage.Min(now, target_day.End);
        // This counts whole minutes from the day start to the earlier of now and the day end.
        // Example: now is 00:02:59 → 179 s / 60 = 2.98 → floor 2. The minute still in progress
        // gets no row.
        var count = (int)Math.Floor(derived_end.TimeIntervalSince(target_day.Start) / TimeUnits.SecondsPerMinute);
        // If now is at or before the day start, there is nothing to derive.
        if (count <= 0) return [];

        // ------------------------------------------------------------------
        // 1. Minute samples keyed by derived minute index, in stored order.
        // ------------------------------------------------------------------
        var sessions = new Dictionary<Guid, FocusSession>();
        // TryAdd keeps the first session seen for each Id and ignores later duplicates.
        foreach (FocusSession session in day.Sessions)
            sessions.TryAdd(session.Id, session);

        var samples = new Dictionary<int, List<SessionMinute>>();
        var observedIndexes = new HashSet<int>();
        foreach (SessionMinute minute in day.Minutes)
        {
            // Minutes outside [0, count) are dropped, including any at or after the last whole
            // elapsed minute.
            if (MinuteIndex(minute.MinuteStart, target_day, count) is not { } index)
                continue;
            // The index is recorded before the blocked check. Minutes of blocked sessions
            // therefore still count as observed when placing unmatched absence ends, although
            // their samples are discarded.
            observedIndexes.Add(index);
            // A minute whose session Id is unknown is kept; only a known, blocked session excludes
            // it.
            if (sessions.TryGetValue(minute.SessionIdentifier, out FocusSession? session) && session.IsBlocked)
                continue;
            if (!samples.TryGetValue(index, out List<SessionMinute>? list))
            {
                list = [];
                samples[index] = list;
            }
            list.Add(minute);
        }
        // Ends are sorted ascending so LatestObservedEnd can scan from the back.
        List<DateTimeOffset> observedEnds = observedIndexes.Order()
            .Select(index => EndOfMinute(target_day, index)).ToList();

        // ------------------------------------------------------------------
        // 2. Session starts per derived minute, and their distinct start seconds.
        // ------------------------------------------------------------------
        var sessionStarts = new Dictionary<int, int>();
        var startSeconds = new Dictionary<int, HashSet<int>>();
        foreach (FocusSession session in day.Sessions)
        {
            if (MinuteIndex(session.Start, target_day, count) is not { } index) continue;
            // This loop runs over day.Sessions, not the de-duplicated dictionary, so every listed
            // session starting in the minute is counted.
            sessionStarts[index] = sessionStarts.GetValueOrDefault(index, 0) + 1;
            if (!startSeconds.TryGetValue(index, out HashSet<int>? set))
            {
                set = [];
                startSeconds[index] = set;
            }
            // Offsets are whole seconds from the day start, and the set keeps only distinct
            // values. Example: starts at 09:00:05, 09:00:05 and 09:00:40 give a start count of 3
            // but 2 distinct seconds.
            set.Add((int)Math.Floor(session.Start.TimeIntervalSince(target_day.Start)));
        }

        // ------------------------------------------------------------------
        // 3. Absence intervals, paired start → end per (start,end): a start
        //    kind has at most one pending start, the earliest. An end whose
        //    start was lost opens at the end of the latest derived minute
        //    observed before it; if nothing was observed before it, at the
        //    start of the day.
        // ------------------------------------------------------------------
        IReadOnlyList<DateInterval> absence_intervals = PairedIntervals(
            day.Events.Where(item => item.Date < derived_end).OrderBy(item => item, EventOrder).ToList(),
            AbsenceEndByStart,
            target_day,
            derived_end,
            date => LatestObservedEnd(observedEnds, date) ?? target_day.Start);

        // ------------------------------------------------------------------
        // 4. Per-minute state that crosses row boundaries (the idle run).
        // ------------------------------------------------------------------
        var quietRun = new QuietRun(day.IdleMinutes);

        var inputs = new List<MinuteInput>(count);
        for (var index = 0; index < count; index++)
        {
            var span = new DateInterval(target_day.Start.AddingTimeInterval(index * TimeUnits.SecondsPerMinute),
                EndOfMinute(target_day, index));
            // Absence is tested at this single instant, so an absence interval that misses it
            // leaves the minute present.
            DateTimeOffset midpoint = span.Start.AddingTimeInterval(TimeUnits.SecondsPerMinute * TimeUnits.MidpointFraction);

            // A sample is built only for minutes holding at least one non-blocked session minute.
            // The switch figure passed is the number of distinct start seconds.
            MinuteSample? sample = samples.TryGetValue(index, out List<SessionMinute>? list)
                ? MinuteSampleBuilder.Build(
                    span, list, sessions,
                    sessionStarts.GetValueOrDefault(index, 0),
                    startSeconds.TryGetValue(index, out HashSet<int>? switched) ? switched.Count : 0,
                    day.MediaSessions, now)
                : null;

            // A minute with no sample is absent whatever the events say.
            bool isAbsent = sample is null || Covers(absence_intervals, midpoint);

            // The lookup also runs for minutes without a sample, with a null app and host.
            PurposeWeights purpose = PurposeResolver.Lookup(
                sample?.Sample.FocusedApp, sample?.Host, day.PurposeTable);
            // The run must advance once per minute in index order. Any minute that is not quiet,
            // absent ones included, resets it.
            int idleMinutes = quietRun.Advance(QuietRun.IsQuiet(
                sample, isAbsent, purpose.IsMusic));
            // The idle count is written into a copy of the observed sample. Minutes without a
            // sample stay null.
            Sample? finalized_sample = sample?.Sample is { } observed
                ? observed with { IdleMinutes = idleMinutes }
                : null;

            // A minute is flagged idle only once its quiet run has passed the threshold.
            inputs.Add(new MinuteInput(span.Start, finalized_sample, isAbsent, idleMinutes > 0, purpose));
        }

        return inputs;
    }

    /// <summary>The derived samples (one per observed minute) of a day.</summary>
    internal static IReadOnlyList<Sample> MinuteSamples(DerivationInput day, DateTimeOffset now) =>
        MinuteInputs(day, now).Where(input => input.Sample is not null).Select(input => input.Sample!).ToList();

    /// <summary>Merges samples of one minute from several devices.</summary>
    internal static Sample? Merge(IReadOnlyList<Sample> samples)
    {
        // Sorting first fixes which sample supplies the base fields and the first focused app, so
        // the result does not depend on the order of the list.
        List<Sample> ordered = samples.OrderBy(sample => sample, MergeOrder).ToList();
        // Empty input yields null.
        if (ordered.Count == 0) return null;

        // Fields that are not combined below, such as device, minute start and timezone, come from
        // the first sample in merge order.
        Sample merged = ordered[0];
        foreach (Sample sample in ordered.Skip(1))
        {
            // Counts are summed, timed fields take the largest value of any single device, and
            // idle minutes take the smallest. Example: key presses 10 and 5 → 15, while active
            // seconds 40 and 30 → 40.
            merged = merged with
            {
                KeyPresses = merged.KeyPresses + sample.KeyPresses,
                ModifierPresses = merged.ModifierPresses + sample.ModifierPresses,
                Clicks = merged.Clicks + sample.Clicks,
                Drags = merged.Drags + sample.Drags,
                ScrollTicks = merged.ScrollTicks + sample.ScrollTicks,
                MouseDistance = merged.MouseDistance + sample.MouseDistance,
                PasteboardChanges = merged.PasteboardChanges + sample.PasteboardChanges,
                FocusSwitches = merged.FocusSwitches + sample.FocusSwitches,
                CharactersAdded = merged.CharactersAdded + sample.CharactersAdded,
                InputActiveSeconds = Math.Max(merged.InputActiveSeconds, sample.InputActiveSeconds),
                KeyPressSeconds = Math.Max(merged.KeyPressSeconds, sample.KeyPressSeconds),
                PointerSeconds = Math.Max(merged.PointerSeconds, sample.PointerSeconds),
                ScrollSeconds = Math.Max(merged.ScrollSeconds, sample.ScrollSeconds),
                SwitchSeconds = Math.Max(merged.SwitchSeconds, sample.SwitchSeconds),
                FocusedAppOutputSeconds = Math.Max(merged.FocusedAppOutputSeconds, sample.FocusedAppOutputSeconds),
                FocusedAppVideoSeconds = Math.Max(merged.FocusedAppVideoSeconds, sample.FocusedAppVideoSeconds),
                MicrophoneSeconds = Math.Max(merged.MicrophoneSeconds, sample.MicrophoneSeconds),
                IdleMinutes = Math.Min(merged.IdleMinutes, sample.IdleMinutes),
            };
            // The first focused app in merge order wins, and its role is taken with it so the two
            // stay a matching pair.
            if (merged.FocusedApp is null && sample.FocusedApp is not null)
                merged = merged with { FocusedApp = sample.FocusedApp, FocusedRole = sample.FocusedRole };
        }
        return merged;
    }

    /// <summary>Whether any interval contains the supplied instant.</summary>
    internal static bool Covers(IReadOnlyList<DateInterval> intervals, DateTimeOffset date) =>
        intervals.Any(interval => interval.Start <= date && date < interval.End);

    // MARK: - Internals

    internal static readonly IReadOnlyDictionary<EventKind, EventKind> AbsenceEndByStart =
        new Dictionary<EventKind, EventKind>
        {
            [EventKind.DisplaySlept] = EventKind.DisplayWoke,
            [EventKind.Slept] = EventKind.Woke,
            [EventKind.ScreenLocked] = EventKind.ScreenUnlocked,
            [EventKind.ScreensaverStarted] = EventKind.ScreensaverStopped,
            [EventKind.Stopped] = EventKind.Started,
        };

    private static readonly IReadOnlySet<ContextMetric> noDisabledMetrics =
        new HashSet<ContextMetric>();

    /// <summary>
    /// This gives a total order: date, then the ordinal kind string, then the Id string. Events at
    /// the same instant therefore always pair the same way.
    /// </summary>
    internal static readonly IComparer<Event> EventOrder = Comparer<Event>.Create((left, right) =>
    {
        var date = left.Date.CompareTo(right.Date);
        if (date != 0) return date;
        var kind = string.CompareOrdinal(left.Kind.RawValue(), right.Kind.RawValue());
        if (kind != 0) return kind;
        return string.CompareOrdinal(MinuteSampleBuilder.UuidString(left.Id), MinuteSampleBuilder.UuidString(right.Id));
    });

    /// <summary>
    /// Device identifier sorts first. A null focused app compares as an empty string.
    /// </summary>
    internal static readonly IComparer<Sample> MergeOrder = Comparer<Sample>.Create((left, right) =>
    {
        var device = string.CompareOrdinal(left.DeviceIdentifier, right.DeviceIdentifier);
        if (device != 0) return device;
        var minute = left.MinuteStart.CompareTo(right.MinuteStart);
        if (minute != 0) return minute;
        var timezone = string.CompareOrdinal(left.Timezone, right.Timezone);
        if (timezone != 0) return timezone;
        var app = string.CompareOrdinal(left.FocusedApp ?? "", right.FocusedApp ?? "");
        if (app != 0) return app;
        return string.CompareOrdinal(left.FocusedRole.RawValue(), right.FocusedRole.RawValue());
    });

    /// <summary>Zero-based derived-minute index of an observed time, if within the day.</summary>
    internal static int? MinuteIndex(DateTimeOffset of, DateInterval day, int count)
    {
        // Flooring sends instants before the day start to negative indexes, which are rejected.
        // Example: 330 s → 5; −30 s → −1 → null.
        var idx = Math.Floor(of.TimeIntervalSince(day.Start) / TimeUnits.SecondsPerMinute);
        return idx >= 0 && idx < count ? (int)idx : null;
    }

    /// <summary>Pairs starts with ends into intervals; unmatched ends take their start from the supplied closer.</summary>
    internal static IReadOnlyList<DateInterval> PairedIntervals(
        IReadOnlyList<Event> events,
        IReadOnlyDictionary<EventKind, EventKind> endByStart,
        DateInterval day,
        DateTimeOffset end,
        Func<DateTimeOffset, DateTimeOffset> unmatchedEndStart)
    {
        var startByEnd = new Dictionary<EventKind, EventKind>();
        // This inverts the map. If two starts shared one end kind, only the first seen would be
        // kept.
        foreach (var (start, finish) in endByStart) startByEnd.TryAdd(finish, start);

        // Each start kind has at most one open start. TryAdd below keeps the earliest and ignores
        // repeats until an end arrives.
        var pending = new Dictionary<EventKind, DateTimeOffset>();
        var intervals = new List<DateInterval>();

        // Every interval is clipped to [day start, end]. One that becomes empty or inverted after
        // clipping is dropped.
        void Append(DateTimeOffset start, DateTimeOffset finish)
        {
            var s = MediaCoverage.Max(start, day.Start);
            var e = MediaCoverage.Min(finish, end);
            if (s < e) intervals.Add(new DateInterval(s, e));
        }

        foreach (Event item in events)
        {
            if (endByStart.ContainsKey(item.Kind))
            {
                pending.TryAdd(item.Kind, item.Date);
            }
            else if (startByEnd.TryGetValue(item.Kind, out EventKind start))
            {
                // An end whose start is pending closes that interval. Otherwise the supplied
                // closer picks the start. Example: Woke at 08:10 with no Slept, and the last
                // observed minute 07:55–07:56 → interval 07:56–08:10. Events that are neither
                // starts nor ends are ignored.
                Append(pending.Remove(start, out DateTimeOffset begun) ? begun : unmatchedEndStart(item.Date),
                    item.Date);
            }
        }
        // Starts that are never ended stay open until the end instant. The order of the resulting
        // list carries no meaning.
        foreach (DateTimeOffset begun in pending.Values) Append(begun, end);
        return intervals;
    }

    /// <summary>The end of the latest observed minute that started strictly before the supplied instant.</summary>
    internal static DateTimeOffset? LatestObservedEnd(
        IReadOnlyList<DateTimeOffset> sortedObservedEnds, DateTimeOffset before)
    {
        // A minute's start is its end minus one minute. Scanning from the latest end, the first
        // minute that started before the instant is the latest such minute.
        for (var index = sortedObservedEnds.Count - 1; index >= 0; index--)
            if (sortedObservedEnds[index].AddingTimeInterval(-TimeUnits.SecondsPerMinute) < before)
                return sortedObservedEnds[index];
        // If no minute started before the instant, the result is null.
        return null;
    }

    /// <summary>End instant of the derived minute at the given index.</summary>
    internal static DateTimeOffset EndOfMinute(DateInterval day, int index) =>
        day.Start.AddingTimeInterval((index + 1) * TimeUnits.SecondsPerMinute);
}

/// <summary>
/// Idle-run bookkeeping: each quiet minute extends the run and any other
/// minute resets it; the reported count drops the first threshold minutes.
/// </summary>
internal sealed class QuietRun(int idleThresholdMinutes)
{
    /// <summary>
    /// This is the length of the current unbroken run of quiet minutes.
    /// </summary>
    private int length;

    public int IdleThresholdMinutes { get; } = idleThresholdMinutes;

    public int Advance(bool isQuiet)
    {
        // Example with a threshold of 5: seven quiet minutes report 0,0,0,0,0,1,2, and the next
        // non-quiet minute reports 0.
        length = isQuiet ? length + 1 : 0;
        return Math.Max(0, length - IdleThresholdMinutes);
    }

    /// <summary>
    /// A minute is quiet only if it has a sample, is not absent, has no microphone overlap, has
    /// zero input-active seconds and no watchable video. A gap with no sample therefore breaks the
    /// run.
    /// </summary>
    public static bool IsQuiet(MinuteSample? minute, bool isAbsent, bool isMusic) =>
        minute is not null && !isAbsent && !minute.MicrophoneOverlaps &&
        minute.Sample.InputActiveSeconds == 0 && !ModeClassifier.HasWatchableVideo(minute.Sample, isMusic);
}
