using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RalneTec.Core;

namespace RalneTec.Storage;

/// <summary>
/// The append-only JSON Lines event log. A UI window is kept in memory once loaded and is
/// prepended as older windows are revealed; storage reads stream the file.
/// </summary>
public sealed class EventLogFile : EventStore
{
  public const int DefaultReadChunkSize = JSONLines.DefaultReadChunkSize;

  private readonly int readChunkSize;
  private readonly SyncStateFile syncStateFile;
  // Events, in file order. A rewrite only ever drops, degrades, or passes a line
  // through unchanged, so this list's order stays correct across rewrites; the byte range
  // tells a load whether earlier lines come before it or whether the file was rewritten.
  private List<Event> loadedFileEvents = new List<Event>();
  /// <summary>
  /// Start is the first byte of the earliest loaded line. End is just past the last complete loaded
  /// line.
  /// </summary>
  private (UInt64 start, UInt64 end)? loadedByteRange;
  /// <summary>
  /// The rewrite generation the loaded window belongs to. A different generation means the window
  /// is stale.
  /// </summary>
  private int? loadedRewriteGeneration;
  private readonly Lock gate = new Lock();

  public EventLogFile(string? directory = null,
    int readChunkSize = DefaultReadChunkSize)
  {
    StorageLayout layout = new StorageLayout(directory);
    FileURL = layout.EventsURL;
    this.readChunkSize = readChunkSize;
    syncStateFile = new SyncStateFile(layout.Directory);
    Directory.CreateDirectory(layout.Directory);
    JSONLines.RepairTrailingNewline(FileURL);
  }

  public string FileURL { get; }

  /// <summary>
  /// The handle is closed before the lock is released, so every event exists on disk
  /// entirely or not at all once any reader can look.
  /// </summary>
  public void Append(Event @event)
  {
    byte[]? line = JSONLines.EncodeLine(@event);
    // An event that cannot be encoded is not recorded.
    if (line == null) return;

    using (gate.EnterScope())
    {
      JSONLines.AppendLine(line, FileURL);
    }
  }

  internal UInt64 ByteCount()
  {
    return JSONLines.ByteCount(FileURL);
  }

  public IReadOnlyList<Event> Events(Event? before, int limit)
  {
    using (gate.EnterScope())
    {
      if (limit <= 0) return new Event[0];

      FileStream stream;
      try
      {
        stream = JSONLines.OpenForReading(FileURL);
      }
      catch (Exception error) when (error is IOException or UnauthorizedAccessException)
      {
        // A missing or unreadable log reads as empty.
        return new Event[0];
      }
      using (stream)
      {
        // Picks up appended lines, or discards a stale window, before any paging backward.
        LoadAppendedFileEvents(stream);
        if (before == null)
        {
          // Pages backward until there are at least limit events or nothing earlier remains.
          // Results are newest first.
          while (loadedFileEvents.Count < limit && LoadEarlierFileEvents(stream))
          {
          }
          return Newest(loadedFileEvents, limit);
        }

        // The anchor's index equals the number of loaded events older than it. It is recomputed
        // after each page, because prepending shifts it.
        int? beforeIndex = LastIndex(before.Id);
        // An anchor that is not found counts as index 0, so paging continues until the whole file
        // is loaded.
        while ((beforeIndex ?? 0) < limit && LoadEarlierFileEvents(stream))
        {
          beforeIndex = LastIndex(before.Id);
        }

        if (beforeIndex is int index)
        {
          // For example, index 10 and limit 4 take events 6 to 9 and return them as 9, 8, 7, 6.
          int start = Math.Max(0, index - limit);
          List<Event> window = loadedFileEvents.GetRange(start, index - start);
          window.Reverse();
          return window;
        }
        // The anchor is gone and the whole log is loaded: the fallback is events dated strictly
        // before it.
        return Newest(loadedFileEvents.Where(delegate(Event @event)
        {
          return @event.Date < before.Date;
        }).ToList(), limit);
      }
    }
  }

  public IReadOnlyList<Event> Events(DateInterval @in)
  {
    using (gate.EnterScope())
    {
      // Interval reads stream the file directly and bypass the loaded window.
      return JSONLines.Rows(@in, FileURL, readChunkSize,
        delegate(Event @event) { return @event.Date; });
    }
  }

  public void Purge(Func<Event, bool> where)
  {
    Rewrite(delegate(Event @event)
    {
      if (!where(@event)) return @event;
      return null;
    });
  }

