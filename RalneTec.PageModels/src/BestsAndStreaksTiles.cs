/*
 * Builds the stat tiles for streaks and personal bests, formatting dates in the calendar's time
 * zone. StreakTiles returns three tiles in a fixed order, each with a placeholder value and
 * caption when its streak is null. PersonalBestTiles maps each best to a tile and marks it "New
 * this week" when its date falls in the current week range. The text helpers render day counts and
 * minute durations with invariant digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using RalneTec.ComponentModels;
using RalneTec.Algorithm;
using RalneTec.Core;

namespace RalneTec.PageModels;

public static class BestsAndStreaksTiles
{
    public const string NewThisWeekHighlight = "New this week";
    public const string MissingValue = "—";
    private const int MinutesPerHour = 60;
    public static readonly string PersonalBestsCaption = "Last 30 days";

    public static IReadOnlyList<StatTileModel> StreakTiles(
        ActiveDayStreak? activeDayStreak,
        LockedInStreak? currentLockedInStreak,
        LockedInStreak? longestLockedInStreakToday,
        RalneTec.Core.Calendar calendar,
        CultureInfo? culture = null)
    {
        // One formatter serves all three tiles, so their times share the calendar's zone and
        // culture. A null culture falls back to the current culture.
        var formats = new DateFormats(calendar.TimeZone, culture);
        return new[]
        {
            ActiveDayStreakTile(activeDayStreak, formats),
            CurrentLockedInStreakTile(currentLockedInStreak, formats),
            LongestLockedInStreakTodayTile(longestLockedInStreakToday, formats),
        };
    }

    public static IReadOnlyList<StatTileModel> PersonalBestTiles(
        IReadOnlyList<PersonalBest> personalBests, DateTimeOffset now, RalneTec.Core.Calendar calendar, CultureInfo? culture = null)
    {
        var formats = new DateFormats(calendar.TimeZone, culture);
        // The Week range decides the "New this week" highlight; a date counts when week.Start <=
        // date < week.End.
        var week = TrendsCalculator.Period(TrendRange.Week, now, calendar);
        return personalBests.Select(personalBest =>
        {
            // A best with no date has no value to show, so its tile gets the missing-value dash
            // and a "No data yet" caption.
            if (personalBest.Date is not { } date)
            {
                return new StatTileModel(personalBest.Id, personalBest.Title, MissingValue, "No data yet", null);
            }

            var isRecent = week.Start <= date && date < week.End;
            return new StatTileModel(
                personalBest.Id,
                personalBest.Title,
                personalBest.Value,
                formats.MonthDay(date),
                isRecent ? NewThisWeekHighlight : null);
        }).ToList();
    }

    public static string DayCountText(int days)
    {
        // Only exactly 1 is singular; every other count, including 0, gets "days", e.g. 0 → "0
        // days".
        return days == 1 ? "1 day" : string.Create(CultureInfo.InvariantCulture, $"{days} days");
    }

    public static string MinutesText(int minutes)
    {
        // Integer division splits the total into hours and leftover minutes, e.g. 125 → "2h 5m",
        // 120 → "2h", 45 → "45m".
        var hours = minutes / MinutesPerHour;
        var remaining = minutes % MinutesPerHour;
        if (hours == 0) return string.Create(CultureInfo.InvariantCulture, $"{remaining}m");
        return remaining == 0
            ? string.Create(CultureInfo.InvariantCulture, $"{hours}h")
            : string.Create(CultureInfo.InvariantCulture, $"{hours}h {remaining}m");
    }

    private static StatTileModel ActiveDayStreakTile(ActiveDayStreak? streak, DateFormats formats)
    {
        // Without a streak, the caption states the requirement, reading the daily minimum from
        // Weights.
        return streak is null
            ? new StatTileModel("active-day-streak", "Active-day streak", DayCountText(0), $"Needs {Weights.ActiveDayMinimumActiveMinutes} active minutes a day", null)
            : new StatTileModel("active-day-streak", "Active-day streak", DayCountText(streak.Days), "since " + formats.MonthDay(streak.FirstDay), null);
    }

    private static StatTileModel CurrentLockedInStreakTile(LockedInStreak? streak, DateFormats formats)
    {
        return streak is null
            ? new StatTileModel("current-locked-in-streak", "Locked in now", MinutesText(0), "Not locked in right now", null)
            : new StatTileModel("current-locked-in-streak", "Locked in now", MinutesText(streak.Minutes), "since " + formats.HourMinute(streak.Start), null);
    }

    private static StatTileModel LongestLockedInStreakTodayTile(LockedInStreak? streak, DateFormats formats)
    {
        // The caption spans start to end in the culture's short time format, e.g. "9:00 AM – 10:30
        // AM" under en-US.
        return streak is null
            ? new StatTileModel("longest-locked-in-streak-today", "Longest locked-in streak today", MinutesText(0), "No locked-in streak yet", null)
            : new StatTileModel("longest-locked-in-streak-today", "Longest locked-in streak today", MinutesText(streak.Minutes), formats.HourMinute(streak.Start) + " – " + formats.HourMinute(streak.End), null);
    }
}
