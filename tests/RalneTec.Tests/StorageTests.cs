using System.Text;
using RalneTec.Core;
using RalneTec.Storage;

namespace RalneTec.Tests;

internal static class StorageTestData
{
    public static readonly DateTimeOffset Day = new(2026, 3, 10, 0, 0, 0, TimeSpan.Zero);
    public static readonly DateInterval Today = new(Day, Day.AddDays(1));
    public static readonly Calendar Utc = new(TimeZoneInfo.Utc);

    public static string Directory()
    {
        var directory = Path.Combine(Path.GetTempPath(), "ralnetec-storage-" + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(directory);
        return directory;
    }

    public static Event Start(DateTimeOffset at, string app) =>
        new(EventKind.SessionStart, date: at, app: app, title: app + " window", startReason: SessionStartReason.AppSwitch);

    /// <summary>A minute of input with focus and foreground media counts, so CountsOnly changes it.</summary>
    public static SessionMinute Minute(Guid session, DateTimeOffset at) =>
        new(session, at, "device", "UTC", 60, 40, 30, 10, 0, 120, 4, 6, 0, 0, 300, 1, 60, 50, 10, 0, 42, 60, 30, 0);
}

public class StorageTests
{
    private static readonly DateTimeOffset Day = StorageTestData.Day;

    [Fact]
    public void LogsAppendReadADayBackAndPageEventsNewestFirst()
    {
        var directory = StorageTestData.Directory();
        var log = new EventLogFile(directory);
        var events = Enumerable.Range(0, 6).Select(index => StorageTestData.Start(Day.AddHours(index * 6 - 6), "App" + index)).ToList();
        foreach (var @event in events) log.Append(@event);
        var minuteLog = new SessionMinuteLogFile(directory);
        var minutes = new[] { Day.AddMinutes(-1), Day, Day.AddHours(23).AddMinutes(59), Day.AddDays(1) }
            .Select(at => StorageTestData.Minute(events[1].Id, at)).ToList();
        foreach (var minute in minutes) minuteLog.Append(minute);

        // A new instance with a small read chunk pages the file backwards.
        var reopened = new EventLogFile(directory, readChunkSize: 100);
        Assert.Equal(events.Skip(1).Take(4), reopened.Events(StorageTestData.Today));
        Assert.Equal([events[5], events[4]], reopened.Events(null, 2));
        Assert.Equal([events[3], events[2], events[1]], reopened.Events(events[4], 3));
        Assert.Equal(minutes.Skip(1).Take(2), new SessionMinuteLogFile(directory).Minutes(StorageTestData.Today));
    }

    [Fact]
    public void RewriteKeepsUnchangedLinesBumpsTheGenerationAndRefusesAStaleCursor()
    {
        var directory = StorageTestData.Directory();
        var log = new EventLogFile(directory);
        var kept = StorageTestData.Start(Day, "Code");
        var dropped = StorageTestData.Start(Day.AddMinutes(1), "Slack");
        // Written by hand with extra spaces: the line decodes, and an unchanged row keeps these bytes.
        var handWritten = Encoding.UTF8.GetString(JSONCoding.Iso8601Encoder.Encode(kept)).Replace(",", ", ");
        File.WriteAllText(log.FileURL, handWritten + "\n");
        log.Append(dropped);
        var (tail, generation) = log.UnsyncedTail();
        Assert.Equal(File.ReadAllBytes(log.FileURL), tail);

        log.Rewrite(@event => @event.Id == dropped.Id ? null : @event);

        Assert.Equal(handWritten + "\n", File.ReadAllText(log.FileURL));
        Assert.False(log.AdvanceSyncCursor((ulong)tail.Length, generation));
        var (fresh, next) = log.UnsyncedTail();
        Assert.Equal((generation + 1, handWritten + "\n"), (next, Encoding.UTF8.GetString(fresh)));
        Assert.True(log.AdvanceSyncCursor((ulong)fresh.Length, next));
        Assert.Empty(log.UnsyncedTail().bytes);

        var minuteLog = new SessionMinuteLogFile(directory);
        var minute = StorageTestData.Minute(kept.Id, Day);
        minuteLog.Append(minute);
        minuteLog.Append(minute with { MinuteStart = Day.AddMinutes(1) });
        var (minuteTail, minuteGeneration) = minuteLog.UnsyncedTail();
        minuteLog.Rewrite(row => row.MinuteStart == Day ? row : null);
        Assert.False(minuteLog.AdvanceSyncCursor((ulong)minuteTail.Length, minuteGeneration));
        Assert.Equal((minuteGeneration + 1, JSONCoding.Iso8601Encoder.Encode(minute).Length + 1), (minuteLog.UnsyncedTail().Generation, minuteLog.UnsyncedTail().Bytes.Length));
    }

