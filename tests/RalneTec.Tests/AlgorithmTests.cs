using RalneTec.Algorithm;
using RalneTec.Core;

namespace RalneTec.Tests;

/// <summary>Builds recorded days (events and session minutes) and derives them as DayDerivation does.</summary>
internal sealed class AlgorithmTestDay(DateTimeOffset day)
{
    public static readonly Calendar Utc = new(TimeZoneInfo.Utc);

    public DateTimeOffset Day { get; } = day;
    public List<Event> Events { get; } = [];
    public List<SessionMinute> Minutes { get; } = [];

    public DateTimeOffset At(int hour, int minute) => Day.AddHours(hour).AddMinutes(minute);

    /// <summary>Starts a focus session and records <paramref name="count"/> minutes of it.</summary>
    public AlgorithmTestDay Session(DateTimeOffset at, int count, string app, string? host = null,
        int input = 0, int keySamples = 0, int keys = 0, int scrollSamples = 0, int scrolls = 0)
    {
        var start = new Event(EventKind.SessionStart, date: at, app: app, urlHost: host, startReason: SessionStartReason.AppSwitch);
        Events.Add(start);
        for (var index = 0; index < count; index++)
            Minutes.Add(new SessionMinute(start.Id, at.AddMinutes(index), "device", "UTC", 60, input, keySamples, 0, scrollSamples,
                keys, 0, 0, 0, scrolls, 0, 0, 60, 60, 0, 0, keys / 2, 0, 0, 0));
        return this;
    }

    public AlgorithmTestDay Typing(DateTimeOffset at, int count, int keys = 150) =>
        Session(at, count, "Code", input: 50, keySamples: 45, keys: keys);

    /// <summary>Records an absence or media start and its matching end.</summary>
    public AlgorithmTestDay Pair(EventKind start, DateTimeOffset from, DateTimeOffset to, string? app = null)
    {
        var opening = new Event(start, date: from, app: app);
        Events.Add(opening);
        Events.Add(new Event(AbsenceOrMediaEnd(start), date: to, sessionIdentifier: opening.Id));
        return this;
    }

    private static EventKind AbsenceOrMediaEnd(EventKind start) =>
        start.MediaStream() is { } stream ? stream.StopKind() : DerivationPipeline.AbsenceEndByStart[start];

    public IReadOnlyList<DerivedMinute> Derive(DateTimeOffset now) =>
        DerivationPipeline.Derive(new DerivationInput(DayBoundaries.Day(Day, Utc), SessionLedger.FocusSessions(Events, Minutes, now),
            Minutes, SessionLedger.MediaSessions(Events, now), Events, ShippedPurposeTable.Shipped, 2), now);

    /// <summary>
    /// A work day: typing in the editor 09:00-11:59 with a call 09:20-09:29, then YouTube; a longer
    /// day types on until 12:29.
    /// </summary>
    public static (DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes) WorkDay(DateTimeOffset day, bool longer = false)
    {
        var recorded = new AlgorithmTestDay(day);
        var typingEnd = longer ? 210 : 180;
        recorded.Typing(recorded.At(9, 0), 120).Typing(recorded.At(11, 0), typingEnd - 120, keys: 100)
            .Pair(EventKind.AudioInputStart, recorded.At(9, 20), recorded.At(9, 30), "zoom.us")
            .Session(recorded.At(9, typingEnd), 30, "Google Chrome", "www.youtube.com", input: 40, scrollSamples: 40, scrolls: 600);
        return (day, recorded.Derive(day.AddDays(1)));
    }

