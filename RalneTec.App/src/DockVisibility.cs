using System.Windows;

namespace RalneTec.App;

/// <summary>
/// Puts an ordinary window in the taskbar and brings it forward when shown.
/// </summary>
internal static class DockVisibility
{
    /// <summary>
    /// Shows the window in the taskbar and activates it each time it becomes
    /// visible.
    /// </summary>
    public static void ShowsDockIcon(this Window window)
    {
        window.ShowInTaskbar = true;
        // Activating on every show brings a window reopened from the tray to the front, not just
        // made visible.
        window.IsVisibleChanged += (_, arguments) =>
        {
            if ((bool)arguments.NewValue) window.Activate();
        };
    }
}
