using RalneTec.Core;

namespace RalneTec.Storage;

/// <summary>
/// Where each file lives, relative to a single storage directory. Everything defaults to
/// <see cref="RalneTec.Core.AppConfig.ApplicationSupportDirectory"/>, so the app and the CLI see the same
/// data without any configuration.
/// </summary>
/// <remarks>
/// The directory is created on first write, never at construction, so building this never touches the
/// disk. In particular <c>device-identifier</c> holds <em>the</em> long-lived identifier of this device;
/// it is never typed by the user. The token file is not this module's to write;
/// <see cref="SyncStateFile"/> keeps its cursors in <c>sync-state.json</c> beside it.
/// </remarks>
public sealed record StorageLayout
{
    /// <summary>
    /// Passing null, the default, picks the shared application-support directory, so the app and
    /// the CLI land on the same files unless a caller overrides it.
    /// </summary>
    public StorageLayout(string? directory = null)
    {
        // Only the path is stored here; nothing is created or checked on disk, so a missing
        // directory surfaces on the first write instead.
        Directory = directory ?? AppConfig.Current.ApplicationSupportDirectory;
    }

    public string Directory { get; }

    /// <summary>The append-only log of <see cref="Core.Event"/>s, JSON-lines.</summary>
    public string EventsURL => Path.Combine(Directory, "events.jsonl");

    /// <summary>The session-minutes log: one <see cref="Core.SessionMinute"/> per line.</summary>
    public string MinutesURL => Path.Combine(Directory, "minutes.jsonl");

    /// <summary>The per-day intraday rollup cache; daily and weekly reports rebuild from it, never from raw events.</summary>
    public string DerivedDirectory => Path.Combine(Directory, "derived");

    public string SettingsURL => Path.Combine(Directory, "settings.json");

    /// <summary>Purpose assignments that override <see cref="Domain.DomainRule"/> seeds, keyed by domain rule ID.</summary>
    public string PurposeOverridesURL => Path.Combine(Directory, "purpose-overrides.json");

    /// <summary>
    /// This file holds the one long-lived identifier of this device, so changing its name or
    /// location would give the device a new identity.
    /// </summary>
    public string DeviceIdentifierURL => Path.Combine(Directory, "device-identifier");

    public string SyncStateURL => Path.Combine(Directory, "sync-state.json");

    /// <summary>
    /// This module never writes this file; the path only places the token beside the sync state.
    /// </summary>
    public string TokenURL => Path.Combine(Directory, "access-token");
}