    /// <summary>
    /// Tuesday 09:00-09:19: typing in the editor, scrolling YouTube, a quiet stretch back in the editor,
    /// typing while the screen is locked, then a call.
    /// </summary>
    public static (AlgorithmTestDay Day, IReadOnlyList<DerivedMinute> Minutes) Synthetic()
    {
        var day = new AlgorithmTestDay(new DateTimeOffset(2026, 3, 10, 0, 0, 0, TimeSpan.Zero));
        day.Typing(day.At(9, 0), 5)
            .Session(day.At(9, 5), 3, "Google Chrome", "www.youtube.com", input: 40, scrollSamples: 40, scrolls: 600)
            .Session(day.At(9, 8), 6, "Code")
            .Typing(day.At(9, 14), 2)
            .Pair(EventKind.ScreenLocked, day.At(9, 14), day.At(9, 16))
            .Session(day.At(9, 16), 2, "zoom.us", input: 3)
            .Pair(EventKind.AudioInputStart, day.At(9, 16), day.At(9, 18), "zoom.us");
        return (day, day.Derive(day.At(9, 20)));
    }
}

public class AlgorithmTests
{
    private static readonly Calendar Utc = AlgorithmTestDay.Utc;
    private static readonly DateTimeOffset Monday = new(2026, 3, 9, 0, 0, 0, TimeSpan.Zero);

    private static List<(DateTimeOffset Day, IReadOnlyList<DerivedMinute> Minutes)> WorkWeek() =>
        [.. Enumerable.Range(0, 5).Select(offset => AlgorithmTestDay.WorkDay(Monday.AddDays(offset), longer: offset == 2))];

    [Fact]
    public void DeriveGivesModesPurposesAndAbsenceByTheRules()
    {
        var (_, minutes) = AlgorithmTestDay.Synthetic();

        // Every whole minute up to now, unobserved ones absent; the idle run starts after two quiet minutes.
        Assert.Equal(9 * 60 + 20, minutes.Count);
        Assert.All(minutes.Take(540), minute => Assert.Equal((Mode.Absent, Purpose.Unknown), (minute.Mode, minute.Purpose)));
        Assert.Equal(
            "Typing Build,Typing Build,Typing Build,Typing Build,Typing Build,"
            + "Scrolling Entertainment,Scrolling Entertainment,Scrolling Entertainment,"
            + "Pausing Build,Pausing Build,Idle Build,Idle Build,Idle Build,Idle Build,"
            + "Absent Build,Absent Build,Talking Meet,Talking Meet,Absent Unknown,Absent Unknown",
            string.Join(",", minutes.Skip(540).Select(minute => $"{minute.Mode} {minute.Purpose}")));
        Assert.Equal(0.75 * 50 / 60, minutes[540].Intensity, 6);
        Assert.Equal("Code", minutes[540].FocusedApp);
        Assert.All(minutes, minute => Assert.Equal(AlgorithmVersion.Current, minute.AlgorithmVersion));
    }

    [Fact]
    public void MeterCalculatorScoresTheLastMinuteBeforeNow()
    {
        var (day, minutes) = AlgorithmTestDay.Synthetic();

        Assert.Equal(Meters.Floor, MeterCalculator.Meters(minutes, day.Day));
        var typing = MeterCalculator.Meters(minutes, day.At(9, 5));
        // Full attention while typing 150 keys a minute: 0.3 + 0.7 * tanh(150 / 120).
        Assert.Equal(10 * (0.3 + 0.7 * Math.Tanh(150 / 120d)), typing.LockedIn, 3);
        Assert.InRange(typing.Productivity, 8, 10);
        var onBreak = MeterCalculator.Meters(minutes, day.At(9, 8));
        Assert.InRange(onBreak.LockedIn, 0, 0.5);
        Assert.InRange(onBreak.Productivity, 0, 0.5);
        // A quiet minute in the editor shortly after intense typing.
        Assert.InRange(MeterCalculator.Meters(minutes, day.At(9, 9)).DeepInThought, 5, 10);
        Assert.Equal(8, MeterCalculator.ActiveMinutes(minutes));
    }

