/*
 * Stores a `PurposeTable` as one pretty-printed JSON document through `AtomicFile`. `Load` gives
 * `PurposeTable.Empty` when `AtomicFile.Read` returns null or the bytes don't decode, and `Save`
 * quietly skips a table the encoder throws on.
 */
namespace RalneTec.Storage;
using RalneTec.Core;
using System;

/// The user's per-App purpose overrides as one small document, rewritten whole on each change.
public sealed class PurposeOverridesFile : PurposeOverrideStore
{
	public PurposeOverridesFile(string? directory = null)
	{
		var layout = new StorageLayout(directory);
		FileURL = layout.PurposeOverridesURL;

		// An IO or permission failure here is swallowed, so constructing the store never throws
		// for those.
		try { System.IO.Directory.CreateDirectory(layout.Directory); }
		catch (Exception exception) when (exception is System.IO.IOException || exception is UnauthorizedAccessException) { }
	}

	public string FileURL { get; }

	// MARK: - PurposeOverrideStore

	public PurposeTable Load()
	{
		var data = AtomicFile.Read(FileURL);
		if (data == null) return PurposeTable.Empty;

		// The whole document is decoded in one piece, even though its pretty-printed form spans
		// several lines.
		return JSONLines.Decode<PurposeTable>(data) ?? PurposeTable.Empty;
	}

	public void Save(PurposeTable overrides)
	{
		byte[] data;
		try { data = JSONCoding.PrettyPrintedEncoder.Encode(overrides); }
		catch (Exception exception) when (exception is System.Text.Json.JsonException || exception is NotSupportedException) { return; }

		AtomicFile.Write(FileURL, data);
	}
}
