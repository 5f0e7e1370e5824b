using RalneTec.AppUpdateControl;
using RalneTec.Collection;
using RalneTec.Core;
using RalneTec.PageModels;
using RalneTec.Sync;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows;
using System;
using System.Windows.Threading;

namespace RalneTec.App;

/// <summary>
/// Owns the app's lifecycle: builds the long-lived object graph once, starts
/// logging, and brings the app forward when it is opened again or reached
/// through its callback URL.
///
/// The single instance is enforced in <see cref="RalneTecApp"/> before the
/// container is built; a launched copy forwards its arguments to the running
/// one and exits, so only the primary instance ever reaches this type.
/// </summary>
internal sealed class AppDelegate
{
    public AppDelegate(Action openMainWindow, Action openReportProblemWindow)
    {
        this.openMainWindow = openMainWindow;
        this.openReportProblemWindow = openReportProblemWindow;
    }

    public void ApplicationDidFinishLaunching(IReadOnlyList<string> arguments)
    {
        // Safe to repeat; lets this copy receive the web callback.
        UrlSchemeRegistration.Register(
            AppConfig.Current.CallbackScheme,
            AppConfig.Current.DisplayName,
            Environment.ProcessPath);
        ClickOutsideEndsEditing.Install();
        // Clears leftovers from an earlier side-by-side update before the container builds its
        // storage.
        UpdateInstallation.RemovePreviousVersion();
        var container = AppContainer.Shared;
        container.Start();
        // The one-year retention runs once per launch, off the UI thread.
        container.PruneOldDataInBackground();
        // Handlers are removed at terminate; static SystemEvents would otherwise keep them alive.
        SystemEvents.SessionEnding += OnSessionEnding;
        SystemEvents.TimeChanged += OnTimeChanged;
        trayIcon = new TrayIcon(
            container.Logger,
            openMainWindow,
            container.ToggleLogging,
            openReportProblemWindow,
            container.Updater is null ? null : CheckForUpdates,
            RalneTecApp.Quit);
        this.openMainWindow();
        // Callbacks in the launch arguments are handled after the window opens and the services
        // have started.
        HandleCallbacks(arguments);
    }

    public void ApplicationWillTerminate()
    {
        SystemEvents.SessionEnding -= OnSessionEnding;
        SystemEvents.TimeChanged -= OnTimeChanged;
        trayIcon?.Dispose();
        trayIcon = null;
        Stop();
    }

    public void Open(IReadOnlyList<string> arguments)
    {
        HandleCallbacks(arguments);
        openMainWindow();
    }

    /// <summary>
    /// async void because it is a menu handler; exceptions escape to the dispatcher's
    /// unhandled-exception handler.
    /// </summary>
    async void CheckForUpdates()
    {
        openMainWindow();
        var container = AppContainer.Shared;
        if (container.Updater is not { } updater) return;
        var state = await updater.CheckForUpdates();
        // Other states show no toast, but the banner is still revealed.
        var message = state switch
        {
            AppUpdateState.Available or AppUpdateState.Downloading =>
                "Downloading the update…",
            AppUpdateState.Current =>
                AppConfig.Current.DisplayName + " is up to date",
            AppUpdateState.Failed =>
                "Couldn't check for updates: " + updater.FailureReason,
            _ => null
        };
        if (message is not null) container.Toasts.Show(message);
        container.UpdateBannerModel?.Reveal();
    }

    static void HandleCallbacks(IReadOnlyList<string> arguments)
    {
        foreach (var argument in arguments)
        {
            // Arguments that aren't absolute URLs with the callback scheme are ignored, so
            // ordinary command-line arguments pass through.
            if (!Uri.TryCreate(argument, UriKind.Absolute, out var url)) continue;
            if (!string.Equals(url.Scheme, AppConfig.Current.CallbackScheme, StringComparison.OrdinalIgnoreCase)) continue;
            AppContainer.Shared.HandleCallback(url);
        }
    }

    static void Stop()
    {
        AppContainer.Shared.Stop();
    }

    static void OnSessionEnding(object sender, SessionEndingEventArgs arguments)
    {
        // Logout, shutdown, or restart: stop and persist cleanly on the UI thread.
        System.Windows.Application.Current?.Dispatcher.Invoke(Stop);
    }

    static void OnTimeChanged(object sender, EventArgs arguments)
    {
        // The clock or time zone moved: a greater jump may mean the recorded
        // stream has crossed a day boundary, so re-derive before the next
        // minute lands.
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(
            AppContainer.Shared.Coordinator.DayDidChange);
    }

    readonly Action openMainWindow;
    readonly Action openReportProblemWindow;
    TrayIcon trayIcon;
}