    [Fact]
    public void StreakCalculatorFindsLockedInStreaksAndActiveDayStreaks()
    {
        var (_, monday) = AlgorithmTestDay.WorkDay(Monday);

        // The call breaks the first streak; the next opens on the ten-minute window that averages above 0.5.
        Assert.Equal([(Monday.AddHours(9), Monday.AddHours(9).AddMinutes(26)), (Monday.AddHours(9).AddMinutes(26), Monday.AddHours(12).AddMinutes(6))],
            StreakCalculator.LockedInStreaks(monday).Select(streak => (streak.Start, streak.End)));
        Assert.Null(StreakCalculator.CurrentStreak(monday));
        Assert.Equal(Monday.AddHours(10), StreakCalculator.CurrentStreak([.. monday.Take(600)])!.End);

        // Only a weekend may lie between the days of one streak; a day under 60 active minutes does not count.
        var days = new[] { 0, 1, 3, 4, 7 }.Select(offset => AlgorithmTestDay.WorkDay(Monday.AddDays(offset))).ToList();
        days.Add((Monday.AddDays(5), []));
        Assert.Equal([(Monday, Monday.AddDays(1), 2), (Monday.AddDays(3), Monday.AddDays(7), 3)],
            StreakCalculator.ActiveDayStreaks(days, Utc).Select(streak => (streak.FirstDay, streak.LastDay, streak.Days)));
        Assert.Equal(3, StreakCalculator.CurrentActiveDayStreak(days, Monday.AddDays(8).AddHours(9), Utc)!.Days);
        Assert.Null(StreakCalculator.CurrentActiveDayStreak(days, Monday.AddDays(9), Utc));
    }

    [Fact]
    public void TrendsCalculatorBucketsRhythmBestsAndRecommendations()
    {
        var week = WorkWeek();
        var monday = week[0].Minutes;

        Assert.Equal(new DateInterval(Monday, Monday.AddDays(1)), TrendsCalculator.Period(TrendRange.Day, Monday.AddHours(12), Utc));
        Assert.Equal(new DateInterval(Monday.AddDays(-1), Monday.AddDays(6)), TrendsCalculator.Period(TrendRange.Week, Monday.AddHours(12), Utc));

        // Hourly buckets up to now; meters average present minutes only.
        var period = TrendsCalculator.Period(TrendRange.Day, Monday, Utc);
        var buckets = TrendsCalculator.Buckets(monday, TrendRange.Day, period, Monday.AddHours(12).AddMinutes(30), Utc);
        Assert.Equal(13, buckets.Count);
        Assert.Equal([(Mode.Typing, 50), (Mode.Talking, 10)], buckets[9].MinutesByMode.OrderBy(pair => pair.Key).Select(pair => (pair.Key, pair.Value)));
        Assert.Equal(30, buckets[12].MinutesByPurpose[Purpose.Entertainment]);
        var meters = TrendsCalculator.MeterBuckets(monday, TrendRange.Day, period, Monday.AddHours(12).AddMinutes(30), Utc);
        Assert.Empty(meters[8].Scores);
        Assert.Equal(monday.Skip(540).Take(60).Average(minute => minute.Meters.LockedIn) * 10, meters[9].Scores[Meter.LockedIn], 6);

        var rhythm = TrendsCalculator.DailyRhythm([.. week.Select(entry => entry.Minutes)], Utc);
        Assert.Equal((50, 0.625, 2), (rhythm[9].ActiveMinutesPerDay, rhythm[9].AverageIntensity, rhythm[9].LockedInStartsPerDay));
        Assert.Equal(36, rhythm[12].ActiveMinutesPerDay);

        var bests = TrendsCalculator.PersonalBests(week, Utc).ToDictionary(best => best.Id);
        Assert.Equal(("3h 50m", Monday.AddDays(2)), (bests["most-active-time"].Value, bests["most-active-time"].Date));
        Assert.Equal(("5 days", Monday.AddDays(4)), (bests["longest-active-day-streak"].Value, bests["longest-active-day-streak"].Date));

        var advice = TrendsCalculator.Recommendations(week, Utc);
        Assert.Equal(["meetings-in-peak-hours", "take-breaks"], advice.Select(recommendation => recommendation.Id));
        Assert.Equal("50 minutes of calls fell inside 09:00 and 10:00, your most productive hours.", advice[0].Detail);
        Assert.Equal("Your longest stretch without a break was 3.5 hours.", advice[1].Detail);
        // Advice waits for five active days.
        Assert.Empty(TrendsCalculator.Recommendations(week.Take(4).ToList(), Utc));
    }

