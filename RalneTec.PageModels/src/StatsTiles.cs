using System.Globalization;
using RalneTec.Algorithm;
using RalneTec.ComponentModels;
using RalneTec.Core;
using Calendar = RalneTec.Core.Calendar;

namespace RalneTec.PageModels;

/// <summary>
/// Lays a period's <see cref="PeriodStats"/> out as the Stats page's three time-scope sections —
/// <b>Time</b>, <b>Focus</b>, and <b>Habits</b> — each being the cards its scope paints (how the
/// time is spent, whether locked-in was reached, and the habits around that).
/// </summary>
/// <remarks>
/// <para>
/// The page rebuilds a handful of its <c>Stats</c> rows from the period's stats on every refresh
/// and whenever the chosen period changes; keeping the pure arithmetic here is what makes that
/// layout testable without a UI:
/// </para>
/// <list type="number">
///   <item><description>
///     <b>Rows that still exist</b> keep their id across refreshes (<c>present</c>, <c>work</c>,
///     <c>peak-productivity-hour</c>, ...) so each keeps its identity.
///   </description></item>
///   <item><description>
///     <b>The mode's bars</b> cover every <see cref="Mode"/> of the period's breakdown except
///     <see cref="Mode.Absent"/>, largest first, and the purpose's bars split the present time
///     between the <see cref="Purpose"/> values other than <see cref="Purpose.Unknown"/>, each in
///     its colour.
///   </description></item>
///   <item><description>
///     <b>Averages read "—"</b> — rather than zeros — until they can be computed, rather than a
///     misleading 00:00.
///   </description></item>
/// </list>
/// </remarks>
internal static class StatsTiles
{
    /// <summary>Placeholder shown in tiles and bars while a figure can't be computed yet.</summary>
    public const string MissingValue = "—";

    /// <summary>
    /// The Stats page's rows: three sections of <see cref="StatTileModel"/> cards and three
    /// sections of <see cref="ShareBar"/> rows (<see cref="StatsSections"/>) — <b>Time</b>,
    /// <b>Focus</b>, and <b>Habits</b> — each rendered by the page as its own "bento boxes + bars"
    /// band; any section may be empty when the stat it would show is. The bars rank highest
    /// first within each section.
    /// </summary>
    public static StatsSections Sections(
        PeriodStats stats,
        TrendRange range,
        Calendar calendar,
        CultureInfo? culture = null)
    {
        // One DateFormats in the calendar's time zone serves both sections that print clock times,
        // so the Time and Habits tiles format hours the same way.
        DateFormats formats = new(calendar.TimeZone, culture);
        return new StatsSections(
            TimeTiles(stats, range, calendar, formats).ToEquatableList(),
            FocusTiles(stats).ToEquatableList(),
            HabitTiles(stats, range, calendar, formats).ToEquatableList(),
            ModeBars(stats).ToEquatableList(),
            PurposeBars(stats).ToEquatableList(),
            AppBars(stats).ToEquatableList());
    }

    /// <summary>
    /// The Time section's tiles — how the time is spent: at-the-computer time, work, breaks, calls
    /// and the workday's span, then, outside a Today window, the per-day rows (days with activity,
    /// average active day).
    /// </summary>
    /// <remarks>
    /// Per-day minute averages are the *active-day* average: active time divided by the days with
    /// any recorded activity (idle days excluded), so missed days don't drag them down.
    /// </remarks>
    internal static List<StatTileModel> TimeTiles(
        PeriodStats stats, TrendRange range, Calendar calendar, DateFormats formats)
    {
        // Per-day rows only make sense across several days, so a Today window drops the
        // active-days and average-active-day tiles and labels the span "Workday" rather than
        // "Typical workday".
        bool perDay = range != TrendRange.Day;

        // Tile order here is the card order on the page. The ids stay fixed across refreshes so
        // each card keeps its identity; renaming one counts as a new row.
        List<StatTileModel> tiles = [
            new("present", "At the computer", MinutesText(stats.PresentMinutes),
                MinutesText(stats.ActiveMinutes) + " active"),
            new("work", "Work", MinutesText(stats.WorkMinutes),
                ShareText(stats.WorkMinutes, stats.PresentMinutes) is { } workShare ? workShare + " of your time" : "Work purposes"),
            new("breaks", "Breaks", MinutesText(stats.BreakMinutes), "Entertainment, browsing, utilities"),
            new("calls", "Calls", MinutesText(stats.CallMinutes), MinutesText(stats.WatchingMinutes) + " watching"),
            new("workday", perDay ? "Typical workday" : "Workday",
                stats.AverageFirstActiveMinuteOfDay is { } first ? ClockText(first, calendar, formats) : MissingValue,
                stats.AverageLastActiveMinuteOfDay is { } last ? "to " + ClockText(last, calendar, formats) : "No active day yet"),
        ];

        // Appended after the fixed tiles, so the per-day rows always come last in the Time
        // section.
        if (perDay)
        {
            // Both counts are printed culture-invariant, so digits never pick up locale grouping.
            tiles.Add(new StatTileModel("active-days", "Active days",
                stats.ActiveDays.ToString(CultureInfo.InvariantCulture),
                string.Create(CultureInfo.InvariantCulture, $"{stats.TrackedDays} tracked")));
            // Rounds half away from zero before truncating to minutes, so an average of 90.5
            // minutes shows as "1h 31m". A null average (no active day yet) reads "—" instead of
            // "0m".
            tiles.Add(new StatTileModel("average-active-day", "Average active day",
                stats.AverageActiveMinutesPerActiveDay is { } active
                    ? MinutesText((int)Math.Round(active, MidpointRounding.AwayFromZero)) : MissingValue,
                "Active time on active days"));
        }

        // Today gives five tiles and any other range gives seven.
        return tiles;
    }

