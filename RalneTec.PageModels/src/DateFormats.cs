/*
 * Renders dates by converting each instant into the held time zone and then applying a pattern
 * from the held culture. Several methods derive their patterns from the culture's own: Hour strips
 * minutes and seconds from the short time pattern, and MonthDay shortens full month names to
 * abbreviations. The combined weekday and year formats reuse MonthDay.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using RalneTec.Core;

namespace RalneTec.PageModels;

// Formats dates in the time zone the rest of the app uses, so displayed days
// match the calendar the aggregates were computed in.
internal sealed partial class DateFormats
{
    private readonly TimeZoneInfo timeZone;
    private readonly CultureInfo culture;

    public DateFormats(TimeZoneInfo timeZone, CultureInfo? culture = null)
    {
        this.timeZone = timeZone;
        this.culture = culture ?? CultureInfo.CurrentCulture;
    }

    private DateTimeFormatInfo Info => culture.DateTimeFormat;

    public string Hour(DateTimeOffset date)
    {
        return Format(date, HourPattern(Info.ShortTimePattern));
    }

    public string HourMinute(DateTimeOffset date)
    {
        return Format(date, Info.ShortTimePattern);
    }

    public string HourMinuteSecond(DateTimeOffset date)
    {
        return Format(date, Info.LongTimePattern);
    }

    public string MonthDay(DateTimeOffset date)
    {
        return Format(date, AbbreviatedMonths(Info.MonthDayPattern));
    }

    public string WeekdayMonthDay(DateTimeOffset date)
    {
        return Format(date, "ddd") + ", " + MonthDay(date);
    }

    public string MonthDayYear(DateTimeOffset date)
    {
        return MonthDay(date) + ", " + Format(date, "yyyy");
    }

    public string MonthYear(DateTimeOffset date)
    {
        return Format(date, Info.YearMonthPattern);
    }

    public string? WeekdayName(int weekday)
    {
        // Weekday numbers are 1-based, so 1 maps to DayNames[0], which is Sunday in .NET's array.
        // Any number outside the array gives null.
        var index = weekday - 1;
        if (index < 0 || index >= Info.DayNames.Length) return null;
        return Info.DayNames[index];
    }

    public string Number(int value)
    {
        // N0 groups thousands with the culture's separator and shows no decimals, e.g. 12345 →
        // "12,345" under en-US.
        return value.ToString("N0", culture);
    }

    private string Format(DateTimeOffset date, string pattern)
    {
        var local = TimeZoneInfo.ConvertTime(date, timeZone).DateTime;
        // .NET reads a one-character format string as a standard specifier, so the "%" prefix
        // forces it to be a custom pattern. For example, Hour reduces "H:mm" to "H", which is not
        // a valid standard format without the prefix.
        var pickedPattern = pattern.Length == 1 ? "%" + pattern : pattern;
        return local.ToString(pickedPattern, culture);
    }

    private static string HourPattern(string shortTimePattern)
    {
        // Removes each run of minute or second letters together with a preceding ':' or '.'. For
        // example, "h:mm:ss tt" becomes "h tt" after trimming.
        return MinuteAndSecond().Replace(shortTimePattern, "").Trim();
    }

    private static string AbbreviatedMonths(string pattern)
    {
        // Any run of four or more M, the full month name, becomes MMM, e.g. "MMMM d" → "MMM d".
        // Shorter runs are left as they are.
        return FullMonth().Replace(pattern, "MMM");
    }

    [GeneratedRegex("[:.]?m+|[:.]?s+")]
    private static partial Regex MinuteAndSecond();

    [GeneratedRegex("M{4,}")]
    private static partial Regex FullMonth();
}
