using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using RalneTec.Core;
using Calendar = RalneTec.Core.Calendar;
using RalneTec.Storage;
namespace RalneTec.PageModels;
/// <summary>
/// The view model for the settings page: the event-type and metric toggle rows, the blocklist's
/// add/delete list (adding a term purges it through <see cref="BlocklistPurge"/>; the hint under it is
/// the <see cref="BlocklistFooter"/> constant), the idle threshold, the download-today entry (the save
/// dialog's default name — "ralnetec-" plus today's local date in ISO form plus ".jsonl" — with the
/// data written by <see cref="TodayExport"/>), the data-folder button, the Quit button, and the
/// Version row's "Version {x.y.z}".
/// </summary>
public sealed class SettingsPageModel : INotifyPropertyChanged
{
    /// <summary>The blocklist's footer.</summary>
    public const string BlocklistFooter =
        "Any terms here are fully blocked and purged. Case insensitive, sub-string match.";

    /// <summary>The idle threshold's footer.</summary>
    public const string IdleThresholdFooter =
        "Minutes without input before time counts as idle. Idle is derived from the session minutes when the day is computed, so changing this also recomputes today.";
    private readonly SettingsController settings;
    private readonly StorageLayout layout;
    private readonly EventStore eventStore;
    private readonly SessionMinuteStore minuteStore;
    private readonly DerivationCoordinator coordinator;
    private readonly Calendar calendar;
    private readonly Func<string, string?> chooseSaveLocation;
    private readonly Action<string> showFolder;
    private readonly Action quit;
    private readonly MainThread mainThread = new();

    public SettingsPageModel(
        SettingsController settings,
        StorageLayout layout,
        EventStore eventStore,
        SessionMinuteStore minuteStore,
        DerivationCoordinator coordinator,
        Func<string, string?> chooseSaveLocation,
        Action<string> showFolder,
        Action quit,
        Calendar? calendar = null
    )
    {
        this.settings = settings;
        this.layout = layout;
        this.eventStore = eventStore;
        this.minuteStore = minuteStore;
        this.coordinator = coordinator;
        this.chooseSaveLocation = chooseSaveLocation;
        this.showFolder = showFolder;
        this.quit = quit;
        this.calendar = calendar ?? Calendar.Current;
        // Any change to the settings moves the page's rows, so every property is refreshed on the main thread.
        settings.PropertyChanged += delegate { mainThread.Post(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null))); };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>"Version {x.y.z}".</summary>
    public string VersionLine => "Version " + AppConfig.AppVersion;

    /// <summary>The blocklist's add/delete list, most recently added first, with terms that differ only in letter case listed once.</summary>
    public IReadOnlyList<string> BlocklistTerms
    {
        get
        {
            var seen = new HashSet<string>();
            return settings.Settings.BlocklistTerms
                .Reverse()
                .Where(term => seen.Add(term.ToLowerInvariant()))
                .ToList();
        }
    }

    public int IdleMinutes
    {
        get => settings.Settings.ValidIdleMinutes;
        set => settings.SetIdleMinutes(value);
    }

    public bool IsEnabled(EventType eventType) => settings.Settings.IsEnabled(eventType);

    public void SetEnabled(EventType eventType, bool isEnabled) => settings.SetEventTypeEnabled(eventType, isEnabled);

    /// <summary>The event-type toggle rows — the types that can't be disabled first, then the rest, each in declaration order.</summary>
    public static readonly IReadOnlyList<EventType> EventTypes = Enum.GetValues<EventType>()
        .Where(type => !type.CanBeDisabled())
        .Concat(Enum.GetValues<EventType>().Where(type => type.CanBeDisabled()))
        .ToList();

    /// <summary>The metric toggle rows — the metrics that can't be disabled first, then the rest, each in declaration order.</summary>
    public static readonly IReadOnlyList<ContextMetric> ContextMetrics = Enum.GetValues<ContextMetric>()
        .Where(metric => !metric.CanBeDisabled())
        .Concat(Enum.GetValues<ContextMetric>().Where(metric => metric.CanBeDisabled()))
        .ToList();

    public bool IsEnabled(ContextMetric metric) => settings.Settings.IsEnabled(metric);

    public void SetEnabled(ContextMetric metric, bool isEnabled) => settings.SetContextMetricEnabled(metric, isEnabled);

    /// <summary>The blocklist's add button — stores the term, purges what matches it and reloads today.</summary>
    public void AddBlocklistTerm(string term)
    {
        settings.AddBlocklistTerm(term);
        BlocklistPurge.Purge(term, eventStore, minuteStore);
        coordinator.LoadToday();
    }

    public void RemoveBlocklistTerm(string term)
    {
        settings.RemoveBlocklistTerm(term);
    }

    /// <summary>
    /// The download-today entry: the save dialog's default name — "ralnetec-" plus today's local
    /// date in ISO form plus ".jsonl" — a cancelled dialog writes no file, and the data is written
    /// into the chosen file by <see cref="TodayExport"/>. A write that fails is reported.
    /// </summary>
    public void DownloadTodayData()
    {
        var now = DateTimeOffset.UtcNow;
        var zoned = TimeZoneInfo.ConvertTime(now, calendar.TimeZone);
        var suggestedName = "ralnetec-" + zoned.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".jsonl";
        var destination = chooseSaveLocation(suggestedName);
        if (destination == null) return;
        var data = TodayExport.Data(eventStore, minuteStore, now, calendar);
        try
        {
            File.WriteAllBytes(destination, data);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            ErrorReporter.Shared.Report(error, "download today's data");
        }
    }

    /// <summary>The data-folder button: shows the storage directory.</summary>
    public void ShowDataFolder()
    {
        showFolder(layout.Directory);
    }

    public void Quit()
    {
        quit();
    }
}
