using System.Runtime;
using System.Text.Json;
using RalneTec.Core;

namespace RalneTec.Sync;

/// <summary>One batch of decoded rows and how much journal it covered.</summary>
internal sealed record RowBatch<Row>(
	System.Collections.Generic.IReadOnlyList<Row> Rows,
	ulong ByteCount
)
{
	// Rows compare by content rather than by list reference.
	public bool Equals(RowBatch<Row>? other) =>
		other is not null && ByteCount == other.ByteCount && Rows.SequenceEqual(other.Rows);

	/// <summary>
	/// Consistent with Equals: equal batches share ByteCount and row count, while the rows
	/// themselves are left out of the hash.
	/// </summary>
	public override int GetHashCode() => HashCode.Combine(ByteCount, Rows.Count);
}

/// <summary>
/// Splits journal bytes into transformed batches — the off-thread decode the sync uses so the UI
/// thread never holds the parse.
/// </summary>
internal static class RowBatching
{
	private const byte Newline = (byte)'\n';

	/// <summary>
	/// Splits <paramref name="data"/> from <paramref name="startOffset"/> into transformed batches of
	/// at most <paramref name="batchSize"/> rows (or whatever remains at the end).
	/// </summary>
	internal static IReadOnlyList<RowBatch<Row>> Batches<Stored, Row>(
		ReadOnlySpan<byte> data, ulong startOffset, int batchSize, System.Func<Stored, Row> transform
	) where Stored : class
	{
		// An offset at or past the end has no complete line to read, and a nonpositive size could
		// never fill a batch; both yield an empty list.
		if (startOffset >= (ulong)data.Length || batchSize <= 0)
		{
			return [];
		}

		var batches = new List<RowBatch<Row>>();
		var current = new List<Row>();
		ulong bytes = 0;
		// The cast assumes startOffset fits in an int, which the check above guarantees since it
		// is below data.Length.
		int cursor = (int)startOffset;

		while (true)
		{
			// The search starts at the cursor, so newlineAt is relative to it; a trailing line
			// with no newline is left for a later pass.
			int newlineAt = data[cursor..].IndexOf(Newline);
			if (newlineAt < 0)
			{
				break;
			}

			var line = data.Slice(cursor, newlineAt);
			// ByteCount counts every consumed line including its newline, even lines that fail to
			// decode, so the sync offset moves past them. For example, lines of 9 and 4 bytes add
			// 10 and 5, giving 15.
			bytes += (ulong)newlineAt + 1;
			cursor += newlineAt + 1;

			if (Decode<Stored>(line) is { } stored)
			{
				current.Add(transform(stored));
			}
			// Skipped lines do not add to the row count, so a batch can span more lines than
			// batchSize while still holding at most batchSize rows.
			if (current.Count == batchSize)
			{
				batches.Add(new(current, bytes));
				current = [];
				bytes = 0;
			}
		}

		// Complete lines after the last full batch form a final, shorter batch; bytes after the last
		// newline are not covered.
		if (bytes > 0)
		{
			batches.Add(new(current, bytes));
		}
		return batches;
	}

	private static Stored? Decode<Stored>(ReadOnlySpan<byte> line) where Stored : class
	{
		// A line that cannot be decoded is skipped rather than stopping the sync — the cursor has to
		// advance past the journal regardless, and one bad row must not strand everything after it.
		try
		{
			return JSONCoding.Iso8601Decoder.Decode<Stored>(line);
		}
		catch (Exception error) when (error is JsonException or System.NotSupportedException)
		{
			return null;
		}
	}
}
