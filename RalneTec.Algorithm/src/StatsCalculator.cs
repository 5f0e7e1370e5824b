/*
 * Aggregates per-day lists of derived minutes into one PeriodStats summary for a period. Stats
 * flattens every day into one list for totals, filters present and active minutes from it, and
 * hands streaks, peak hours, meter means and scores to StreakCalculator, TrendsCalculator and
 * MeterCalculator. App switches, lock-in streaks and the longest stretch without a break are
 * worked out per day entry and then summed or maximised, so none of them spans two entries. The
 * helpers below turn minutes into counts, times of day, a weekday and ranked lists, breaking ties
 * by the smaller key so results are deterministic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalneTec.Core;

namespace RalneTec.Algorithm;

public static class StatsCalculator
{
    /// <summary>
    /// The calendar supplies the hour, minute and weekday components; `days` pairs each date with
    /// that day's minutes. With no days, counts are 0, the guarded maxima give 0, and ratios whose
    /// denominator would be zero become null instead of dividing by zero.
    /// </summary>
    public static PeriodStats Stats(IReadOnlyList<(DateTimeOffset Date, IReadOnlyList<DerivedMinute> Minutes)> days, Calendar calendar)
    {
        var all = days.SelectMany(entry => entry.Minutes).ToList();
        // Present minutes exclude away modes and are the base for work, break, purpose, app and
        // switch-rate figures, while call and watching minutes are counted over all minutes.
        var present = all.Where(minute => !minute.Mode.IsAway()).ToList();
        var active = all.Where(minute => minute.Mode.IsActive()).ToList();
        var lockStreaks = days.SelectMany(entry => StreakCalculator.LockedInStreaks(entry.Minutes)).ToList();
        // A day counts as active only with at least 60 active minutes; the per-day averages and
        // start and end times below use only these days.
        var activeDays = days.Where(entry => MeterCalculator.ActiveMinutes(entry.Minutes) >= Weights.ActiveDayMinimumActiveMinutes).ToList();
        // Switches are counted within each day, so the change from one day's last minute to the
        // next day's first is never counted.
        var dayAppSwitches = days.Sum(entry => AppSwitchCount(entry.Minutes));

        // Only the first entry of the returned hour list is used, as the peak productivity hour.
        IReadOnlyList<int> peakHours = TrendsCalculator.PeakWorkHours([.. days.Select(entry => entry.Minutes)], calendar);

        // Worked rate: 30 switches over 300 present minutes gives 30 * 60 / 300 = 6 switches per
        // present hour. Deep-in-thought hours sum each minute's meter value and divide by 60;
        // modes skip Absent, purposes skip Unknown, and top apps keep only the first
        // StatsTopAppCount ranked apps.
        return new PeriodStats
        {
            PresentMinutes = present.Count,
            ActiveMinutes = active.Count,
            WorkMinutes = present.Count(minute => Weights.WorkPurposes.Contains(minute.Purpose)),
            BreakMinutes = present.Count(minute => Weights.BreakPurposes.Contains(minute.Purpose)),
            CallMinutes = all.Count(minute => minute.Mode == Mode.Talking),
            WatchingMinutes = all.Count(minute => minute.Mode == Mode.Watching),
            TrackedDays = days.Count(entry => entry.Minutes.Any(minute => !minute.Mode.IsAway())),
            ActiveDays = activeDays.Count,
            AverageActiveMinutesPerActiveDay = MeterCalculator.Mean([.. activeDays.Select(entry => (double)MeterCalculator.ActiveMinutes(entry.Minutes))]),
            AverageFirstActiveMinuteOfDay = RoundedMean(activeDays.Select(entry => FirstActiveMinuteOfDay(entry.Minutes, calendar)).OfType<int>().ToList()),
            AverageLastActiveMinuteOfDay = RoundedMean(activeDays.Select(entry => LastActiveMinuteOfDay(entry.Minutes, calendar)).OfType<int>().ToList()),
            LockedInMinutes = lockStreaks.Sum(streak => streak.Minutes),
            LockedInStreakCount = lockStreaks.Count,
            LongestLockedInStreakMinutes = lockStreaks.Count == 0 ? 0 : lockStreaks.Max(streak => streak.Minutes),
            ProductiveHours = MeterCalculator.ProductivityHours(all),
            DeepInThoughtHours = all.Sum(minute => minute.Meters.DeepInThought) / 60.0,
            LongestStretchWithoutBreakMinutes = days.Count == 0 ? 0 : days.Max(entry => TrendsCalculator.LongestStretchWithoutBreak(entry.Minutes)),
            AverageChaosScore = MeterCalculator.MeanChaos(all) is { } chaos ? MeterCalculator.Score(chaos) : null,
            AppSwitchesPerPresentHour = present.Count == 0 ? null : dayAppSwitches * 60.0 / present.Count,
            ProducingShareOfActive = active.Count == 0 ? null : active.Count(minute => minute.Mode.Family() == ModeFamily.Producing) / (double)active.Count,
            AverageActiveIntensity = MeterCalculator.Mean([.. active.Select(minute => minute.Intensity)]),
            CharactersAdded = all.Sum(minute => minute.CharactersAdded),
            PeakProductivityHour = peakHours.Count > 0 ? peakHours[0] : null,
            MostLikelyLockInHour = MostFrequent([.. lockStreaks.Select(streak => calendar.GetComponent(Calendar.Component.Hour, streak.Start))]),
            BusiestWeekday = BusiestWeekday(days, calendar),
            MinutesByMode = Ranked(all.Where(minute => minute.Mode != Mode.Absent).Select(minute => minute.Mode), Comparer<Mode>.Default),
            MinutesByPurpose = Ranked(present.Where(minute => minute.Purpose != Purpose.Unknown).Select(minute => minute.Purpose), Comparer<Purpose>.Default),
            TopApps = Ranked(present.Select(minute => minute.FocusedApp).OfType<string>(), StringComparer.Ordinal).Take(Weights.StatsTopAppCount).ToEquatableList()
        };
    }

    /// <summary>
    /// Example with focused apps A, A, B, none, C, all present: A→A no, A→B counts, B→none and
    /// none→C are skipped, giving 1.
    /// </summary>
    internal static int AppSwitchCount(IReadOnlyList<DerivedMinute> minutes)
    {
        var count = 0;
        // Starts at 1 because each step compares a minute with the one before it; fewer than two
        // minutes gives 0.
        for (var index = 1; index < minutes.Count; index++)
        {
            var previous = minutes[index - 1];
            var next = minutes[index];
            // A pair that touches an away minute is never counted, so returning after a break in
            // another app is not a switch; minutes with no focused app are skipped the same way.
            if (previous.Mode.IsAway() || next.Mode.IsAway())
            {
                continue;
            }
            if (previous.FocusedApp is not null && next.FocusedApp is not null && previous.FocusedApp != next.FocusedApp)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns null when the day has no active minute; Stats drops those nulls with OfType before
    /// averaging.
    /// </summary>
    internal static int? FirstActiveMinuteOfDay(IReadOnlyList<DerivedMinute> minutes, Calendar calendar)
    {
        var minute = minutes.FirstOrDefault(minute => minute.Mode.IsActive());
        return minute is null ? null : MinuteOfDay(minute.MinuteStart, calendar);
    }

    internal static int? LastActiveMinuteOfDay(IReadOnlyList<DerivedMinute> minutes, Calendar calendar)
    {
        var minute = minutes.LastOrDefault(minute => minute.Mode.IsActive());
        // Returns the exclusive end of the last active minute: one that starts at 17:29 gives
        // 17*60+29+1 = 1050, which is 17:30.
        return minute is null ? null : MinuteOfDay(minute.MinuteStart, calendar) + 1;
    }

    /// <summary>
    /// Minutes since the day's start from the calendar's hour and minute: 09:15 gives 9 * 60 + 15 =
    /// 555.
    /// </summary>
    internal static int MinuteOfDay(DateTimeOffset date, Calendar calendar)
        => calendar.GetComponent(Calendar.Component.Hour, date) * 60 + calendar.GetComponent(Calendar.Component.Minute, date);

    /// <summary>
    /// Averages active minutes over the days of each weekday rather than summing them, so a weekday
    /// that occurs more often is not favoured: Mondays with 120 and 60 average 90 and lose to one
    /// Tuesday with 100. Weekdays totalling zero are dropped, equal averages go to the lower
    /// weekday number, and null means no weekday had any active minute.
    /// </summary>
    internal static int? BusiestWeekday(IReadOnlyList<(DateTimeOffset Date, IReadOnlyList<DerivedMinute> Minutes)> days, Calendar calendar)
    {
        var activeByWeekday = new Dictionary<int, int>();
        var dayCounts = new Dictionary<int, int>();
        foreach (var entry in days)
        {
            var weekday = calendar.GetComponent(Calendar.Component.Weekday, entry.Date);
            activeByWeekday[weekday] = activeByWeekday.GetValueOrDefault(weekday) + MeterCalculator.ActiveMinutes(entry.Minutes);
            dayCounts[weekday] = dayCounts.GetValueOrDefault(weekday) + 1;
        }
        return activeByWeekday
            .Where(entry => entry.Value > 0)
            .Select(entry => (entry.Key, Average: (double)entry.Value / dayCounts.GetValueOrDefault(entry.Key, 1)))
            .OrderByDescending(entry => entry.Average)
            .ThenBy(entry => entry.Key)
            .Select(entry => (int?)entry.Key)
            .FirstOrDefault();
    }

    /// <summary>
    /// Gives the value that occurs most often, preferring the smaller value on a tie: [9, 14, 9,
    /// 14, 10] gives 9. An empty list gives null.
    /// </summary>
    internal static int? MostFrequent(IReadOnlyList<int> values)
        => values.GroupBy(value => value).Select(group => (group.Key, group.Count())).OrderByDescending(entry => entry.Item2).ThenBy(entry => entry.Item1).Select(entry => (int?)entry.Item1).FirstOrDefault();

    /// <summary>
    /// Counts each key's occurrences as its minutes, orders by count descending and breaks ties
    /// with the given comparer in ascending order.
    /// </summary>
    internal static EquatableList<RankedMinutes<TKey>> Ranked<TKey>(IEnumerable<TKey> keys, IComparer<TKey> tieBreak)
        where TKey : notnull
        => keys.GroupBy(key => key).Select(group => new RankedMinutes<TKey>(group.Key, group.Count())).OrderByDescending(entry => entry.Minutes).ThenBy(entry => entry.Key, tieBreak).ToEquatableList();

    /// <summary>
    /// Rounds half away from zero, so a mean of 480.5 gives 481 instead of the banker's-rounding
    /// 480; null whenever Mean yields no value.
    /// </summary>
    internal static int? RoundedMean(IReadOnlyList<int> values)
        => MeterCalculator.Mean([.. values.Select(value => (double)value)]) is { } mean ? (int)Math.Round(mean, MidpointRounding.AwayFromZero) : null;
}
