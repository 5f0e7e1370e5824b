namespace RalneTec.Algorithm;

using RalneTec.Core;

// How much of a span media sessions of one stream cover, in seconds. A session that has not ended
// is taken to run until 'now'.
internal static class MediaCoverage
{
    public static double Seconds(
        MediaStream of, DateInterval within, IReadOnlyList<MediaSession> sessions, DateTimeOffset now)
    {
        var overlaps = new List<DateInterval>();
        foreach (var session in sessions)
        {
            if (session.Stream != of) continue;
            var start = Max(session.Start, within.Start);
            var end = Min(session.EndAssumingNow(now), within.End);
            // Only the part inside the span is kept. Sessions that miss it or are empty are
            // dropped.
            if (start < end) overlaps.Add(new DateInterval(start, end));
        }

        // The running maximum keeps overlapping sessions from being counted twice.
        double seconds = 0;
        var covered = within.Start;
        // Sorting by start lets 'covered' only move forward.
        foreach (var overlap in overlaps.OrderBy(overlap => overlap.Start))
        {
            var start = Max(overlap.Start, covered);
            // An overlap wholly inside already counted time adds nothing.
            if (start >= overlap.End) continue;
            seconds += overlap.End.TimeIntervalSince(start);
            // Overlaps are not sorted by end, so a later one ending earlier sets 'covered' back.
            // Example: sessions covering 0–50 and 10–20 count as 50 seconds.
            covered = overlap.End;
        }
        return seconds;
    }

    public static DateTimeOffset Max(DateTimeOffset left, DateTimeOffset right)
        => left > right ? left : right;

    public static DateTimeOffset Min(DateTimeOffset left, DateTimeOffset right)
        => left < right ? left : right;
}
