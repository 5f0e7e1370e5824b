using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RalneTec.Core;

namespace RalneTec.Storage;

/// <summary>
/// One JSON file of derived minutes per calendar day, replaced whole each time a recalculation
/// saves.
/// </summary>
public sealed class DerivedDayStore : DerivedMinuteStore
{
  private readonly Calendar calendar;
  /// <summary>
  /// Serializes reads and saves made through this instance.
  /// </summary>
  private readonly Lock gate = new Lock();

  public DerivedDayStore(string? directory = null, Calendar? calendar = null)
  {
    DerivedDirectory = new StorageLayout(directory).DerivedDirectory;
    this.calendar = calendar ?? Calendar.Current;
    // A failed creation is ignored. Reads then return no minutes, and saves fail quietly.
    try { Directory.CreateDirectory(DerivedDirectory); }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
  }

  public string DerivedDirectory { get; }

  /// <summary>
  /// Every instant on the same calendar day, in this store's calendar, maps to the same file.
  /// </summary>
  public string FileURL(DateTimeOffset forDay)
  {
    return Path.Combine(DerivedDirectory, DayFileName.Name(forDay, calendar) + ".json");
  }

  public IReadOnlyList<DerivedMinute> Minutes(DateTimeOffset forDay)
  {
    using (gate.EnterScope())
    {
      byte[]? data = AtomicFile.Read(FileURL(forDay));
      // A missing, unreadable or undecodable file reads as no minutes.
      if (data == null) return new DerivedMinute[0];

      return JSONLines.Decode<DerivedMinute[]>(data) ?? new DerivedMinute[0];
    }
  }

  public void Save(IReadOnlyList<DerivedMinute> minutes, DateTimeOffset forDay)
  {
    using (gate.EnterScope())
    {
      byte[]? data = JSONLines.Encode(minutes.ToArray());
      // If encoding fails, the existing day file is kept.
      if (data == null) return;

      AtomicFile.Write(FileURL(forDay), data);
    }
  }
}