    [Fact]
    public void BlocklistPurgeBlocksMatchingSessionsAndDropsMatchingMedia()
    {
        var directory = StorageTestData.Directory();
        var events = new EventLogFile(directory);
        var minutes = new SessionMinuteLogFile(directory);
        var slack = StorageTestData.Start(Day.AddHours(9), "Slack");
        var code = StorageTestData.Start(Day.AddHours(10), "Code");
        var call = new Event(EventKind.AudioInputStart, date: Day.AddHours(9).AddMinutes(1), app: "Slack");
        foreach (var @event in new[] { slack, call, code }) events.Append(@event);
        var slackMinute = StorageTestData.Minute(slack.Id, Day.AddHours(9));
        var codeMinute = StorageTestData.Minute(code.Id, Day.AddHours(10));
        minutes.Append(slackMinute);
        minutes.Append(codeMinute);

        BlocklistPurge.Purge(" SLACK ", events, minutes);

        var after = events.Events(StorageTestData.Today);
        Assert.Equal([slack.Id, code.Id], after.Select(@event => @event.Id));
        Assert.Equal((EventKind.SessionStart, true, null, null, SessionStartReason.AppSwitch),
            (after[0].Kind, after[0].IsBlocked, after[0].App, after[0].Title, after[0].StartReason));
        Assert.Equal(code, after[1]);
        var kept = minutes.Minutes(StorageTestData.Today);
        Assert.Equal([slackMinute.CountsOnly, codeMinute], kept);
        Assert.Equal((120, 0), (kept[0].KeyPresses, kept[0].CharactersAdded));
    }

    [Fact]
    public void TodayExportWritesTodaysEventsThenMinutesAsJsonLines()
    {
        var directory = StorageTestData.Directory();
        var events = new EventLogFile(directory);
        var minutes = new SessionMinuteLogFile(directory);
        var yesterday = StorageTestData.Start(Day.AddHours(-2), "Mail");
        var today = StorageTestData.Start(Day.AddHours(9), "Code");
        var minute = StorageTestData.Minute(today.Id, Day.AddHours(9));
        minutes.Append(minute);
        events.Append(yesterday);
        events.Append(today);

        var lines = Encoding.UTF8.GetString(TodayExport.Data(events, minutes, Day.AddHours(12), StorageTestData.Utc)).Split('\n');

        Assert.Equal(3, lines.Length);
        Assert.Equal("", lines[2]);
        Assert.Equal(today, JSONCoding.Iso8601Decoder.Decode<Event>(Encoding.UTF8.GetBytes(lines[0])));
        Assert.Equal(minute, JSONCoding.Iso8601Decoder.Decode<SessionMinute>(Encoding.UTF8.GetBytes(lines[1])));
    }

