/*
 * Holds the totals, averages and rankings for one time window as an immutable record whose
 * properties can only be set in an object initializer. Because it is a record, two instances
 * compare equal when each of their properties compares equal.
 */
using RalneTec.Core;

namespace RalneTec.Algorithm;

/// <summary>
/// A full rollup of one time window of facts.
/// </summary>
public sealed record PeriodStats
{
    public PeriodStats() { }

    /// <summary>
    /// Plain numeric properties default to zero when left out of the initializer, while the
    /// nullable ones default to null, so an unset value stays distinct from a real zero.
    /// </summary>
    public int PresentMinutes { get; init; }
    public int ActiveMinutes { get; init; }
    public int WorkMinutes { get; init; }
    public int BreakMinutes { get; init; }
    public int CallMinutes { get; init; }
    public int WatchingMinutes { get; init; }
    public int TrackedDays { get; init; }
    public int ActiveDays { get; init; }
    public double? AverageActiveMinutesPerActiveDay { get; init; }

    public int? AverageFirstActiveMinuteOfDay { get; init; }
    public int? AverageLastActiveMinuteOfDay { get; init; }

    public int LockedInMinutes { get; init; }
    public int LockedInStreakCount { get; init; }
    public int LongestLockedInStreakMinutes { get; init; }
    public double ProductiveHours { get; init; }
    public double DeepInThoughtHours { get; init; }
    public int LongestStretchWithoutBreakMinutes { get; init; }
    public double? AverageChaosScore { get; init; }
    public double? AppSwitchesPerPresentHour { get; init; }

    public double? ProducingShareOfActive { get; init; }
    public double? AverageActiveIntensity { get; init; }
    public int CharactersAdded { get; init; }

    public int? PeakProductivityHour { get; init; }

    public int? MostLikelyLockInHour { get; init; }

    public int? BusiestWeekday { get; init; }

    /// <summary>
    /// The ranked lists start empty rather than null when an initializer omits them.
    /// </summary>
    public EquatableList<RankedMinutes<Mode>> MinutesByMode { get; init; } = [];
    public EquatableList<RankedMinutes<Purpose>> MinutesByPurpose { get; init; } = [];
    public EquatableList<RankedMinutes<string>> TopApps { get; init; } = [];
}
