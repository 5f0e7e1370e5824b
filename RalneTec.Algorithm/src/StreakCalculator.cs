/*
 * Finds streaks of high locked-in minutes within a minute sequence, and streaks of active days
 * across a calendar. A minute streak opens when the trailing window average rises above a start
 * threshold and closes on an away minute or when the average falls below an end threshold. Day
 * streaks join active days that have only weekend days between them. The current-streak methods
 * compute every streak and keep the last one only if it reaches the final minute or today.
 */
using RalneTec.Core;

namespace RalneTec.Algorithm;

public static class StreakCalculator {
    public static IReadOnlyList<LockedInStreak> LockedInStreaks(IReadOnlyList<DerivedMinute> minutes) {
        var streaks = new List<LockedInStreak>();
        int? openStart = null;
        // Earliest index a new streak's window may begin at; it moves to each closing position and
        // past each away minute, so an opening window never reaches back over either.
        int openable = 0;
        double peak = 0;

        for (var position = 0; position < minutes.Count; position++) {
            DerivedMinute minute = minutes[position];

            if (openStart is { } start) {
                if (minute.Mode.IsAway() || TrailingAverage(minutes, position) < Weights.StreakEndThreshold) {
                    streaks.Add(Streak(minutes, start, position, peak));
                    openStart = null;
                    // The closing minute is excluded from the streak, since the streak ends at
                    // that minute's start.
                    openable = position;
                } else {
                    peak = Math.Max(peak, minute.Meters.LockedIn);
                }
            } else if (position + 1 - Weights.StreakWindowMinutes >= openable
                       && TrailingAverage(minutes, position) > Weights.StreakStartThreshold) {
                // The streak is backdated to cover the whole window that triggered it; with a
                // five-minute window at position 7, it starts at index 3.
                int first = position + 1 - Weights.StreakWindowMinutes;
                openStart = first;
                peak = Enumerable.Range(first, Weights.StreakWindowMinutes)
                    .Max(position => minutes[position].Meters.LockedIn);
            }

            if (minute.Mode.IsAway()) {
                openable = position + 1;
            }
        }

        // A streak still open when the minutes run out ends at the end of the last minute.
        if (openStart is { } open) {
            streaks.Add(Streak(minutes, open, minutes.Count, peak));
        }

        return streaks;
    }

    public static LockedInStreak? CurrentStreak(IReadOnlyList<DerivedMinute> minutes) {
        if (minutes.Count == 0) {
            return null;
        }

        IReadOnlyList<LockedInStreak> streaks = LockedInStreaks(minutes);
        if (streaks.Count == 0) {
            return null;
        }

        LockedInStreak streak = streaks[^1];
        // Only a streak left open at the end ends exactly at the last minute's end; closed streaks
        // end at a minute's start.
        return streak.End == EndOfMinute(minutes[^1]) ? streak : null;
    }

    public static IReadOnlyList<ActiveDayStreak> ActiveDayStreaks(
        IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> days,
        Calendar calendar) {
        List<DateTimeOffset> activeDays = [.. days
            .Where(entry => IsActiveDay(entry.Minutes))
            .Select(entry => calendar.StartOfDay(entry.Day))
            .Order()];
        if (activeDays.Count == 0) {
            return [];
        }

        var streaks = new List<ActiveDayStreak>();
        var current = new ActiveDayStreak(activeDays[0], activeDays[0], 1);
        foreach (DateTimeOffset day in activeDays.Skip(1)) {
            // Days are sorted, so this skips duplicates that fall on the same start of day.
            if (day <= current.LastDay) {
                continue;
            }
            // Adjacent days have nothing between them and extend the streak, as do Friday and
            // Monday.
            if (OnlyWeekendBetween(current.LastDay, day, calendar)) {
                current = new ActiveDayStreak(current.FirstDay, day, current.Days + 1);
            } else {
                streaks.Add(current);
                current = new ActiveDayStreak(day, day, 1);
            }
        }
        streaks.Add(current);
        return streaks;
    }

    public static ActiveDayStreak? CurrentActiveDayStreak(
        IReadOnlyList<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> days,
        DateTimeOffset today,
        Calendar calendar) {
        IReadOnlyList<ActiveDayStreak> streaks = ActiveDayStreaks(days, calendar);
        if (streaks.Count == 0) {
            return null;
        }

        ActiveDayStreak streak = streaks[^1];
        // A streak whose last day is today, or the workday before, with only weekend days between,
        // still counts as current.
        return OnlyWeekendBetween(streak.LastDay, calendar.StartOfDay(today), calendar) ? streak : null;
    }

    internal static bool IsActiveDay(IReadOnlyList<DerivedMinute> minutes) =>
        MeterCalculator.ActiveMinutes(minutes) >= Weights.ActiveDayMinimumActiveMinutes;

    internal static bool OnlyWeekendBetween(
        DateTimeOffset earlier,
        DateTimeOffset and,
        Calendar calendar) {
        // Visits each day strictly between the two dates and stops if the calendar yields no next
        // day.
        for (DateTimeOffset? date = calendar.Date(Calendar.Component.Day, 1, earlier);
             date is { } between && between < and;
             date = calendar.Date(Calendar.Component.Day, 1, between)) {
            if (!calendar.IsDateInWeekend(between)) {
                return false;
            }
        }
        return true;
    }

    internal static int LockedInMinutes(IReadOnlyList<DerivedMinute> minutes) =>
        LockedInStreaks(minutes).Sum(streak => streak.Minutes);

    internal static double TrailingAverage(IReadOnlyList<DerivedMinute> minutes, int endingAt) {
        var total = 0.0;
        for (var position = Math.Max(0, endingAt + 1 - Weights.StreakWindowMinutes); position <= endingAt; position++) {
            total += minutes[position].Meters.LockedIn;
        }
        // Divides by the full window even near the start, so early averages are scaled down: with
        // a five-minute window, two minutes at 1.0 give 0.4.
        return total / Weights.StreakWindowMinutes;
    }

    /// <summary>
    /// The index to is exclusive; past the end, the streak ends when the previous minute ends.
    /// </summary>
    internal static LockedInStreak Streak(IReadOnlyList<DerivedMinute> minutes, int from, int to, double peak) =>
        new(
            minutes[from].MinuteStart,
            to < minutes.Count ? minutes[to].MinuteStart : EndOfMinute(minutes[to - 1]),
            peak);

    internal static DateTimeOffset EndOfMinute(DerivedMinute minute) => minute.MinuteStart.AddingTimeInterval(TimeUnits.SecondsPerMinute);
}
