using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using RalneTec.AppUpdateControl;
using RalneTec.Core;

namespace RalneTec.Tests;

[Collection("Backend")]
public class UpdateTests
{
    /// Publishes a feed (under its own name, or the one given) to the stand-in and returns the updater that reads it.
    private static AppUpdater UpdaterFor(string version, string package, byte[] verifiedBytes, string updatesDirectory, string? feed = null)
    {
        feed ??= $"feed-{Guid.NewGuid():N}.json";
        string sha256 = Convert.ToHexStringLower(SHA256.HashData(verifiedBytes));
        BackendTestSupport.Publish(feed, Encoding.UTF8.GetBytes($$"""{"version":"{{version}}","url":"{{package}}","sha256":"{{sha256}}"}"""));
        return new AppUpdater(new Uri(BackendTestSupport.BaseURL, "updates/" + feed), updatesDirectory, new UpdateInstallation(_ => { }));
    }

    [Fact]
    public async Task ANewerVersionIsDownloadedAndVerifiedBeforeItIsReady()
    {
        string updates = Path.Combine(BackendTestSupport.TemporaryDirectory(), "Updates");
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        {
            archive.CreateEntry("RalneTec.exe");
        }
        string package = $"RalneTec-{Guid.NewGuid():N}.zip";
        BackendTestSupport.Publish(package, zip.ToArray());

        string feed = $"feed-{Guid.NewGuid():N}.json";
        var newer = UpdaterFor("999.0.0", package, zip.ToArray(), updates, feed);
        Assert.Equal(AppUpdateState.ReadyToApply, await newer.CheckForUpdates());
        Assert.Equal("999.0.0", newer.AvailableVersion);
        Assert.Equal(zip.ToArray(), File.ReadAllBytes(Assert.Single(Directory.GetFiles(updates))));

        // A later check that fails (its package does not verify) keeps the verified one ready.
        UpdaterFor("999.0.1", package, [1, 2, 3], updates, feed);
        Assert.Equal(AppUpdateState.ReadyToApply, await newer.CheckForUpdates());
        Assert.NotNull(newer.FailureReason);
        Assert.Equal("999.0.0", newer.AvailableVersion);

        var corrupt = UpdaterFor("999.0.1", package, [1, 2, 3], updates);
        Assert.Equal(AppUpdateState.Failed, await corrupt.CheckForUpdates());
        Assert.NotNull(corrupt.FailureReason);
        Assert.False(corrupt.InstallAndRelaunch());
        Assert.Single(Directory.GetFiles(updates));

        var same = UpdaterFor(AppConfig.AppVersion, package, zip.ToArray(), updates);
        Assert.Equal(AppUpdateState.Current, await same.CheckForUpdates());
    }
}
