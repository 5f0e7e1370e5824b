using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using RalneTec.Core;

namespace RalneTec.AppUpdateControl;

/// <summary>
/// Checks the update feed at launch and every few hours, downloads a newer version into the
/// updates directory and verifies it, and then installs it on request. PropertyChanged may be
/// raised off the main thread.
/// </summary>
public sealed class AppUpdater : INotifyPropertyChanged
{
    /// <summary>
    /// This value is in hours.
    /// </summary>
    public const double CheckInterval = 4;

    private static readonly HttpClient Session = new();

    private readonly Uri feedURL;
    private readonly string updatesDirectory;
    private readonly UpdateInstallation installation;

    private System.Threading.Timer? timer;
    private int isChecking;
    // The verified package and its version, once one is ready.
    private (string Path, string Version)? package;
    private AppUpdateState state = AppUpdateState.Idle;
    private string? availableVersion;
    private string? failureReason;

    public AppUpdater(Uri feedURL, string updatesDirectory, UpdateInstallation installation)
    {
        this.feedURL = feedURL;
        this.updatesDirectory = updatesDirectory;
        this.installation = installation;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public AppUpdateState State
    {
        get => state;
        private set => Set(ref state, value);
    }

    /// <summary>The newest version in the feed, once it is newer than this one.</summary>
    public string? AvailableVersion
    {
        get => availableVersion;
        private set => Set(ref availableVersion, value);
    }

    /// <summary>Why the last check failed; null after a check that did not fail.</summary>
    public string? FailureReason
    {
        get => failureReason;
        private set => Set(ref failureReason, value);
    }

    /// <summary>Checks now, then every <see cref="CheckInterval"/> hours. A second Start does nothing.</summary>
    public void Start()
    {
        timer ??= new System.Threading.Timer(_ => RequestCheck(), state: null, TimeSpan.Zero, TimeSpan.FromHours(CheckInterval));
    }

    /// <summary>Starts a check in the background.</summary>
    public void RequestCheck() => _ = CheckForUpdates();

    /// <summary>
    /// Reads the feed and, when it names a newer version, downloads and verifies its package.
    /// Returns the state reached; while another check is running, returns that check's state at
    /// once.
    /// </summary>
    public async Task<AppUpdateState> CheckForUpdates()
    {
        if (Interlocked.Exchange(ref isChecking, 1) == 1)
        {
            return State;
        }

        try
        {
            State = AppUpdateState.Checking;
            FailureReason = null;
            Feed feed = JsonSerializer.Deserialize<Feed>(await Session.GetByteArrayAsync(feedURL))
                ?? throw new JsonException("The update feed is empty.");
            if (!UpdateControl.IsOlder(AppConfig.AppVersion, feed.Version))
            {
                State = AppUpdateState.Current;
                return State;
            }

            AvailableVersion = feed.Version;
            State = AppUpdateState.Available;
            // The package URL may be relative to the feed.
            Uri packageURL = new(feedURL, feed.PackageURL);
            string path = Path.Combine(updatesDirectory, $"RalneTec-{feed.Version}{Path.GetExtension(packageURL.AbsolutePath)}");
            // A package already downloaded and verified is not fetched again.
            if (!File.Exists(path) || !Matches(path, feed.Sha256))
            {
                State = AppUpdateState.Downloading;
                Directory.CreateDirectory(updatesDirectory);
                await File.WriteAllBytesAsync(path, await Session.GetByteArrayAsync(packageURL));
                if (!Matches(path, feed.Sha256))
                {
                    File.Delete(path);
                    throw new InvalidDataException($"The downloaded package for {feed.Version} does not match its SHA-256.");
                }
            }

            package = (path, feed.Version);
            State = AppUpdateState.ReadyToApply;
            return State;
        }
        catch (Exception error)
        {
            FailureReason = error.Message;
            // A verified package still held stays ready to apply, under its own version.
            if (package is { } held)
            {
                AvailableVersion = held.Version;
            }

            State = package is null ? AppUpdateState.Failed : AppUpdateState.ReadyToApply;
            return State;
        }
        finally
        {
            isChecking = 0;
        }
    }

    /// <summary>
    /// Installs the ready version beside this one and starts it in this one's place. Returns false
    /// when no version is ready or the installation fails.
    /// </summary>
    public bool InstallAndRelaunch()
    {
        if (State != AppUpdateState.ReadyToApply || package is not { } ready)
        {
            return false;
        }

        try
        {
            installation.InstallAndRelaunch(ready.Path, ready.Version);
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            ErrorReporter.Shared.Report(error, "install update");
            return false;
        }
    }

    private static bool Matches(string path, string sha256)
    {
        using FileStream stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).Equals(sha256, StringComparison.OrdinalIgnoreCase);
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values raise no PropertyChanged.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>The feed: the newest version, where its package is, and the package's SHA-256 in hex.</summary>
    private sealed record Feed(
        [property: JsonPropertyName("version")] string Version,
        [property: JsonPropertyName("url")] string PackageURL,
        [property: JsonPropertyName("sha256")] string Sha256);
}
