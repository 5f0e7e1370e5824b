using RalneTec.Core;

namespace RalneTec.Components;

/// Geometry and labels for the trend chart's x axis, in pure .NET so the tick spacing is testable.
/// `Marks` returns the UTC positions to tick, `Label` their captions (both in `timeZone`, default local).
public static class TrendAxis
{
    /// The positions to tick across [start, end], in UTC: wall-clock marks for sub-day spans, midnights for the
    /// rest (`timeZone`, default local).
    public static IReadOnlyList<DateTimeOffset> Marks(TrendRange range, DateTimeOffset start, DateTimeOffset end,
        TimeZoneInfo? timeZone = null)
    {
        var zone = timeZone ?? TimeZoneInfo.Local;
        var marks = new List<DateTimeOffset>();
        // An empty or reversed span yields no marks.
        if (end <= start) return marks;
        switch (range)
        {
            case TrendRange.Hour:
                // Steps by whole UTC minutes and then tests local time. This way zones whose
                // offset is not a whole hour still land on local ten-minute marks.
                AddWallClockMarks(marks, start, end, zone, TimeSpan.FromMinutes(1),
                    local => local.Second == 0 && local.Minute % 10 == 0);
                break;
            case TrendRange.Day:
                // Quarter-hour steps reach the local hour in zones offset by 30 or 45 minutes.
                // Only hours divisible by 3 are kept: 0, 3, 6, ... 21.
                AddWallClockMarks(marks, start, end, zone, TimeSpan.FromMinutes(15),
                    local => local.Minute == 0 && local.Hour % 3 == 0);
                break;
            case TrendRange.Week:
                AddDayMarks(marks, start, end, zone, day => true);
                break;
            case TrendRange.Year: AddDayMarks(marks, start, end, zone, day => day.Day == 1); break;
            default:
                // Longer spans mark days 1, 8, 15, 22 and 29 of each month.
                AddDayMarks(marks, start, end, zone, day => day.Day % 7 == 1);
                break;
        }
        return marks;
    }

    /// A tick's caption: the time for the last hour, the hour for the last day, the weekday for a week, the day
    /// of the month for longer spans (`timeZone`, default local).
    public static string Label(DateTimeOffset date, TrendRange range, TimeZoneInfo? timeZone = null)
    {
        var local = TimeZoneInfo.ConvertTime(date, timeZone ?? TimeZoneInfo.Local);
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        return range switch
        {
            TrendRange.Hour => local.ToString("t", culture),
            TrendRange.Day => HourLabel(local.DateTime),
            TrendRange.Week => local.ToString("ddd", culture),
            TrendRange.Year => local.ToString("MMM", culture),
            _ => local.Day.ToString(culture),
        };
    }

    /// An hour's caption: `09` for a 24-hour locale, `2 PM` for a 12-hour one.
    public static string HourLabel(DateTime local)
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // A lowercase 'h' in the short-time pattern marks a 12-hour locale.
        return culture.DateTimeFormat.ShortTimePattern.Contains('h') ? local.ToString("h tt", culture) : local.ToString("HH", culture);
    }

    static void AddWallClockMarks(List<DateTimeOffset> marks, DateTimeOffset start, DateTimeOffset end, TimeZoneInfo zone,
        TimeSpan step, Func<DateTime, bool> isMark)
    {
        var ticks = step.Ticks;
        // Rounds the start up to a step boundary. For example, with a 1-minute step, 10:07:30
        // becomes 10:08:00 and 10:08:00 stays 10:08:00.
        var firstTick = (start.UtcTicks + ticks - 1) / ticks * ticks;  // round up to the first tick boundary in the span
        for (var mark = new DateTimeOffset(firstTick, TimeSpan.Zero); mark <= end; mark += step)
            if (isMark(TimeZoneInfo.ConvertTime(mark, zone).DateTime)) marks.Add(mark);
    }

    static void AddDayMarks(List<DateTimeOffset> marks, DateTimeOffset start, DateTimeOffset end, TimeZoneInfo zone, Func<DateOnly, bool> isMark)
    {
        // Days are counted in the target zone, so the first and last days follow that zone's
        // calendar, not UTC's.
        var day = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(start, zone).DateTime);
        for (var last = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(end, zone).DateTime); day <= last; day = day.AddDays(1))
        {
            var mark = StartOfDay(day, zone);
            // The first day's midnight can fall before the start, and is then dropped.
            if (mark >= start && mark <= end && isMark(day)) marks.Add(mark);
        }
    }

    static DateTimeOffset StartOfDay(DateOnly day, TimeZoneInfo zone)
    {
        var local = day.ToDateTime(TimeOnly.MinValue);
        while (zone.IsInvalidTime(local)) local = local.AddMinutes(15);  // spring-forward gap: first valid minute of the day
        return new DateTimeOffset(local, zone.GetUtcOffset(local));
    }
}
