namespace RalneTec.Core;

/// <summary>
/// Calendar arithmetic, pinned to an explicit time zone (default: the machine's)
/// and week convention so results are deterministic.
/// </summary>
public sealed record Calendar
{
    /// <param name="firstWeekday">1 = Sunday … 7 = Saturday, like Foundation's weekday ordinal.</param>
    public Calendar(TimeZoneInfo timeZone, int firstWeekday = 1)
    {
        // firstWeekday is not validated; a value outside 1–7 still gives a result from the modulo
        // but shifts week starts.
        this.TimeZone = timeZone;
        this.FirstWeekday = firstWeekday;
    }

    /// <summary>The machine's culture convention (first day of week) and local time zone.</summary>
    public static Calendar Current => new(
        TimeZoneInfo.Local,
        (int)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 1);

    public TimeZoneInfo TimeZone { get; init; }

    /// <summary>1 = Sunday … 7 = Saturday, like Foundation's weekday ordinal.</summary>
    public int FirstWeekday { get; init; }

    /// <summary>Local midnight at the start of the calendar day containing <paramref name="for"/>.</summary>
    public DateTimeOffset StartOfDay(DateTimeOffset @for)
    {
        return Instant(Wall(@for).Date);
    }

    public enum Component
    {
        Year,
        Month,
        WeekOfYear,
        Weekday,
        Day,
        Hour,
        Minute,
        Second,
    }

    /// <summary>
    /// The unit containing <paramref name="for"/>: a calendar day, week, month or year,
    /// or a fixed-length second/minute/hour. Null when the result leaves the supported range.
    /// </summary>
    public DateInterval? DateInterval(Component of, DateTimeOffset @for)
    {
        var wall = Wall(@for);
        switch (of)
        {
            case Component.Second:
                // The remainder comes from wall ticks, but a whole-hour or whole-minute zone
                // offset leaves it the same as in UTC.
                return FixedLength(@for, wall.Ticks % TimeSpan.TicksPerSecond, TimeSpan.FromSeconds(1));
            case Component.Minute:
                return FixedLength(@for, wall.Ticks % TimeSpan.TicksPerMinute, TimeSpan.FromMinutes(1));
            case Component.Hour:
                return FixedLength(@for, wall.Ticks % TimeSpan.TicksPerHour, TimeSpan.FromHours(1));
        }

        try
        {
            // Day-level starts are wall dates turned back into instants, so a DST day can last 23
            // or 25 hours.
            var start = of switch
            {
                Component.Weekday or Component.Day => wall.Date,
                Component.WeekOfYear => wall.Date.AddDays(-DaysSinceWeekStart(wall)),
                Component.Month => new DateTime(wall.Year, wall.Month, 1),
                Component.Year => new DateTime(wall.Year, 1, 1),
                _ => throw new ArgumentOutOfRangeException(nameof(of)),
            };

            var end = of switch
            {
                Component.WeekOfYear => start.AddDays(7),
                Component.Month => start.AddMonths(1),
                Component.Year => start.AddYears(1),
                _ => start.AddDays(1),
            };
            return new DateInterval(Instant(start), Instant(end));
        }
        catch (ArgumentOutOfRangeException)
        {
            // Dates near DateTime.MinValue or MaxValue overflow on AddDays, AddMonths or AddYears
            // and are reported as null.
            return null;
        }
    }

