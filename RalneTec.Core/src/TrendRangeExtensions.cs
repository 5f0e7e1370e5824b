/*
 * Maps each TrendRange to the calendar component one period spans and the finer component its
 * buckets span, so Day gives a day split into hourly buckets and Year a year split into months.
 * Week and Month share daily buckets. Any value outside the five named cases throws
 * ArgumentOutOfRangeException.
 */
namespace RalneTec.Core;

public static class TrendRangeExtensions
{
    /// <summary>
    /// The identifier is the range's raw value, the same spelling used for meter identifiers.
    /// </summary>
    public static string Id(this TrendRange range) => RawValues.RawValue(range);

    /// The calendar component one period of the range spans.
    public static Calendar.Component PeriodComponent(this TrendRange range) => range switch
    {
        TrendRange.Hour => Calendar.Component.Hour,
        TrendRange.Day => Calendar.Component.Day,
        TrendRange.Week => Calendar.Component.WeekOfYear,
        TrendRange.Month => Calendar.Component.Month,
        TrendRange.Year => Calendar.Component.Year,
        _ => throw new ArgumentOutOfRangeException(nameof(range), range, null),
    };

    /// The calendar component one bucket within a period spans.
    public static Calendar.Component BucketComponent(this TrendRange range) => range switch
    {
        TrendRange.Hour => Calendar.Component.Minute,
        TrendRange.Day => Calendar.Component.Hour,
        TrendRange.Week => Calendar.Component.Day,
        TrendRange.Month => Calendar.Component.Day,
        TrendRange.Year => Calendar.Component.Month,
        _ => throw new ArgumentOutOfRangeException(nameof(range), range, null),
    };
}
