namespace RalneTec.Sync;

/// <summary>
/// A local log whose unsent tail can be read and whose sync cursor moves past what the backend
/// accepted.
/// </summary>
internal interface SyncCursorLog
{
    /// <summary>The bytes after the sync cursor, and the log generation they were read from.</summary>
    (byte[] Bytes, int Generation) UnsyncedTail();

    /// <summary>
    /// Moves the cursor on by <paramref name="by"/> bytes if the log is still at generation
    /// <paramref name="ifGeneration"/>; returns whether it moved.
    /// </summary>
    bool AdvanceSyncCursor(ulong by, int ifGeneration);
}
