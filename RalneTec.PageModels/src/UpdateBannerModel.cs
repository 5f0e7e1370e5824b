using System.ComponentModel;
using RalneTec.AppUpdateControl;
using RalneTec.ComponentModels;

namespace RalneTec.PageModels;

/// <summary>Backs the session-dismissible banner offering a downloaded app update.</summary>
public sealed class UpdateBannerModel : INotifyPropertyChanged
{
    public const string ActionTitle = "Restart to Update";
    public const string InstallFailedMessage = "Couldn't install the update";

    private readonly AppUpdater updater;
    private readonly ToastCenter toasts;
    private readonly MainThread mainThread = new();
    private string dismissedVersion;

    public bool IsShowing { get; private set; }
    public string Message { get; private set; } = string.Empty;

    public event PropertyChangedEventHandler PropertyChanged;

    public UpdateBannerModel(AppUpdater updater, ToastCenter toasts)
    {
        this.updater = updater;
        this.toasts = toasts;
        // Updater notifications may come off the main thread, so the refresh is marshalled to it.
        updater.PropertyChanged += (_, _) => mainThread.Run(Refresh);
        Refresh();
    }

    /// <summary>Restarts the app to install the ready update; shows a toast when that fails.</summary>
    public void Install()
    {
        if (!updater.InstallAndRelaunch()) toasts.Show(InstallFailedMessage);
    }

    /// <summary>Shows the banner again after a dismissal.</summary>
    public void Reveal()
    {
        dismissedVersion = null;
        Refresh();
    }

    /// <summary>Hides the banner for this session, waiting for another newly ready version.</summary>
    public void Dismiss()
    {
        // Remembers the version, so the banner stays hidden until a different version becomes
        // ready.
        dismissedVersion = updater.AvailableVersion;
        Refresh();
    }

    private void Refresh()
    {
        // Null when nothing is dismissed, so any ready version shows.
        IsShowing = updater.State == AppUpdateState.ReadyToApply && updater.AvailableVersion != dismissedVersion;
        Message = $"RalneTec {updater.AvailableVersion} is ready to install";
        // A null property name tells listeners every property may have changed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }
}
