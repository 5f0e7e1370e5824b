/*
 * Builds the app's whole object graph once, on first access to Shared, and keeps it for the life
 * of the process. The constructor creates storage, settings, recording, derivation, logging,
 * connection, sync and update objects in dependency order, then the page models that read from
 * them. Start runs the services once, in a fixed order. PruneOldDataInBackground schedules
 * retention at most once per instance. Stop stops logging and flushes settings.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalneTec.AppUpdateControl;
using RalneTec.Algorithm;
using RalneTec.Collection;
using RalneTec.CollectionInfra;
using RalneTec.ComponentModels;
using RalneTec.Core;
using RalneTec.OAuth;
using RalneTec.PageModels;
using RalneTec.Storage;
using RalneTec.Sync;
using Microsoft.Win32;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System;
using System.Threading.Tasks;

namespace RalneTec.App;

/// <summary>
/// Owns the long-lived app objects and wires them together.
/// </summary>
public sealed class AppContainer
{
	/// <summary>
	/// How many calendar years of local data the app keeps. Older data is
	/// pruned in the background.
	/// </summary>
	public const int RetentionYears = 1;

	/// <summary>
	/// Created lazily on the first read and returned unchanged on every later read.
	/// </summary>
	public static AppContainer Shared => shared ??= new();

	public StorageLayout Layout { get; }
	public EventLogFile EventStore { get; }
	public SessionMinuteLogFile MinuteStore { get; }
	public SettingsController Settings { get; }
	public EventRecorder Recorder { get; }
	public DerivationCoordinator Coordinator { get; }
	public ActivityLogger Logger { get; }
	public RalneTecConnection Connection { get; }
	public UpdateControl UpdateControl { get; }
	public SyncManager Sync { get; }
	public ToastCenter Toasts { get; }
	public AppUpdater Updater { get; }
	public UpdateBannerModel UpdateBannerModel { get; }
	public ActivityPageModel ActivityModel { get; }
	public TrendsPageModel TrendsModel { get; }
	public StatsPageModel StatsModel { get; }
	public SettingsPageModel SettingsModel { get; }
	public AccountPageModel AccountModel { get; }
	public AccountUpsellModel AccountUpsellModel { get; }
	public ProblemReporter ProblemReporter { get; }
	public ReportProblemModel ReportProblemModel { get; }
	public const string UpdatesDirectoryName = "Updates";

	private AppContainer()
	{
		var layout = new StorageLayout(AppConfig.Current.ApplicationSupportDirectory);
		var eventStore = new EventLogFile(layout.Directory);
		var minuteStore = new SessionMinuteLogFile(layout.Directory);
		var dayStore = new DerivedDayStore(layout.Directory);
		var settings = new SettingsController(new SettingsFile(layout.Directory));
		var purposeOverrides = new PurposeOverridesFile(layout.Directory);
		var recorder = new EventRecorder(settings.SettingsProvider, eventStore);
		// The query is capped at one result, so the recorder is seeded with at most one stored
		// event, or with null when the store yields none, before the coordinator and logger
		// receive it.
		recorder.Seed(eventStore.Events(null, 1).FirstOrDefault());
		var coordinator = new DerivationCoordinator(
			eventStore,
			minuteStore,
			dayStore,
			settings,
			purposeOverrides,
			recorder);
		var logger = new ActivityLogger(
			recorder,
			coordinator,
			settings.SettingsProvider,
			() => ShippedPurposeTable.Shipped.Overlaid(purposeOverrides.Load()),
			DeviceIdentity.Identifier(layout));
		var connection = new RalneTecConnection(layout.TokenURL);
		var updateControl = new UpdateControl();
		var sync = new SyncManager(eventStore, minuteStore, connection, updateControl);
		var toasts = new ToastCenter();
		// The updater exists only when the configured feed string parses as an absolute URI;
		// otherwise it stays null, along with the banner model, and Start skips it. Downloads go
		// to an Updates folder inside the storage directory.
		var updater = Uri.TryCreate(
			AppConfig.Current.UpdateFeedURLString,
			UriKind.Absolute,
			out var updateFeedURL)
			? new AppUpdater(
				updateFeedURL,
				Path.Combine(layout.Directory, UpdatesDirectoryName),
				new UpdateInstallation(RalneTecApp.QuitAndRelaunch))
			: null;

		Layout = layout;
		EventStore = eventStore;
		MinuteStore = minuteStore;
		Settings = settings;
		Recorder = recorder;
		Coordinator = coordinator;
		Logger = logger;
		Connection = connection;
		UpdateControl = updateControl;
		Sync = sync;
		Toasts = toasts;
		Updater = updater;
		UpdateBannerModel = updater is null ? null : new UpdateBannerModel(updater, toasts);
		// Runs on every property change of the update control, so each change that leaves
		// UpdateRequired true asks the updater for another check. Nothing happens when the updater
		// is null.
		updateControl.PropertyChanged += (_, _) =>
		{
			if (updateControl.UpdateRequired) updater?.RequestCheck();
		};
		ActivityModel = new ActivityPageModel(recorder, eventStore, minuteStore, coordinator, settings, toasts);
		TrendsModel = new TrendsPageModel(coordinator);
		StatsModel = new StatsPageModel(coordinator);
		SettingsModel = new SettingsPageModel(
			settings,
			layout,
			eventStore,
			minuteStore,
			coordinator,
			chooseSaveLocation: ChooseSaveLocation,
			showFolder: ShowFolder,
			quit: RalneTecApp.Quit);
		AccountModel = new AccountPageModel(connection, sync, updateControl);
		AccountUpsellModel = new AccountUpsellModel(
			connection,
			settings,
			minuteStore);
		ProblemReporter = new ProblemReporter(connection, sync, updateControl);
		ReportProblemModel = new ReportProblemModel(ProblemReporter, connection);
	}

	public void Start()
	{
		// Makes Start idempotent: only the first call starts the services.
		if (hasStarted) return;
		hasStarted = true;
		// Error reporting starts first. The coordinator then loads today's data before the logger,
		// sync and optional updater start.
		ErrorReporter.Shared.Start();
		Coordinator.LoadToday();
		Logger.Start();
		Sync.Start();
		Updater?.Start();
	}

	/// <summary>
	/// Removes data beyond the retention window once, on a background task.
	/// </summary>
	public void PruneOldDataInBackground()
	{
		if (hasScheduledPruning) return;
		// The cutoff is now minus RetentionYears calendar years. If the calendar yields no date,
		// the method returns before setting the flag, so a later call can try again.
		if (Calendar.Current.Date(Calendar.Component.Year, -RetentionYears, DateTimeOffset.UtcNow) is not { } cutoff) return;
		hasScheduledPruning = true;
		// Copied into locals so the background task uses these exact stores and layout.
		var eventStore = EventStore;
		var minuteStore = MinuteStore;
		var layout = Layout;
		Task.Run(() =>
		{
			try
			{
				Pruner.Prune(eventStore, minuteStore, layout, cutoff);
			}
			catch (Exception error)
			{
				// Failures are reported and not rethrown, so the task never ends faulted.
				ErrorReporter.Shared.Report(error, "prune old data");
			}
		});
	}

	public void Stop()
	{
		Logger.Stop();
		// Logging stops before settings are flushed.
		Settings.Flush();
	}

	public void ToggleLogging()
	{
		if (Logger.IsRunning) Logger.Stop(); else Logger.Start();
	}

	/// <summary>
	/// Completes a pending web session from its callback URL.
	/// </summary>
	public void HandleCallback(System.Uri url)
	{
		Connection.HandleCallback(url);
	}

	/// <summary>
	/// Returns the chosen path, or null when the user cancels the dialog.
	/// </summary>
	static string ChooseSaveLocation(string suggestedFileName)
	{
		var dialog = new SaveFileDialog
		{
			FileName = suggestedFileName,
			DefaultExt = ".jsonl",
			Filter = "JSON Lines (*.jsonl)|*.jsonl",
			AddExtension = true,
			OverwritePrompt = true
		};
		var window = Application.Current?.MainWindow;
		// The main window becomes the dialog's owner only while it is visible; otherwise the
		// dialog opens with no owner.
		var confirmed = window?.IsVisible == true
			? dialog.ShowDialog(window)
			: dialog.ShowDialog();
		return confirmed == true ? dialog.FileName : null;
	}

	static void ShowFolder(string path)
	{
		try
		{
			// Creates the folder if it is missing, so Explorer has something to open. The path is
			// quoted so paths with spaces reach Explorer as a single argument.
			Directory.CreateDirectory(path);
			Process.Start(new ProcessStartInfo("explorer.exe", "\"" + path + "\"")
			{
				UseShellExecute = true
			});
		}
		catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
		{
			// Only I/O, access and Win32 launch errors are reported here; any other exception
			// propagates to the caller.
			ErrorReporter.Shared.Report(error, "show data folder");
		}
	}

	static AppContainer shared;
	bool hasStarted;
	bool hasScheduledPruning;
}