    /// <summary>The Focus section's tiles — did you use your time well: the locked-in row (time, streaks, the longest streak) then the rest, in a fixed count (productive hours, deep in thought, longest stretch without a break, average chaos, app switches per hour).</summary>
    internal static List<StatTileModel> FocusTiles(PeriodStats stats) => [
        new("locked-in", "Locked in", MinutesText(stats.LockedInMinutes),
            CountText(stats.LockedInStreakCount, "streak")),
        new("longest-streak", "Longest streak", MinutesText(stats.LongestLockedInStreakMinutes),
            "Locked in without a gap"),
        new("productive-hours", "Productive hours", HoursText(stats.ProductiveHours),
            "Productivity meter, summed"),
        new("deep-in-thought", "Deep in thought", HoursText(stats.DeepInThoughtHours),
            "Deep-thought meter, summed"),
        new("longest-without-break", "Longest without a break",
            MinutesText(stats.LongestStretchWithoutBreakMinutes), "Within one day"),
        new("chaos", "Average chaos", stats.AverageChaosScore is { } chaos
            ? PrintfFormat.Fixed(chaos, 1) : MissingValue, "Out of 10, lower is calmer"),
        new("app-switches", "App switches", stats.AppSwitchesPerPresentHour is { } switches
            ? PrintfFormat.Fixed(switches, 0) : MissingValue, "Per hour at the computer"),
    ];

    /// <summary>
    /// The Habits section's tiles — the habits around that: the peak hours, then the busiest
    /// weekday (outside Today), then the producing share, the average intensity and the
    /// characters typed.
    /// </summary>
    internal static List<StatTileModel> HabitTiles(
        PeriodStats stats, TrendRange range, Calendar calendar, DateFormats formats)
    {
        // Peak hours are 0 to 23 and are printed as the clock reading at the start of the hour,
        // for example hour 9 as "09:00". A null hour reads "—".
        List<StatTileModel> tiles = [
            new("peak-productivity-hour", "Highest productivity at",
                stats.PeakProductivityHour is { } peakHour ? HourText(peakHour, calendar, formats) : MissingValue,
                "Most intense work hour"),
            new("lock-in-hour", "Most likely to lock in at",
                stats.MostLikelyLockInHour is { } lockInHour ? HourText(lockInHour, calendar, formats) : MissingValue,
                "Where streaks start"),
        ];

        // A busiest weekday needs more than one day, so it is left out for Today. A null weekday,
        // or a name the formatter can't give, falls back to "—".
        if (range != TrendRange.Day)
        {
            tiles.Add(new StatTileModel("busiest-weekday", "Busiest weekday",
                stats.BusiestWeekday is { } weekday ? formats.WeekdayName(weekday) ?? MissingValue : MissingValue,
                "Most active time on average"));
        }

        // How much of the active time went into producing (typing / clicking / wheel vs. reading)
        // and how hard the active minutes were worked, each "—" until it can be computed, then
        // every character typed.
        tiles.Add(new StatTileModel("producing-share", "Producing",
            stats.ProducingShareOfActive is { } producing ? PercentText(producing) : MissingValue,
            "Typing and clicking vs. reading"));
        // Intensity is a 0 to 1 share, printed as a whole percent like the producing share.
        tiles.Add(new StatTileModel("intensity", "Average intensity",
            stats.AverageActiveIntensity is { } intensity ? PercentText(intensity) : MissingValue,
            "Across active minutes"));
        // The character count goes through the culture-aware number formatter, unlike the
        // invariant counts in the Time tiles.
        tiles.Add(new StatTileModel("characters", "Characters typed",
            formats.Number(stats.CharactersAdded), "Text added while typing"));

        // Today gives five tiles and any other range gives six.
        return tiles;
    }

