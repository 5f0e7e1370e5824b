/*
 * Holds a calendar date or time in which every part is optional and null means unset. The
 * constructor defaults every argument to null, so callers pass only the parts they need, and the
 * init-only properties still allow with-expression copies.
 */
namespace RalneTec.Core;

public sealed record DateComponents
{
    public DateComponents(
        int? year = null,
        int? month = null,
        int? day = null,
        int? hour = null,
        int? minute = null,
        int? second = null,
        int? weekday = null
    )
    {
        Year = year;
        Month = month;
        Day = day;
        Hour = hour;
        Minute = minute;
        Second = second;
        Weekday = weekday;
    }

    public int? Year { get; init; }
    public int? Month { get; init; }
    public int? Day { get; init; }
    public int? Hour { get; init; }
    public int? Minute { get; init; }
    public int? Second { get; init; }
    public int? Weekday { get; init; }
}
