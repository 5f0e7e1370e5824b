/*
 * Appends `SessionMinute` records as JSON lines, reads them back by time range, and rewrites or
 * purges them in place. It also hands the not-yet-synced tail of the file to a sync caller.
 * Appends, reads, rewrites and cursor updates all run under one lock. The sync cursor and its
 * rewrite generation live in a `SyncStateFile` in the same directory. A caller takes
 * `UnsyncedTail`, then passes the bytes it consumed and the generation it got to
 * `AdvanceSyncCursor`.
 */
namespace RalneTec.Storage;
using RalneTec.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

/// A log of `SessionMinute` JSON lines — see `JSONLines` for the appending and reading rules.
/// The per-minute counterpart of `EventLogFile` (which see for the sync cursor and its guarantees).
public sealed class SessionMinuteLogFile : SessionMinuteStore
{
	public const int DefaultReadChunkSize = RalneTec.Storage.JSONLines.DefaultReadChunkSize;

	private readonly int readChunkSize;
	private readonly SyncStateFile syncStateFile;
	private readonly Lock gate = new();

	public SessionMinuteLogFile(string? directory = null, int readChunkSize = DefaultReadChunkSize)
	{
		var layout = new StorageLayout(directory);
		FileURL = layout.MinutesURL;
		this.readChunkSize = readChunkSize;
		syncStateFile = new SyncStateFile(layout.Directory);

		Directory.CreateDirectory(layout.Directory);
		// Runs once per instance, before any of its appends.
		JSONLines.RepairTrailingNewline(FileURL);
	}

	public string FileURL { get; }

	// MARK: - SessionMinuteStore

	public void Append(SessionMinute minute)
	{
		var line = JSONLines.EncodeLine(minute);
		if (line == null) return;

		// Encoding happens outside the lock; only the file write is serialized.
		using (gate.EnterScope())
		{
			JSONLines.AppendLine(line, FileURL);
		}
	}

	internal ulong ByteCount() => JSONLines.ByteCount(FileURL);

	public IReadOnlyList<SessionMinute> Minutes(DateInterval @in)
	{
		using (gate.EnterScope())
		{
			// `Rows` walks backward and stops at the first minute before the interval start, so
			// this relies on `MinuteStart` not decreasing along the file.
			return JSONLines.Rows<SessionMinute>(@in, FileURL, readChunkSize, minute => minute.MinuteStart);
		}
	}

	public void Purge(Func<SessionMinute, bool> where) => Rewrite(minute => @where(minute) ? null : minute);

	/// Transforms or drops each line; an unchanged line writes back byte for byte.
	public void Rewrite(Func<SessionMinute, SessionMinute?> transform)
	{
		using (gate.EnterScope())
		{
			var state = syncStateFile.Load();
			// Passing the current cursor lets the rewrite report where the unsynced bytes begin in
			// the new file.
			var result = JSONLines.Rewrite(FileURL, state.MinutesCursor, line =>
			{
				if (JSONLines.Decode<SessionMinute>(line) is not { } minute || transform(minute) is not { } transformed) return null;
				// A line that fails to decode is dropped. An unchanged minute, or one that fails
				// to re-encode, keeps its original bytes.
				return transformed.Equals(minute) ? line : JSONLines.Encode(transformed) ?? line;
			});
			if (result is not { } next) return;

			// Example: cursor 1000, with 200 bytes of lines before it dropped, gives a new cursor
			// of 800 and the next generation.
			syncStateFile.Update(current => current with { MinutesCursor = next, MinutesRewriteGeneration = current.MinutesRewriteGeneration + 1 });
		}
	}

	public (byte[] Bytes, int Generation) UnsyncedTail()
	{
		using (gate.EnterScope())
		{
			var state = syncStateFile.Load();

			try
			{
				using var stream = JSONLines.OpenForReading(FileURL);
				var byteCount = (ulong)stream.Length;

				var start = state.MinutesCursor;
				// A cursor past the end of the file is reset to 0 and saved, so the whole file
				// comes back as unsynced.
				if (start > byteCount)
				{
					start = 0;
					syncStateFile.Update(current => current with { MinutesCursor = 0 });
				}

				return (JSONLines.ReadRange(stream, start, byteCount), state.MinutesRewriteGeneration);
			}
			catch (Exception exception) when (exception is System.IO.IOException || exception is UnauthorizedAccessException)
			{
				return (Array.Empty<byte>(), state.MinutesRewriteGeneration);
			}
		}
	}

	public bool AdvanceSyncCursor(ulong by, int ifGeneration)
	{
		bool advanced;

		using (gate.EnterScope())
		{
			advanced = false;
			syncStateFile.Update(current =>
			{
				// A changed generation means a rewrite moved the cursor after the tail was read;
				// adding the old count would skip bytes.
				if (current.MinutesRewriteGeneration != ifGeneration) return current;
				advanced = true;
				return current with { MinutesCursor = current.MinutesCursor + by };
			});

			return advanced;
		}
	}
}