    [Fact]
    public void PrunerRemovesEverythingBeforeTheCutoffButKeepsTheCutoffDay()
    {
        var directory = StorageTestData.Directory();
        var events = new EventLogFile(directory);
        var minutes = new SessionMinuteLogFile(directory);
        var derived = new DerivedDayStore(directory, StorageTestData.Utc);
        var old = StorageTestData.Start(Day.AddHours(-1), "Mail");
        var recent = StorageTestData.Start(Day.AddHours(7), "Code");
        events.Append(old);
        events.Append(recent);
        minutes.Append(StorageTestData.Minute(old.Id, Day.AddHours(-1)));
        minutes.Append(StorageTestData.Minute(recent.Id, Day.AddHours(7)));
        var row = new DerivedMinute(Day, Mode.Typing, 0.5, Purpose.Build, "Code", 14);
        derived.Save([row], Day.AddDays(-1));
        derived.Save([row], Day);

        Pruner.Prune(events, minutes, new StorageLayout(directory), Day.AddHours(6), StorageTestData.Utc);

        var everything = new DateInterval(Day.AddDays(-2), Day.AddDays(2));
        Assert.Equal([recent], events.Events(everything));
        Assert.Equal([Day.AddHours(7)], minutes.Minutes(everything).Select(minute => minute.MinuteStart));
        Assert.False(File.Exists(derived.FileURL(Day.AddDays(-1))));
        Assert.Equal([row], derived.Minutes(Day));
    }

    [Fact]
    public void DerivedDayStoreSavesAndReloadsADay()
    {
        var directory = StorageTestData.Directory();
        var rows = new[]
        {
            new DerivedMinute(Day.AddHours(9), Mode.Typing, 0.42, Purpose.Build, "Code", 14, 12,
                new MinuteSignals(0.5, 0.25, 0.1), new MinuteMeters(0.7, 0.6, 0.1, 0.2)),
            new DerivedMinute(Day.AddHours(9).AddMinutes(1), Mode.Absent, 0, Purpose.Unknown, null, 14),
        };
        new DerivedDayStore(directory, StorageTestData.Utc).Save(rows, Day.AddHours(12));

        var reopened = new DerivedDayStore(directory, StorageTestData.Utc);
        Assert.Equal(rows, reopened.Minutes(Day));
        Assert.Empty(reopened.Minutes(Day.AddDays(1)));
    }

    [Fact]
    public void SettingsControllerSavesAfterItsDebounceAndOnFlush()
    {
        var directory = StorageTestData.Directory();
        var context = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null);
        var controller = new SettingsController(new SettingsFile(directory));
        SynchronizationContext.SetSynchronizationContext(context);

        controller.AddBlocklistTerm("Slack");
        controller.AddBlocklistTerm("slack");
        controller.AddBlocklistTerm("Mail");
        controller.SetEventTypeEnabled(EventType.Video, false);
        controller.SetContextMetricEnabled(ContextMetric.MouseDistance, false);
        controller.SetIdleMinutes(30);

        var expected = new AppSettings(idleMinutes: 30, blocklistTerms: ["Slack", "Mail"], disabledEventTypes: [EventType.Video],
            disabledContextMetrics: [ContextMetric.MouseDistance]);
        Assert.Equal(expected, controller.Settings);
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (new SettingsFile(directory).Load() != expected && DateTime.UtcNow < deadline) Thread.Sleep(50);
        Assert.Equal(expected, new SettingsFile(directory).Load());

        controller.RemoveBlocklistTerm("Slack");
        controller.SetIdleMinutes(45);
        controller.Flush();
        Assert.Equal(expected with { BlocklistTerms = new[] { "Mail" }.ToEquatableList(), IdleMinutes = 45 }, new SettingsFile(directory).Load());
    }

    [Fact]
    public void DeviceIdentityStaysTheSameAcrossInstances()
    {
        var directory = StorageTestData.Directory();

        var identifier = DeviceIdentity.Identifier(new StorageLayout(directory));

        Assert.Equal(identifier, DeviceIdentity.Identifier(new StorageLayout(directory)));
        Assert.Equal(identifier, File.ReadAllText(new StorageLayout(directory).DeviceIdentifierURL));
    }
}
