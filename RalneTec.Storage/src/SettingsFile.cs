/*
 * Stores `AppSettings` as one pretty-printed JSON document through `AtomicFile`. `Load` falls back
 * to a default `AppSettings` when the read returns null or decoding fails, and `Save` does nothing
 * when encoding throws.
 */
namespace RalneTec.Storage;
using RalneTec.Core;
using System;

/// The user's `AppSettings` as one JSON document, rewritten whole on each change.
public sealed class SettingsFile : SettingsStore
{
	public SettingsFile(string? directory = null)
	{
		var layout = new StorageLayout(directory);
		FileURL = layout.SettingsURL;

		// IO or permission failures are ignored, so the constructor doesn't throw for them.
		try { System.IO.Directory.CreateDirectory(layout.Directory); }
		catch (Exception exception) when (exception is System.IO.IOException || exception is UnauthorizedAccessException) { }
	}

	public string FileURL { get; }

	// MARK: - SettingsStore

	public AppSettings Load()
	{
		var data = AtomicFile.Read(FileURL);
		if (data == null) return new AppSettings();

		// The multi-line document is decoded whole, not split into lines.
		return JSONLines.Decode<AppSettings>(data) ?? new AppSettings();
	}

	public void Save(AppSettings settings)
	{
		byte[] data;
		try { data = JSONCoding.PrettyPrintedEncoder.Encode(settings); }
		catch (Exception exception) when (exception is System.Text.Json.JsonException || exception is NotSupportedException) { return; }

		AtomicFile.Write(FileURL, data);
	}
}
