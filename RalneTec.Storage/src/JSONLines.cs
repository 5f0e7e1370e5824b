namespace RalneTec.Storage;
using RalneTec.Core;
using System;
using System.Collections.Generic;
using System.IO;

/// One JSON object per line, for the two append-mostly logs.
internal static class JSONLines
{
	internal const byte Newline = (byte)'\n';
	internal const int DefaultReadChunkSize = 64 * 1024; // 64 KB

	// MARK: - Line encoding

	internal static byte[]? EncodeLine<Value>(Value value)
	{
		// A null result means the value couldn't be encoded, and the caller skips the entry
		// instead of writing a partial line.
		var encoded = Encode(value);
		if (encoded == null) return null;

		// One extra byte for the terminating newline. For example, a 40-byte object becomes a
		// 41-byte line.
		var line = new byte[encoded.Length + 1];
		encoded.CopyTo(line, 0); // encoded contains no newlines — the encoder escapes them.
		line[line.Length - 1] = Newline;
		return line;
	}

	/// <summary>
	/// Returns null on a serialization failure, so one bad record can't stop the tracker.
	/// </summary>
	internal static byte[]? Encode<Value>(Value value)
	{
		try
		{
			return JSONCoding.Iso8601Encoder.Encode(value);
		}
		catch (Exception exception) when (exception is System.Text.Json.JsonException || exception is NotSupportedException)
		{
			return null;
		}
	}

	/// <summary>
	/// Returns null for a line that isn't valid JSON or doesn't fit `Value`. Readers skip such a
	/// line, so a torn line is lost alone.
	/// </summary>
	internal static Value? Decode<Value>(ReadOnlySpan<byte> line) where Value : class
	{
		try
		{
			return JSONCoding.Iso8601Decoder.Decode<Value>(line);
		}
		catch (Exception exception) when (exception is System.Text.Json.JsonException || exception is NotSupportedException)
		{
			return null;
		}
	}

	// MARK: - Append

	internal static FileStream OpenForReading(string path)
	{
		// Sharing read|write|delete lets readers be content with a concurrent writer's state.
		return new FileStream(path, FileMode.Open, FileAccess.Read, AtomicFile.Sharing, bufferSize: 4 * 1024, FileOptions.None);
	}

	/// <summary>
	/// FileMode.Append positions every write at the current end, even if another writer has grown
	/// the file.
	/// </summary>
	internal static void AppendLine(byte[] line, string path)
	{
		try
		{
			using var output = new FileStream(path, FileMode.Append, FileAccess.Write, AtomicFile.Sharing);
			output.Write(line);
		}
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
		{
			// Lose the entry rather than crash the tracker.
		}
	}

	/// Before the first append after a possible crash, make sure the file ends on a line boundary,
	/// so a torn write ruins only the entry it belonged to instead of fusing with the next line.
	internal static void RepairTrailingNewline(string path)
	{
		bool needsNewline;
		try
		{
			using var input = OpenForReading(path);
			// An empty file is already on a line boundary.
			if (input.Length == 0) return;
			input.Seek(-1, SeekOrigin.End);
			needsNewline = (byte)input.ReadByte() != Newline;
		}
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
		{
			return;
		}

		if (needsNewline) AppendLine([Newline], path); // append mode always writes at the actual end
	}

	// MARK: - Reading

