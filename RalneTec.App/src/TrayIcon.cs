using RalneTec.Collection;
using RalneTec.Core;
using System.Windows.Forms;
using System;

namespace RalneTec.App;

/// <summary>
/// The app's icon in the notification area: <see cref="MenuBarMenu"/>'s strip is its menu,
/// and a left click opens the main window.
/// </summary>
internal sealed class TrayIcon : IDisposable
{
    public TrayIcon(ActivityLogger logger, Action openMainWindow, Action toggleLogging, Action reportProblem, Action checkForUpdates, Action quit)
    {
        menu = new MenuBarMenu(logger, openMainWindow, toggleLogging, reportProblem, checkForUpdates, quit);
        notifyIcon = new NotifyIcon
        {
            // A plain placeholder icon; the app ships no artwork.
            Icon = System.Drawing.SystemIcons.Application,
            // The badge tells this build apart from others, e.g. "RalneTec Dev (D)".
            Text = AppConfig.Current.MenuBarBadge is { } badge
                ? AppConfig.Current.DisplayName + " (" + badge + ")"
                : AppConfig.Current.DisplayName,
            ContextMenuStrip = menu.Strip,
            Visible = true
        };
        notifyIcon.MouseClick += (_, click) =>
        {
            if (click.Button == MouseButtons.Left) openMainWindow();
        };
    }

    public void Dispose()
    {
        // Hidden before disposal so no ghost icon stays in the notification area.
        notifyIcon.Visible = false;
        notifyIcon.Dispose();
        menu.Dispose();
    }

    readonly MenuBarMenu menu;
    readonly NotifyIcon notifyIcon;
}
