using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using RalneTec.Core;

namespace RalneTec.App;

/// <summary>
/// Program entry point. Enforces a single instance of the app up front: a
/// launched copy notifies the running one and exits, which then brings its
/// main window forward. Only the primary instance builds the app container
/// and its storage handles.
/// </summary>
public sealed class RalneTecApp : System.Windows.Application
{
    public const string MainWindowIdentifier = "main";

    [STAThread]
    public static int Main(string[] arguments)
    {
        int exitCode;
        using (var instance = new SingleInstance(AppConfig.Current.ApplicationIdentifier))
        {
            if (!instance.IsPrimary)
            {
                // Forwarding lets the running app receive a web callback.
                instance.Forward(arguments);
                // The forwarding copy exits without building the container or touching storage.
                return 0;
            }
            exitCode = new RalneTecApp(instance, arguments).Run();
        }
        // Side-by-side update: the new app starts once this one has released
        // its single-instance claim.
        if (relaunchPath is { } path)
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path)
                {
                    UseShellExecute = false
                });
        return exitCode;
    }

    public static bool IsQuitting { get; private set; }

    public static void Quit()
    {
        // Set before Shutdown so window close handlers let the windows close instead of hiding
        // them.
        IsQuitting = true;
        System.Windows.Application.Current?.Shutdown();
    }

    /// <summary>
    /// Quits, then starts the program at <paramref name="path"/> in its place.
    /// </summary>
    public static void QuitAndRelaunch(string path)
    {
        relaunchPath = path;
        Quit();
    }

    static string relaunchPath;

    RalneTecApp(SingleInstance instance, IReadOnlyList<string> launchArguments)
    {
        this.instance = instance;
        this.launchArguments = launchArguments;
        appDelegate = new(OpenMainWindow, OpenReportProblemWindow);
        // The theme follows the system.
        ThemeMode = ThemeMode.System;
        // The app lives on in the tray: closing the main window must not
        // quit it.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
    }

    void OpenMainWindow()
    {
        // One window is reused for the whole run; closing it only hides it.
        mainWindow ??= new(AppContainer.Shared, OpenReportProblemWindow);
        MainWindow = mainWindow;
        if (mainWindow.WindowState == WindowState.Minimized) mainWindow.WindowState = WindowState.Normal;
        mainWindow.Show();
        mainWindow.Activate();
    }

    void OpenReportProblemWindow()
    {
        if (reportProblemWindow is null)
        {
            reportProblemWindow = new(AppContainer.Shared);
            // Unlike the main window, this one really closes, so a new one is built on the next
            // open.
            reportProblemWindow.Closed += (_, _) => reportProblemWindow = null;
        }
        if (reportProblemWindow.WindowState == WindowState.Minimized) reportProblemWindow.WindowState = WindowState.Normal;
        reportProblemWindow.Show();
        reportProblemWindow.Activate();
    }

    protected override void OnStartup(StartupEventArgs arguments)
    {
        base.OnStartup(arguments);
        // Async continuations resume on the Dispatcher so window code keeps its
        // UI-thread guarantee.
        SynchronizationContext.SetSynchronizationContext(
            new DispatcherSynchronizationContext(Dispatcher));
        DispatcherUnhandledException += (_, dispatch) =>
        {
            ErrorReporter.Shared.Report(dispatch.Exception, "user interface");
            // Marked handled so a UI exception is reported and the app keeps running in the tray.
            dispatch.Handled = true;
        };
        // Persistence and synchronization do not await every call. Observing
        // unawaited background failures here reports them instead of leaving
        // them to the process-wide unobserved-task pipeline.
        TaskScheduler.UnobservedTaskException += (_, background) =>
        {
            ErrorReporter.Shared.Report(background.Exception, "background task");
            background.SetObserved();
        };
        appDelegate.ApplicationDidFinishLaunching(launchArguments);
        // Forwarded arguments arrive off the UI thread and are marshalled to the dispatcher.
        instance.Listen(arguments => Dispatcher.BeginInvoke(() => appDelegate.Open(arguments)));
    }

    protected override void OnExit(ExitEventArgs exitEventArguments)
    {
        // Also set here, so an exit not started through Quit, such as a session ending, lets
        // windows close.
        IsQuitting = true;
        appDelegate.ApplicationWillTerminate();
        base.OnExit(exitEventArguments);
    }

    MainWindow mainWindow;
    ReportProblemWindow reportProblemWindow;
    readonly SingleInstance instance;
    readonly IReadOnlyList<string> launchArguments;
    readonly AppDelegate appDelegate;
}