	internal static ulong ByteCount(string path)
	{
		try { return (ulong)new FileInfo(path).Length; }
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException) { return 0; }
	}

	/// Reads bytes [start, end).
	internal static byte[] ReadRange(FileStream stream, ulong start, ulong end)
	{
		stream.Seek((long)start, SeekOrigin.Begin);

		// The length is `end - start`, so `start` must not exceed `end`. A read past EOF throws
		// from ReadExactly rather than returning short.
		var data = new byte[end - start];
		stream.ReadExactly(data);
		return data;
	}

	/// The lines in a chunk, oldest first. A chunk read from the middle starts with a partial line;
	/// the caller grows the chunk until it reaches a newline or the start of the file.
	internal static IReadOnlyList<byte[]> SplitLines(ReadOnlySpan<byte> data)
	{
		var lines = new List<byte[]>();

		while (!data.IsEmpty)
		{
			var newline = data.IndexOf(Newline);
			var line = newline < 0 ? data : data[..newline];
			// Empty lines come from a doubled or repaired newline and carry no record.
			if (!line.IsEmpty) lines.Add(line.ToArray());

			if (newline < 0) break;
			data = data[(newline + 1)..];
		}

		return lines;
	}

	/// Lines ending at `offset`, oldest first, with the offset they start at — or null at the start
	/// of the file. Doubles the chunk until a line boundary appears.
	internal static (IReadOnlyList<byte[]> Lines, ulong From)? LinesBefore(ulong offset, FileStream stream, int chunkSize)
	{
		// Offset 0 means everything has been read, which ends the caller's loop.
		if (offset == 0) return null;

		ulong chunk = (ulong)chunkSize;

		while (true)
		{
			// Clamped at 0, so the final chunk starts at the file's start and has no partial line
			// to skip.
			var chunkStart = offset > chunk ? offset - chunk : 0UL;

			byte[] data;
			try { data = ReadRange(stream, chunkStart, offset); }
			catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException) { return null; }

			// Skip the partial line the chunk starts in, unless it starts at the very start of the file.
			var boundary = 0;
			if (chunkStart > 0)
			{
				// The last byte is excluded because it is normally the newline that ends the
				// previous line. Finding only that byte would leave no complete line in the chunk.
				var nonTerminal = data.AsSpan(0, data.Length - 1);
				var newline = nonTerminal.IndexOf(Newline);

				if (newline < 0)
				{
					// The chunk doubles each time, so a long line costs few retries. For example,
					// 64 KB, then 128 KB, then 256 KB.
					chunk *= 2; // A line longer than the chunk — retry with more.
					continue;
				}

				boundary = newline + 1;
			}

			// `From` is the start of the first whole line. The next call reads backward from
			// there, so no line is read twice.
			return (SplitLines(data.AsSpan(boundary)), chunkStart + (ulong)boundary);
		}
	}

	/// Rows stamped within the interval, oldest first, decoded in reverse from its end.
	internal static IReadOnlyList<Value> Rows<Value>(DateInterval interval, string path, int chunkSize, Func<Value, DateTimeOffset> date) where Value : class
	{
		var rows = new List<Value>();

		try
		{
			using var input = OpenForReading(path);
			var offset = (ulong)input.Length;

			// Walks backward chunk by chunk until the start of the file or the first row older
			// than the interval.
			while (LinesBefore(offset, input, chunkSize) is var (lines, from))
			{
				offset = from;

				for (var index = lines.Count - 1; index >= 0; index--)
				{
					var row = Decode<Value>(lines[index]);
					if (row == null) continue;

					// Assumes rows were appended in date order. The first row older than `Start`
					// stops the scan, and anything before it is never read.
					if (date(row) < interval.Start) return Reversed(rows);
					// The interval is half-open, so a row stamped exactly at `End` is left out.
					if (date(row) < interval.End) rows.Add(row);
				}
			}
		}
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
		{
			return Array.Empty<Value>();
		}

		return Reversed(rows);
	}

	// MARK: - Rewriting

	/// Calls `transformLine` once per line, with the line's UTF-8 bytes minus its terminal newline;
	/// a returned byte array stands for that line in the new file (a newline is ensured);
	/// returning null drops the line.
	internal static ulong? Rewrite(string path, ulong cursor, Func<byte[], byte[]?> transformLine)
	{
		var rewrittenCursor = (ulong?)null; // Where the old file's bytes from `cursor` to EOF landed.
		var inputOffset = 0UL;
		var outputCount = 0UL;

		void emit(ReadOnlySpan<byte> line, ref MemoryStream pendingOutput)
		{
			// The cursor maps to the output position of the first line starting at or after it.
			// Dropped lines before it shift it down.
			if (rewrittenCursor == null && inputOffset >= cursor) rewrittenCursor = outputCount;

			// Only lines that survive the transform count toward `outputCount`.
			if (line.IsEmpty || transformLine(line.ToArray()) is not { } output) return;

			pendingOutput.Write(output);
			pendingOutput.WriteByte(Newline);
			outputCount += (ulong)output.Length + 1;
		}

		// The unique suffix keeps concurrent or leftover temporary files from colliding. CreateNew
		// fails instead of overwriting one.
		var temporaryURL = path + ".rewrite-" + Guid.NewGuid().ToString("D").ToUpperInvariant();

		try
		{
			using (var input = OpenForReading(path))
			using (var output = new FileStream(temporaryURL, FileMode.CreateNew, FileAccess.Write, AtomicFile.Sharing))
			{
				// Flush once per read chunk rather than once per line.
				var pendingOutput = new MemoryStream();

				var pending = new List<byte>();
				var readBuffer = new byte[DefaultReadChunkSize];
				int bytesRead;

				while ((bytesRead = input.Read(readBuffer, 0, readBuffer.Length)) > 0)
				{
					pending.AddRange(readBuffer.AsSpan(0, bytesRead));

					var pendingSpan = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(pending);
					int start = 0;
					for (;;)
					{
						var newline = pendingSpan[start..].IndexOf(Newline);
						if (newline < 0) break;
						emit(pendingSpan[start..(start + newline)], ref pendingOutput);
						// `inputOffset` counts the newline too, so it tracks the byte where the
						// next line starts.
						inputOffset += (ulong)newline + 1;
						start += newline + 1;
					}

					// Keeps the incomplete tail for the next read, so a line split across reads is
					// emitted whole.
					pending.RemoveRange(0, start);

					if (pendingOutput.Length >= DefaultReadChunkSize)
					{
						pendingOutput.WriteTo(output);
						pendingOutput.SetLength(0);
					}
				}

				// An unterminated final line, if any.
				emit(System.Runtime.InteropServices.CollectionsMarshal.AsSpan(pending), ref pendingOutput);

				pendingOutput.WriteTo(output);
			}

			// Replaces the original only after the whole new file is written. A failure before
			// this leaves the old log intact.
			File.Move(temporaryURL, path, overwrite: true);
		}
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
		{
			AtomicFile.TryDelete(temporaryURL);
			return null;
		}

		// When the cursor was at or past EOF, no line started after it, so it lands at the new
		// end.
		return rewrittenCursor ?? outputCount;
	}

	private static IReadOnlyList<Value> Reversed<Value>(List<Value> values)
	{
		values.Reverse(); // `Rows` is the only caller; the fresh list is private.
		return values;
	}
}