    [Fact]
    public void StatsCalculatorSumsThePeriod()
    {
        var days = new[] { AlgorithmTestDay.WorkDay(Monday), AlgorithmTestDay.WorkDay(Monday.AddDays(2), longer: true) };

        var stats = StatsCalculator.Stats(days, Utc);

        Assert.Equal((450, 430, 390, 60, 20, 2, 2), (stats.PresentMinutes, stats.ActiveMinutes, stats.WorkMinutes,
            stats.BreakMinutes, stats.CallMinutes, stats.TrackedDays, stats.ActiveDays));
        Assert.Equal((540, 765), (stats.AverageFirstActiveMinuteOfDay, stats.AverageLastActiveMinuteOfDay));
        Assert.Equal([(Mode.Typing, 370), (Mode.Scrolling, 60), (Mode.Talking, 20)], stats.MinutesByMode.Select(ranked => (ranked.Key, ranked.Minutes)));
        Assert.Equal([(Purpose.Build, 390), (Purpose.Entertainment, 60)], stats.MinutesByPurpose.Select(ranked => (ranked.Key, ranked.Minutes)));
        Assert.Equal([("Code", 390), ("Google Chrome", 60)], stats.TopApps.Select(ranked => (ranked.Key, ranked.Minutes)));
        Assert.Equal(370 / 430d, stats.ProducingShareOfActive);
        Assert.Equal((9, 4), (stats.PeakProductivityHour, stats.BusiestWeekday));
    }

    [Fact]
    public void PurposeResolverResolvesAppsHostsAndOverrides()
    {
        var shipped = ShippedPurposeTable.Shipped;
        Purpose Resolve(string? app, string? host, Mode mode, PurposeTable table) =>
            PurposeResolver.Resolve(PurposeResolver.Lookup(app, host, table), mode, null);

        Assert.Equal(Purpose.Build, Resolve("Code", null, Mode.Typing, shipped));
        // The Windows entries are part of the shipped table.
        Assert.Equal(Purpose.Write, Resolve("WINWORD", null, Mode.Typing, shipped));
        Assert.Equal(Purpose.Entertainment, Resolve("Google Chrome", "www.netflix.com", Mode.Scrolling, shipped));
        // The longest stored host suffix wins: music.youtube.com is music, www.youtube.com a video site.
        Assert.True(PurposeResolver.Lookup(null, "m.music.youtube.com", shipped).IsMusic);
        Assert.Equal((false, 30), (PurposeResolver.Lookup(null, "www.youtube.com", shipped).IsMusic,
            PurposeResolver.Lookup(null, "www.youtube.com", shipped).Weight(Purpose.Learn)));
        Assert.Equal(Purpose.Unknown, Resolve("Frobnicator", null, Mode.Typing, shipped));

        // An override laid over the shipped table replaces the app's entry; where it spans both mode
        // families, the minute's mode picks between them.
        var split = shipped.Overlaid(new PurposeTable(apps: new Dictionary<string, PurposeEntry>
        {
            ["Code"] = new(new Dictionary<Purpose, int> { [Purpose.Learn] = 50, [Purpose.Admin] = 40 }),
        }));
        Assert.Equal((Purpose.Admin, Purpose.Learn), (Resolve("code", null, Mode.Typing, split), Resolve("Code", null, Mode.Scrolling, split)));
    }
}