    /// <summary>One bar per mode of the period's breakdown except Absent, already ranked largest first.</summary>
    internal static List<ShareBar> ModeBars(PeriodStats stats)
    {
        // The total is the sum of the listed modes, not the present minutes, so the mode bars'
        // shares add up to about 100%. Order is taken from the breakdown as given; nothing is
        // re-sorted here.
        int total = stats.MinutesByMode.Sum(entry => entry.Minutes);
        return stats.MinutesByMode
            .Select(entry => MakeShareBar(
                entry.Key.RawValue(), Palette.Label(entry.Key), entry.Minutes, total, Palette.Color(entry.Key)))
            .ToList();
    }

    /// <summary>One bar per purpose of the period's breakdown other than Unknown, already ranked largest first.</summary>
    internal static List<ShareBar> PurposeBars(PeriodStats stats)
    {
        // The total is the sum over the purposes themselves, so the bars add up to 100% of the
        // present time split between the purposes other than Unknown, not of the time at the computer. An empty
        // breakdown sums to 0 and yields no bars.
        int total = stats.MinutesByPurpose.Sum(entry => entry.Minutes);
        return stats.MinutesByPurpose
            .Select(entry => MakeShareBar(
                entry.Key.RawValue(), Palette.Label(entry.Key), entry.Minutes, total, Palette.Color(entry.Key)))
            .ToList();
    }

    /// <summary>One bar per app of the period's breakdown, already ranked busiest first.</summary>
    internal static List<ShareBar> AppBars(PeriodStats stats)
        => stats.TopApps
            .Select(entry => MakeShareBar(
                entry.Key, entry.Key, entry.Minutes, stats.PresentMinutes, Palette.Activity))
            .ToList();

    /// <summary>A <see cref="ShareBar"/> for <paramref name="minutes"/> out of <paramref name="total"/> minutes, drawn in <paramref name="color"/> — a zero (or empty) total gives a zero share, never NaN.</summary>
    internal static ShareBar MakeShareBar(string id, string label, int minutes, int total, PaletteColor color)
    {
        // A zero or empty total gives a share of 0 instead of NaN, so the bar draws empty and its
        // label reads "0%". Example: 30 of 120 minutes gives 0.25, which prints as "30m · 25%".
        double share = total > 0 ? (double)minutes / total : 0;
        return new ShareBar(id, label, MinutesText(minutes) + " · " + PercentText(share), share, color);
    }

    /// <summary>"3h 25m" / "45m" — a tile value for minutes (see <see cref="StreamRowText.DurationText"/> for the format), with "0m" spelled out for zero or less.</summary>
    internal static string MinutesText(int minutes)
        => minutes <= 0 ? "0m" : StreamRowText.DurationText(minutes * 60.0);

    /// <summary>"14.0 h" — a tile value for a summed meter's hours (one decimal place).</summary>
    internal static string HoursText(double hours) => PrintfFormat.Fixed(hours, 1) + " h";

    /// <summary>"72%" — a tile value for a 0...1 share (rounded to whole percents); the result's culture-invariant.</summary>
    internal static string PercentText(double share)
        => string.Create(CultureInfo.InvariantCulture, $"{(int)Math.Round(share * 100, MidpointRounding.AwayFromZero)}%");

    /// <summary>"42%" — the share of <paramref name="of"/> that <paramref name="part"/> is, or <see langword="null"/> when there's nothing to share of.</summary>
    internal static string? ShareText(int part, int of)
        => of > 0 ? PercentText((double)part / of) : null;

    /// <summary>"4 streaks" / "1 streak" — a count with its noun (pluralised with a trailing s); the result's culture-invariant.</summary>
    internal static string CountText(int count, string noun)
        => count.ToString(CultureInfo.InvariantCulture) + " " + noun + (count == 1 ? "" : "s");

    /// <summary>
    /// "09:30" — a minute of the day as a clock reading, formatted by
    /// <see cref="DateFormats.HourMinute"/>; "—" if the calendar can't place that time.
    /// </summary>
    internal static string ClockText(int minuteOfDay, Calendar calendar, DateFormats formats)
        => calendar.Date(new DateComponents(
            2000, 1, 1, minuteOfDay / 60 % 24, minuteOfDay % 60, null, null)) is { } at
            ? formats.HourMinute(at)
            : MissingValue;

    /// <summary>"09:00" — an hour of the day (0...23) as the clock reading at its start.</summary>
    internal static string HourText(int hour, Calendar calendar, DateFormats formats)
        => ClockText(hour * 60, calendar, formats);
}
