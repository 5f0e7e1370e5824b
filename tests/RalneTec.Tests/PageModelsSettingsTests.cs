using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using RalneTec.AppUpdateControl;
using RalneTec.ComponentModels;
using RalneTec.Core;
using RalneTec.OAuth;
using RalneTec.PageModels;
using RalneTec.Storage;
using RalneTec.Sync;

namespace RalneTec.Tests;

public class PageModelsSettingsTests
{
    [Fact]
    public void SettingsTogglesBlocklistIdleMinutesAndTodaysExport()
    {
        using var rig = new PageModelsRig();
        rig.LoadToday();
        rig.Session(rig.At(9, 0), "Secret Editor", 2, title: "plan.txt");
        rig.Record(new Event(EventKind.ScreenLocked));
        string? chosen = null, suggested = null;
        var model = new SettingsPageModel(rig.Settings, rig.Layout, rig.EventStore, rig.MinuteStore, rig.Coordinator,
            name => { suggested = name; return chosen; }, _ => { }, () => { });

        model.SetEnabled(EventType.Video, false);
        model.SetEnabled(EventType.Lifecycle, false);
        model.SetEnabled(ContextMetric.Clicks, false);
        model.SetEnabled(ContextMetric.InputActivity, false);
        Assert.Equal((false, true, false, true), (model.IsEnabled(EventType.Video), model.IsEnabled(EventType.Lifecycle),
            model.IsEnabled(ContextMetric.Clicks), model.IsEnabled(ContextMetric.InputActivity)));

        model.AddBlocklistTerm(" secret ");
        Assert.Equal(["secret"], model.BlocklistTerms);
        rig.Loop.Until(() => rig.Coordinator.TodaySessions.Single().IsBlocked);
        Assert.Null(rig.Coordinator.TodaySessions.Single().Fields.App);
        model.RemoveBlocklistTerm("SECRET");
        Assert.Empty(model.BlocklistTerms);

        model.IdleMinutes = 500;
        Assert.Equal(AppSettings.IdleMinutesRange.UpperBound, model.IdleMinutes);
        model.IdleMinutes = 0;
        Assert.Equal(AppSettings.IdleMinutesRange.LowerBound, model.IdleMinutes);

        string path = Path.Combine(rig.Layout.Directory, "today.jsonl");
        model.DownloadTodayData();
        Assert.False(File.Exists(path));
        Assert.Equal("ralnetec-" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".jsonl", suggested);
        chosen = path;
        model.DownloadTodayData();
        Assert.Equal(TodayExport.Data(rig.EventStore, rig.MinuteStore, DateTimeOffset.UtcNow, Core.Calendar.Current), File.ReadAllBytes(path));
        Assert.Contains("screen_locked", File.ReadAllText(path));
    }

    [Fact]
    public void UpsellShowsOnceUsageMeetsTheThresholdUntilDismissedOrOptedOut()
    {
        using var rig = new PageModelsRig();
        void Day(int day)
        {
            for (int minute = 0; minute < 181; minute++)
                rig.MinuteStore.Append(PageModelsData.Typing(Guid.Empty, rig.At(9, minute, day)));
        }
        Day(-2);
        var model = new AccountUpsellModel(new RalneTecConnection(rig.Layout.TokenURL), rig.Settings, rig.MinuteStore, now: () => rig.Now);
        rig.Loop.Settle();
        Assert.False(model.IsShowing);

        Day(-1);
        model.Recheck();
        rig.Loop.Until(() => model.IsShowing);

        // After a dismissal counting restarts then, against the higher bar.
        model.Dismiss();
        Assert.Equal(rig.Now, rig.Settings.Settings.AccountUpsellDismissedAt);
        model.Recheck();
        rig.Loop.Settle();
        Assert.False(model.IsShowing);

        rig.Settings.Settings = rig.Settings.Settings with { AccountUpsellDismissedAt = null };
        rig.Loop.Until(() => model.IsShowing);
        model.OptOut();
        model.Recheck();
        rig.Loop.Settle();
        Assert.False(model.IsShowing);
        model.Dispose();
    }
}

