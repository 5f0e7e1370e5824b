/*
 * Describes the storage module as data rather than behavior: a name, a text listing of its public
 * members and the duties left to the host app. Neither list is consulted by the storage types
 * themselves; they are plain read-only string arrays fixed at type initialization. The surface
 * entries also record behavioral notes, for example that a rewrite callback returning null drops a
 * row and moves the sync cursor. The host duties exist because locking is per instance and per
 * process only, so a second log instance or a second app process on the same directory would
 * bypass it.
 */
namespace RalneTec.Storage;

/// <summary>Persistence for the activity log, intraday minutes, rollups, and settings.</summary>
public static class StorageModule
{
    /// <summary>
    /// A compile-time constant, so assemblies that reference it embed the value and see a change
    /// only after they are rebuilt.
    /// </summary>
    public const string Name = "Storage";

    /// <summary>
    /// Each entry is one line of text, and an indented entry continues the one above it. Keep this
    /// list matching the real members when the surface changes.
    /// </summary>
    public static readonly IReadOnlyList<string> PublicSurface =
    [
        "StorageLayout(directory = app data); .Directory .EventsURL .MinutesURL",
        "    .DerivedDirectory .SettingsURL .PurposeOverridesURL .DeviceIdentifierURL",
        "    .SyncStateURL .TokenURL",
        "EventLogFile(directory, readChunkSize) : EventStore; .FileURL; .DefaultReadChunkSize",
        "EventLogFile.Rewrite(Func<Event, Event?>) (null drops the row; moves the sync cursor)",
        "EventLogFile.UnsyncedTail() -> (byte[] Data, int Generation)",
        "EventLogFile.AdvanceSyncCursor(ulong by, int ifGeneration) -> bool",
        "SessionMinuteLogFile(directory, readChunkSize) : SessionMinuteStore; .FileURL;",
        "    .DefaultReadChunkSize",
        "SessionMinuteLogFile.Rewrite(Func<SessionMinute, SessionMinute?>) (null drops the row;",
        "    moves the sync cursor)",
        "SessionMinuteLogFile.UnsyncedTail() -> (byte[] Data, int Generation)",
        "SessionMinuteLogFile.AdvanceSyncCursor(ulong by, int ifGeneration) -> bool",
        "DerivedDayStore(directory, calendar) : DerivedMinuteStore; .DerivedDirectory",
        "    .FileURL(forDay)",
        "SettingsFile(directory) : SettingsStore; .FileURL",
        "SettingsController(store) : INotifyPropertyChanged; .Settings (notifying); .SettingsProvider",
        "    .Flush() .AddBlocklistTerm(term) .RemoveBlocklistTerm(term) .SetEventTypeEnabled(type, enabled)",
        "    .SetContextMetricEnabled(metric, enabled) .SetIdleMinutes(minutes)",
        "    .MarkAccessibilityExplainerSeen() .DismissAccountUpsell(at) .OptOutOfAccountUpsell()",
        "SettingsController.SaveDebounceInterval",
        "PurposeOverridesFile(directory) : PurposeOverrideStore; .FileURL",
        "DeviceIdentity.Identifier(StorageLayout) -> string (cached for the process)",
        "SyncState(EventsCursor, MinutesCursor, RewriteGeneration, MinutesRewriteGeneration)",
        "SyncStateFile(directory); .FileURL .Load() -> SyncState .Save(state)",
        "Pruner.Prune(events, minutes, layout, olderThan, calendar)",
        "BlocklistPurge.Purge(term, events, minutes) (matching sessions become blocked ones",
        "    with counts-only minutes; matching media rows are dropped)",
        "TodayExport.Data(events, minutes, day, calendar) -> byte[]",
    ];

    /// <summary>
    /// These are duties the host app must perform, because the storage types cannot do them
    /// themselves.
    /// </summary>
    public static readonly IReadOnlyList<string> CompositionRootRequirements =
    [
        "Call SettingsController.Flush() on exit and on Windows session end so a debounced save is written",
        "Share one EventLogFile and one SessionMinuteLogFile instance; rewrites lock per",
        "    instance",
        "Run a single app instance per storage directory; the logs have no cross-process lock",
    ];
}
