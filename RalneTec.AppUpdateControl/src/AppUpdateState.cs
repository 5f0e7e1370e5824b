namespace RalneTec.AppUpdateControl;

/// <summary>Where the updater stands with the newest version in the feed.</summary>
public enum AppUpdateState
{
    Idle,
    Checking,
    Current,
    Available,
    Downloading,
    ReadyToApply,
    Failed,
}