    /// <summary>
    /// <paramref name="to"/> shifted by <paramref name="value"/> whole <paramref name="byAdding"/> units. Null
    /// when the result leaves the supported range. Day and longer components keep
    /// their wall-clock meaning across DST; sub-day ones shift elapsed time exactly.
    /// </summary>
    public DateTimeOffset? Date(Component byAdding, int value, DateTimeOffset to)
    {
        try
        {
            if (byAdding is Component.Second or Component.Minute or Component.Hour)
            {
                var moved = byAdding switch
                {
                    Component.Second => to.AddSeconds(value),
                    Component.Minute => to.AddMinutes(value),
                    _ => to.AddHours(value),
                };
                // Sub-day shifts move elapsed time, so adding 1 hour across a DST change shows as
                // 0 or 2 hours on the wall clock.
                return moved.ToUniversalTime();
            }

            // Returning the input unchanged keeps its offset and avoids an Instant round-trip,
            // which could move an ambiguous time.
            if (value == 0)
            {
                return to;
            }

            var wall = Wall(to);
            var shifted = byAdding switch
            {
                Component.Weekday or Component.Day => wall.AddDays(value),
                Component.WeekOfYear => wall.AddDays(7 * value),
                Component.Month => wall.AddMonths(value),
                Component.Year => wall.AddYears(value),
                _ => throw new ArgumentOutOfRangeException(nameof(byAdding)),
            };
            return Instant(shifted);
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    /// <summary>Puts date components into a concrete date. Null when the result leaves the supported range.</summary>
    public DateTimeOffset? Date(DateComponents from)
    {
        try
        {
            // Values overflow by addition instead of being rejected; for example Month 13 gives
            // January of the next year and Day 0 gives the last day of the month before.
            var wall = new DateTime(from.Year ?? 1970, 1, 1)
                .AddMonths((from.Month ?? 1) - 1)
                .AddDays((from.Day ?? 1) - 1)
                .AddHours(from.Hour ?? 0)
                .AddMinutes(from.Minute ?? 0)
                .AddSeconds(from.Second ?? 0);
            return Instant(wall);
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    /// <summary>The value of <paramref name="component"/> in the wall-clock time of <paramref name="from"/>.</summary>
    public int GetComponent(Component component, DateTimeOffset from)
    {
        var wall = Wall(from);
        return component switch
        {
            Component.Year => wall.Year,
            Component.Month => wall.Month,
            Component.Day => wall.Day,
            Component.Hour => wall.Hour,
            Component.Minute => wall.Minute,
            Component.Second => wall.Second,
            Component.Weekday => Weekday(wall),
            _ => throw new ArgumentOutOfRangeException(nameof(component)),
        };
    }

    /// <summary>Extracts the given date components from a date.</summary>
    public DateComponents DateComponents(IEnumerable<Component> components, DateTimeOffset from)
    {
        var wall = Wall(from);
        // An existing HashSet is reused to avoid a copy; any other sequence is materialized once.
        var set = components as HashSet<Component> ?? components.ToHashSet();
        return new DateComponents(
            year: set.Contains(Component.Year) ? wall.Year : null,
            month: set.Contains(Component.Month) ? wall.Month : null,
            day: set.Contains(Component.Day) ? wall.Day : null,
            hour: set.Contains(Component.Hour) ? wall.Hour : null,
            minute: set.Contains(Component.Minute) ? wall.Minute : null,
            second: set.Contains(Component.Second) ? wall.Second : null,
            weekday: set.Contains(Component.Weekday) ? Weekday(wall) : null);
    }

    /// <summary>True when both dates fall in the same calendar day (wall clock).</summary>
    public bool IsDate(DateTimeOffset date, DateTimeOffset inSameDayAs)
    {
        return Wall(date).Date == Wall(inSameDayAs).Date;
    }

    /// <summary>True when both dates fall in the same unit of <paramref name="toGranularity"/>.</summary>
    public bool IsDate(DateTimeOffset date, DateTimeOffset equalTo, Component toGranularity)
    {
        // When both dates are out of range the two nulls compare equal, so the result is true.
        return this.DateInterval(toGranularity, date)?.Start == this.DateInterval(toGranularity, equalTo)?.Start;
    }

    public bool IsDateInWeekend(DateTimeOffset date)
    {
        var weekday = Wall(date).DayOfWeek;
        // The weekend is fixed to Saturday and Sunday, whatever FirstWeekday is.
        return weekday == DayOfWeek.Sunday || weekday == DayOfWeek.Saturday;
    }

    /// <summary>
    /// A fixed-length slice of elapsed time starting <paramref name="ticksIntoUnit"/> ticks
    /// before <paramref name="date"/> and lasting <paramref name="length"/>.
    /// </summary>
    private static DateInterval FixedLength(DateTimeOffset date, long ticksIntoUnit, TimeSpan length)
    {
        // Ticks keep the date's own offset, so subtract to the *UTC* boundary.
        var start = date.AddTicks(-ticksIntoUnit).ToUniversalTime();
        return new DateInterval(start, start + length);
    }

    private static int Weekday(DateTime wall)
    {
        return (int)wall.DayOfWeek + 1;
    }

    private int DaysSinceWeekStart(DateTime wall)
    {
        // The + 7 keeps the left side non-negative before %, since C# % keeps the sign of the
        // dividend.
        return (Weekday(wall) - this.FirstWeekday + 7) % 7;
    }

    private DateTime Wall(DateTimeOffset date)
    {
        return TimeZoneInfo.ConvertTime(date, this.TimeZone).DateTime;
    }

    /// <summary>
    /// The instant a wall-clock time denotes. Ambiguous fall-back times resolve to the
    /// earlier instant; spring-forward times that do not exist land past the gap.
    /// </summary>
    private DateTimeOffset Instant(DateTime wall)
    {
        // The wall time is read as if it were UTC; subtracting a true zone offset then gives the
        // candidate instant.
        var anchor = new DateTimeOffset(DateTime.SpecifyKind(wall, DateTimeKind.Unspecified), TimeSpan.Zero);
        // The offsets a day either side are the ones before and after any transition near this
        // wall time.
        var yesterday = this.TimeZone.GetUtcOffset(anchor.AddDays(-1));
        var tomorrow = this.TimeZone.GetUtcOffset(anchor.AddDays(1));

        DateTimeOffset? best = null;
        foreach (var offset in new[] { yesterday, tomorrow })
        {
            var candidate = anchor - offset;
            // A candidate counts only if the zone really uses that offset at that instant; during
            // a fall-back both match and the earlier one wins.
            if (this.TimeZone.GetUtcOffset(candidate) == offset && (best is null || candidate < best))
            {
                best = candidate;
            }
        }

        // No candidate matches inside a spring-forward gap, so the pre-gap offset is used and
        // lands after the gap.
        return best ?? anchor - yesterday;
    }
}