[Collection("Backend")]
public class PageModelsBackendTests
{
    [Fact]
    public async Task AccountShowsSignInAndSyncState()
    {
        var connection = await BackendTestSupport.SignedIn(BackendTestSupport.TemporaryDirectory());
        using var rig = new PageModelsRig();
        var updateControl = new UpdateControl();
        var sync = new SyncManager(rig.EventStore, rig.MinuteStore, connection, updateControl);
        var model = new AccountPageModel(connection, sync, updateControl);
        Assert.True(model.IsSignedIn);
        Assert.Null(model.SyncSummary);

        rig.Record(new Event(EventKind.ScreenLocked));
        sync.SyncNow();
        rig.Loop.Until(() => model.SyncSummary != null);
        Assert.StartsWith("Last synced ", model.SyncSummary);
        Assert.EndsWith(" · 1 new events", model.SyncSummary);

        updateControl.NoteMinimumAppVersion("999.0");
        Assert.Equal(updateControl.Message, model.UpdateMessage);
        int changes = 0;
        model.PropertyChanged += (_, _) => changes++;
        connection.SignOut();
        rig.Loop.Until(() => changes > 0);
        Assert.Equal((false, null, null), (model.IsSignedIn, model.SyncSummary, model.ErrorMessage));
    }

    [Fact]
    public async Task UpdateBannerShowsAReadyVersionUntilDismissed()
    {
        byte[] package = [1, 2, 3];
        string name = $"RalneTec-{Guid.NewGuid():N}.zip", feed = $"feed-{Guid.NewGuid():N}.json";
        BackendTestSupport.Publish(name, package);
        BackendTestSupport.Publish(feed, Encoding.UTF8.GetBytes(
            $$"""{"version":"999.0.0","url":"{{name}}","sha256":"{{Convert.ToHexStringLower(SHA256.HashData(package))}}"}"""));
        using var loop = new PageModelsLoop();
        var toasts = new ToastCenter();
        var updater = new AppUpdater(new Uri(BackendTestSupport.BaseURL, "updates/" + feed),
            Path.Combine(BackendTestSupport.TemporaryDirectory(), "Updates"), new UpdateInstallation(_ => { }));
        var model = new UpdateBannerModel(updater, toasts);

        Assert.False(model.IsShowing);
        model.Install();
        Assert.Equal(UpdateBannerModel.InstallFailedMessage, toasts.Message);

        var check = updater.CheckForUpdates();
        loop.Until(() => check.IsCompleted);
        Assert.True(model.IsShowing);
        Assert.Equal("RalneTec 999.0.0 is ready to install", model.Message);
        model.Dismiss();
        Assert.False(model.IsShowing);
        model.Reveal();
        Assert.True(model.IsShowing);
    }

    [Fact]
    public void ReportProblemValidatesSendsAndStartsOver()
    {
        using var loop = new PageModelsLoop();
        string directory = BackendTestSupport.TemporaryDirectory();
        var connection = new RalneTecConnection(Path.Combine(directory, "token"));
        var updateControl = new UpdateControl();
        var sync = new SyncManager(new EventLogFile(directory), new SessionMinuteLogFile(directory), connection, updateControl);
        var model = new ReportProblemModel(new ProblemReporter(connection, sync, updateControl), connection);

        Assert.False(model.CanSend);
        model.Message = new string('x', 10001);
        Assert.NotNull(model.MessageLengthWarning);
        Assert.False(model.CanSend);
        model.Message = " The stats page stays empty " + Guid.NewGuid();
        model.Email = "me@example";
        Assert.False(model.CanSend);
        model.Email = "me@example.com";
        Assert.True(model.CanSend);

        model.Send();
        loop.Until(() => !model.IsSending);
        Assert.True(model.IsSent, model.FailureMessage);

        model.StartOver();
        Assert.Equal(("", false, true), (model.Message, model.IsSent, model.IncludesDiagnostics));
    }
}
