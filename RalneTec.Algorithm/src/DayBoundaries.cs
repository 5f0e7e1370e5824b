using RalneTec.Core;

namespace RalneTec.Algorithm;

public static class DayBoundaries
{
    /// <summary>The local day containing <paramref name="containing"/>: the calendar's
    /// own interval for that civil day, with a fixed 24-hour span from the start of
    /// the day as the fallback only.</summary>
    public static DateInterval Day(DateTimeOffset containing, Calendar calendar)
    {
        var dateInterval = calendar.DateInterval(Calendar.Component.Day, containing);

        // The fallback spans a fixed 86,400 seconds, so on a DST change day it ends an hour early
        // or late.
        return dateInterval is { } interval
            ? interval
            : new DateInterval(calendar.StartOfDay(containing), TimeUnits.HoursPerDay * TimeUnits.MinutesPerHour * TimeUnits.SecondsPerMinute);
    }
}
