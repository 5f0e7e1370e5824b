using RalneTec.Core;
using Calendar = RalneTec.Core.Calendar;

namespace RalneTec.Tests;

public class CoreCalendarTests
{
    [Fact]
    public void LocalDayIntervalFollowsTheTimeZoneNotUtc()
    {
        var zone = TimeZoneInfo.CreateCustomTimeZone("Test-7", TimeSpan.FromHours(-7), "Test-7", "Test-7");
        var calendar = new Calendar(zone);
        // 03:00 UTC on 10 March is 20:00 on 9 March locally.
        var instant = new DateTimeOffset(2024, 3, 10, 3, 0, 0, TimeSpan.Zero);

        var day = calendar.DateInterval(Calendar.Component.Day, instant);

        Assert.Equal(new DateTimeOffset(2024, 3, 9, 7, 0, 0, TimeSpan.Zero), day?.Start);
        Assert.Equal(new DateTimeOffset(2024, 3, 10, 7, 0, 0, TimeSpan.Zero), day?.End);
        Assert.Equal(day?.Start, calendar.StartOfDay(instant));
        Assert.Equal(9, calendar.DateComponents([Calendar.Component.Day], instant).Day);
    }
}
