/*
 * Holds the algorithm module's name and a fixed list of text lines describing its callable
 * surface: day boundaries, per-minute derivation, meters, streaks, trends, stats and input
 * activity. Nothing in this file reads, parses or checks the list against the members it names, so
 * it matches them only as long as both are edited together.
 */
namespace RalneTec.Algorithm;

/// <summary>
/// Static holder with no mutable state, so it needs no construction and its two values can be read
/// in any order.
/// </summary>
public static class AlgorithmModule
{
    /// <summary>
    /// Because this is a const, its value is copied into referencing assemblies at build time, and
    /// a changed value reaches them only after they are rebuilt.
    /// </summary>
    public const string Name = "Algorithm";

    /// <summary>
    /// One signature can span several elements: an element that begins with four spaces continues
    /// the one before it. Element order therefore matters, and the element count is not the
    /// signature count. The PeriodStats lines are notes, not signatures.
    /// </summary>
    public static readonly IReadOnlyList<string> PublicSurface =
    [
        "AlgorithmVersion.Current: int",
        "Weights.<gate thresholds, reference rates, scoreWeights, history, efficiency,",
        "    distractedness, meter, meter smoothing, streak, recommendation and stats constants>",
        "PurposeTable.Shipped: PurposeTable",
        "DerivationInput(day: DateInterval, sessions: IReadOnlyList<FocusSession>, minutes: IReadOnlyList<SessionMinute>,",
        "    mediaSessions: IReadOnlyList<MediaSession>, events: IReadOnlyList<Event>, purposeTable: PurposeTable,",
        "    idleMinutes: int, disabledMetrics: IReadOnlySet<ContextMetric>? = null)",
        "DayBoundaries.Day(containing: DateTimeOffset, calendar: Calendar) -> DateInterval",
        "DerivationPipeline.Derive(input: DerivationInput, now: DateTimeOffset) -> IReadOnlyList<DerivedMinute>",
        "MeterCalculator.Meters(minutes: IReadOnlyList<DerivedMinute>, now: DateTimeOffset) -> Meters",
        "MeterCalculator.ActiveMinutes(minutes: IReadOnlyList<DerivedMinute>) -> int",
        "StreakCalculator.LockedInStreaks(minutes: IReadOnlyList<DerivedMinute>) -> IReadOnlyList<LockedInStreak>",
        "StreakCalculator.CurrentStreak(minutes: IReadOnlyList<DerivedMinute>) -> LockedInStreak?",
        "StreakCalculator.ActiveDayStreaks(days: IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)>,",
        "    calendar: Calendar) -> IReadOnlyList<ActiveDayStreak>",
        "StreakCalculator.CurrentActiveDayStreak(days: IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)>,",
        "    today: DateTimeOffset, calendar: Calendar) -> ActiveDayStreak?",
        "TrendsCalculator.Period(for: TrendRange, containing: DateTimeOffset, calendar: Calendar)",
        "    -> DateInterval",
        "TrendsCalculator.Buckets(minutes: IReadOnlyList<DerivedMinute>, range: TrendRange,",
        "    period: DateInterval, now: DateTimeOffset, calendar: Calendar) -> IReadOnlyList<TrendBucket>",
        "TrendsCalculator.MeterBuckets(minutes: IReadOnlyList<DerivedMinute>, range: TrendRange,",
        "    period: DateInterval, now: DateTimeOffset, calendar: Calendar) -> IReadOnlyList<MeterTrendBucket>",
        "TrendsCalculator.DailyRhythm(days: IReadOnlyList<IReadOnlyList<DerivedMinute>>, calendar: Calendar)",
        "    -> IReadOnlyList<DailyRhythmPoint>",
        "TrendsCalculator.PersonalBests(days: IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)>,",
        "    calendar: Calendar) -> IReadOnlyList<PersonalBest>",
        "TrendsCalculator.Recommendations(days: IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)>,",
        "    calendar: Calendar) -> IReadOnlyList<Recommendation>",
        "StatsCalculator.Stats(days: IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)>,",
        "    calendar: Calendar) -> PeriodStats",
        "PeriodStats: minute totals, day counts, workday span, streak, meter and switch",
        "    figures, peak hours, busiest weekday, RankedMinutes<Mode | Purpose | string> lists",
        "enum ActivityLevel { Low, Medium, High }",
        "InputActivity.KeyboardLevel(of: Sample) .MouseLevel(of: Sample) -> ActivityLevel",
        "InputActivity.IsActive(minute: SessionMinute) -> bool",
        "InputActivity.ActiveMinuteCount(of: IReadOnlyList<SessionMinute>) -> int",
    ];
}