  /// <summary>
  /// Events whose payload changed are re-encoded; unchanged events keep their original
  /// bytes.
  /// </summary>
  public bool Rewrite(Func<Event, Event?> transform)
  {
    using (gate.EnterScope())
    {
      SyncState state = syncStateFile.Load();
      // When this returns null, the sync state and the loaded window are left unchanged.
      UInt64? cursor = JSONLines.Rewrite(FileURL, state.EventsCursor, delegate(byte[] line)
      {
        Event? @event = JSONLines.Decode<Event>(line);
        // A line that cannot be decoded is dropped by the rewrite.
        if (@event == null) return null;

        Event? changed = transform(@event);
        if (changed == null) return null;
        if (changed.Equals(@event)) return line;
        // If re-encoding fails, the original line is kept.
        return JSONLines.Encode(changed) ?? line;
      });
      if (cursor == null) return false;

      // Bumping the generation makes any cursor advance based on a tail read before this rewrite
      // get refused. It also marks the loaded window as stale.
      syncStateFile.Update(delegate(SyncState current)
      {
        return current with
        {
          EventsCursor = (UInt64)cursor,
          RewriteGeneration = current.RewriteGeneration + 1,
        };
      });
      loadedFileEvents = new List<Event>();
      loadedByteRange = null;
      return true;
    }
  }

  public (byte[] bytes, int rewriteGeneration) UnsyncedTail()
  {
    using (gate.EnterScope())
    {
      SyncState state = syncStateFile.Load();
      try
      {
        using (FileStream stream = JSONLines.OpenForReading(FileURL))
        {
          // The length is taken once; bytes appended after this point wait for the next call.
          UInt64 count = (UInt64)stream.Length;
          UInt64 cursor = state.EventsCursor;
          if (cursor > count)
          {
            // The cursor lies beyond the end of the file: resynchronize from the start.
            cursor = 0;
            syncStateFile.Update(delegate(SyncState current)
            {
              return current with { EventsCursor = 0 };
            });
          }
          // The caller passes this generation back to AdvanceSyncCursor.
          return (JSONLines.ReadRange(stream, cursor, count), state.RewriteGeneration);
        }
      }
      catch (Exception error) when (error is IOException or UnauthorizedAccessException)
      {
        return (new byte[0], state.RewriteGeneration);
      }
    }
  }

  public bool AdvanceSyncCursor(UInt64 by, int ifGeneration)
  {
    using (gate.EnterScope())
    {
      bool advanced = false;
      syncStateFile.Update(delegate(SyncState current)
      {
        // A rewrite happened since the tail was read, so its byte count no longer lines up with
        // the file.
        if (current.RewriteGeneration != ifGeneration) return current;
        advanced = true;
        return current with { EventsCursor = current.EventsCursor + by };
      });
      return advanced;
    }
  }

  private void LoadAppendedFileEvents(FileStream stream)
  {
    int generation = syncStateFile.Load().RewriteGeneration;
    UInt64 length = (UInt64)stream.Length;
    // Only an unchanged generation and a file that has not shrunk allow the loaded window to be
    // extended.
    if (loadedByteRange is (UInt64 start, UInt64 end) &&
      generation == loadedRewriteGeneration && length >= end)
    {
      // An append grows the file: only the bytes beyond the loaded window are new events.
      if (length > end)
      {
        byte[] tail;
        try
        {
          tail = JSONLines.ReadRange(stream, end, length);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
          return;
        }
        // Only complete lines are taken. For example, a 100-byte tail with its last newline at 89
        // advances end by 90, and the partial line waits.
        int newline = Array.LastIndexOf(tail, JSONLines.Newline);
        if (newline >= 0)
        {
          loadedFileEvents.AddRange(DecodeLines(
            JSONLines.SplitLines(tail.AsSpan(0, newline))));
          loadedByteRange = (start, end + (UInt64)newline + 1);
        }
      }
      return;
    }
    // The file was rewritten or reset: everything loaded is stale.
    loadedFileEvents = new List<Event>();
    loadedRewriteGeneration = generation;
    // An empty range at the end of the file makes paging start from the newest bytes.
    loadedByteRange = (length, length);
  }

  private bool LoadEarlierFileEvents(FileStream stream)
  {
    if (loadedByteRange is not (UInt64 start, UInt64 end)) return false;
    var earlier = JSONLines.LinesBefore(start, stream, readChunkSize);
    // When LinesBefore yields nothing, returning false ends the caller's paging loops.
    if (earlier is not (IReadOnlyList<byte[]> lines, UInt64 firstByte)) return false;

    loadedFileEvents.InsertRange(0, DecodeLines(lines));
    loadedByteRange = (firstByte, end);
    return true;
  }

  private int? LastIndex(Guid identifier)
  {
    int index = loadedFileEvents.FindLastIndex(delegate(Event @event)
    {
      return @event.Id == identifier;
    });
    return index < 0 ? (int?)null : index;
  }

  private static List<Event> Newest(List<Event> events, int limit)
  {
    List<Event> window = events.Skip(Math.Max(0, events.Count - limit)).ToList();
    window.Reverse();
    return window;
  }

  private static IEnumerable<Event> DecodeLines(IReadOnlyList<byte[]> lines)
  {
    return lines
      .Select(delegate(byte[] line) { return JSONLines.Decode<Event>(line); })
      .OfType<Event>();
  }
}
