using RalneTec.AppUpdateControl;
using RalneTec.Core;
using RalneTec.Storage;
using RalneTec.Sync;

namespace RalneTec.Tests;

[Collection("Backend")]
public class SyncTests
{
    private static SessionMinute SyncMinute(Guid session) =>
        new(session, DateTimeOffset.UtcNow, "device", "UTC", 12, 3, 2, 1, 0, 40, 2, 5, 0, 0, 120.5, 0, 12, 4, 6, 2, 30, 12, 0, 0);

    private static async Task Sync(SyncManager sync)
    {
        sync.SyncNow();
        if (sync.CurrentSync is { } running)
        {
            await running;
        }
    }

    [Fact]
    public async Task SyncNowUploadsTheLogsInBatchesAndAdvancesTheCursor()
    {
        string directory = BackendTestSupport.TemporaryDirectory();
        var connection = await BackendTestSupport.SignedIn(directory);
        var events = new EventLogFile(directory);
        var minutes = new SessionMinuteLogFile(directory);
        var appended = Enumerable.Range(0, SyncManager.BatchSize + 1).Select(_ => new Event(EventKind.Started, app: "Editor")).ToList();
        appended.ForEach(events.Append);
        Guid session = Guid.NewGuid();
        minutes.Append(SyncMinute(session));
        minutes.Append(SyncMinute(session));
        var updateControl = new UpdateControl();
        var sync = new SyncManager(events, minutes, connection, updateControl);

        await Sync(sync);

        Assert.Null(sync.LastError);
        Assert.Equal((SyncManager.BatchSize + 1, 2), (sync.LastSyncedCount, sync.LastSyncedMinuteCount));
        var received = await BackendTestSupport.Received("api/sync_desktop_activity/");
        Assert.All(appended, @event => Assert.Single(received, row => BackendTestSupport.Holds(row, "id", @event.Id)));
        Assert.Equal(2, (await BackendTestSupport.Received("api/sync_desktop_minutes/")).Count(row => BackendTestSupport.Holds(row, "sessionIdentifier", session)));
        Assert.Empty(events.UnsyncedTail().bytes);
        Assert.Empty(minutes.UnsyncedTail().Bytes);
        Assert.False(updateControl.UpdateRequired);
        Assert.NotNull(updateControl.MinimumAppVersion);

        sync.SyncNow();
        Assert.Null(sync.CurrentSync);
    }

    [Fact]
    public async Task AFailedSyncBacksOffAndKeepsTheRows()
    {
        string directory = BackendTestSupport.TemporaryDirectory();
        var connection = await BackendTestSupport.SignedIn(directory);
        var events = new EventLogFile(directory);
        var minutes = new SessionMinuteLogFile(directory);
        var kept = new Event(EventKind.Started, app: "Editor");
        events.Append(kept);
        var sync = new SyncManager(events, minutes, connection, new UpdateControl());

        using (BackendTestSupport.Down())
        {
            await Sync(sync);
        }

        Assert.NotNull(sync.LastError);
        Assert.NotEmpty(events.UnsyncedTail().bytes);
        sync.SyncNow();
        Assert.Null(sync.CurrentSync);
        var relaunched = new SyncManager(events, minutes, connection, new UpdateControl());
        await Sync(relaunched);
        Assert.Equal(1, relaunched.LastSyncedCount);
        Assert.Contains(await BackendTestSupport.Received("api/sync_desktop_activity/"), row => BackendTestSupport.Holds(row, "id", kept.Id));
    }

    [Fact]
    public async Task ARejectedAppVersionRequiresAnUpdateAndStopsSyncing()
    {
        string directory = BackendTestSupport.TemporaryDirectory();
        var connection = await BackendTestSupport.SignedIn(directory);
        var events = new EventLogFile(directory);
        events.Append(new Event(EventKind.Started, app: "Editor"));
        var updateControl = new UpdateControl();
        // An old build: the same requests, claiming a version below the backend's minimum.
        var oldBuild = new SyncManager.Transport(
            request => SyncManager.Transport.Backend.PostEvents(request with { AppVersion = "0.0.1" }),
            request => SyncManager.Transport.Backend.PostMinutes(request with { AppVersion = "0.0.1" }));
        var sync = new SyncManager(events, new SessionMinuteLogFile(directory), connection, updateControl, oldBuild);

        await Sync(sync);

        Assert.True(updateControl.UpdateRequired);
        Assert.Equal(updateControl.Message, sync.LastError);
        Assert.NotEmpty(events.UnsyncedTail().bytes);
        sync.SyncNow();
        Assert.Null(sync.CurrentSync);
    }
}
