namespace RalneTec.Storage;
using RalneTec.Core;
using System;
using System.Collections.Generic;
using System.IO;

/// Drops history past the retention window, from all three layers: the raw log, the per-minute log,
/// and the derived day files.
public static class Pruner
{
	public static void Prune(EventStore events, SessionMinuteStore minutes, StorageLayout layout, DateTimeOffset olderThan, Calendar? calendar = null)
	{
		// Prunes each layer with the same cutoff. The day files compare whole days instead of
		// instants.
		events.Purge(@event => @event.Date < olderThan);
		minutes.Purge(minute => minute.MinuteStart < olderThan);
		PruneDerivedDays(layout.DerivedDirectory, olderThan, calendar ?? Calendar.Current);
	}

	private static void PruneDerivedDays(string directory, DateTimeOffset olderThan, Calendar calendar)
	{
		// Compares against the start of the cutoff day, so the day containing `olderThan` is
		// always kept.
		var oldest = calendar.StartOfDay(olderThan);
		IEnumerable<string> files;

		try { files = Directory.GetFiles(directory); }
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException) { return; }

		foreach (var url in files)
		{
			var name = Path.GetFileName(url);
			if (!name.EndsWith(".json", StringComparison.Ordinal)) continue;

			// Anything that doesn't parse as a day either (e.g. a foreign file) is kept, not guessed at.
			if (DayFileName.DayStart(name[..^".json".Length], calendar) is { } start && start < oldest)
				AtomicFile.TryDelete(url);
		}
	}
}
