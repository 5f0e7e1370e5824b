using System;
using System.ComponentModel;
using System.Windows;

namespace RalneTec.App;

/// <summary>
/// The app's main window. Closing it hides the window rather than quitting,
/// since the tray icon keeps the app running.
/// </summary>
internal sealed class MainWindow : Window
{
    /// <summary>
    /// Size on first appearance.
    /// </summary>
    public const double DefaultWidth = 1040;
    public const double DefaultHeight = 720;

    /// <summary>
    /// Smaller than any useful content.
    /// </summary>
    public const double MinimumWidth = 760;
    public const double MinimumHeight = 520;

    public MainWindow(AppContainer container, Action reportProblem)
    {
        // Picks up the app's implicit Window style, which a subclass would not get on its own.
        SetResourceReference(StyleProperty, typeof(Window));
        Title = RalneTec.Layout.LayoutModule.WindowTitle;
        Width = DefaultWidth;
        Height = DefaultHeight;
        MinWidth = MinimumWidth;
        MinHeight = MinimumHeight;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Content = new RootView(container, reportProblem);
        this.ShowsDockIcon();
    }

    protected override void OnClosing(CancelEventArgs closing)
    {
        // Quitting only from the tray menu, not the window's close control.
        if (!RalneTecApp.IsQuitting)
        {
            closing.Cancel = true;
            // Hides only if this isn't a real quit; base.OnClosing still runs in both cases.
            Hide();
        }
        base.OnClosing(closing);
    }

}
