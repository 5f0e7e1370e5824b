using System.Text.Json;
using System.Text.Json.Serialization;
using RalneTec.Core;

namespace RalneTec.Storage;

/// <summary>
/// What the sync client remembers between runs, as byte offsets into the two JSON-lines logs.
/// Offsets only grow: every write path appends, or drops a row and moves the cursor with it, so
/// nothing between the cursor and the end of a file was ever uploaded. They reset only when the
/// matching <see cref="Pruner.Prune"/> rewrite, which is exactly when the fan-out store's resync
/// makes re-uploading safe.
/// </summary>
/// <remarks>Stored beside the logs as <c>sync-state.json</c>. The access token is *not* in here.</remarks>
public sealed record SyncState(
    [property: JsonPropertyName("eventsCursor")] ulong EventsCursor = 0,
    [property: JsonPropertyName("minutesCursor")] ulong MinutesCursor = 0,

    /// <summary>
    /// Which rewrite of the events log the cursor is measured against. The pruning rewrite puts back
    /// bytes the cursor already counted, so an offset alone cannot tell "nothing new" from "everything
    /// rewritten"; a generation change means "re-upload all of it".
    /// </summary>
    [property: JsonPropertyName("rewriteGeneration")] int RewriteGeneration = 0,
    [property: JsonPropertyName("minutesRewriteGeneration")] int MinutesRewriteGeneration = 0);

/// <summary>
/// Persists <see cref="SyncState"/> beside the storage logs. Read-modify-write under a lock shared by
/// every instance in this process; it does not guard against other processes.
/// </summary>
public sealed class SyncStateFile
{
    public SyncStateFile(string? directory = null)
    {
        FileURL = new StorageLayout(directory).SyncStateURL;
    }

    public string FileURL { get; }

    public SyncState Load()
    {
        // This takes the same process-wide lock as Update, so a load cannot see a half-finished
        // read-modify-write.
        using var scope = FileLock.EnterScope();
        try
        {
            var data = AtomicFile.Read(FileURL);
            // A missing file, or a file holding JSON null, becomes the all-zero state, which means
            // nothing has been uploaded yet.
            return data is null ? new() : JsonSerializer.Deserialize<SyncState>(data, Options) ?? new();
        }
        catch (JsonException)
        {
            // A corrupt file also resets to zero, so the logs are uploaded again from the start
            // instead of sync stopping.
            return new();
        }
    }

    public void Save(SyncState state)
    {
        using var scope = FileLock.EnterScope();
        AtomicFile.Write(FileURL, JsonSerializer.SerializeToUtf8Bytes(state, Options));
    }

    /// <summary>Applies <paramref name="change"/> to the loaded state and stores the result, under the lock.</summary>
    internal SyncState Update(Func<SyncState, SyncState> change)
    {
        // The Load and Save calls below take this same lock again on this thread; the enclosing
        // scope keeps other threads out of the whole read-change-write cycle.
        using var scope = FileLock.EnterScope();
        var current = Load();
        var next = change(current);
        // When change returns the very instance it was given, nothing is written. A new instance
        // is saved even if its values are equal.
        if (!ReferenceEquals(next, current))
        {
            Save(next);
        }
        return next;
    }

    // One lock for every sync state file in this process.
    private static readonly Lock FileLock = new();
    private static readonly JsonSerializerOptions Options = new();
}
