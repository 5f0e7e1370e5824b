/*
 * Exposes the account page's sign-in state, sync summary, update notice and error text, all read
 * live from the connection, sync manager and update control. Any change on any of the three
 * sources is posted to the main thread and re-announced as a change to every property.
 */
using System.ComponentModel;
using RalneTec.AppUpdateControl;
using RalneTec.OAuth;
using RalneTec.Sync;

namespace RalneTec.PageModels;

public sealed class AccountPageModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private readonly RalneTecConnection connection;
    private readonly SyncManager sync;
    private readonly UpdateControl updateControl;

    public AccountPageModel(RalneTecConnection connection, SyncManager sync, UpdateControl updateControl)
    {
        this.connection = connection;
        this.sync = sync;
        this.updateControl = updateControl;
        // The mainThread field initializer has already run before this constructor body, so these
        // handlers can post to it.
        connection.PropertyChanged += (_, _) => mainThread.Post(SourcesDidChange);
        sync.PropertyChanged += (_, _) => mainThread.Post(SourcesDidChange);
        updateControl.PropertyChanged += (_, _) => mainThread.Post(SourcesDidChange);
    }

    public bool IsSignedIn => connection.IsSignedIn;
    public string? SyncSummary => IsSignedIn && sync.LastSyncDate is { } syncDate
        ? $"Last synced {new DateFormats(RalneTec.Core.Calendar.Current.TimeZone).HourMinute(syncDate)} · {sync.LastSyncedCount} new events"
        : null;
    public string? UpdateMessage => updateControl.UpdateRequired
        ? updateControl.Message ?? "This version of RalneTec for Windows is no longer supported — update to resume syncing. Activity keeps logging locally."
        : null;
    /// <summary>
    /// A connection error takes precedence, and a sync error is only surfaced while signed in.
    /// </summary>
    public string? ErrorMessage => connection.LastError ?? (IsSignedIn ? sync.LastError : null);

    private readonly MainThread mainThread = new();

    public void SignIn() => connection.SignIn();
    public void SignOut() => connection.SignOut();

    /// <summary>
    /// A null property name tells listeners every property may have changed, since all of them
    /// derive from the sources.
    /// </summary>
    private void SourcesDidChange() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
}
