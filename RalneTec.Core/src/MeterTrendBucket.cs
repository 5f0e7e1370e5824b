using System.Collections.Immutable;

namespace RalneTec.Core;

/// <summary>
/// The score of each meter over the ticks in one period. A bucket is identified by the start of
/// its period.
/// </summary>
public sealed record MeterTrendBucket
{
    /// <summary>
    /// Scores are copied into an equatable dictionary so record equality compares contents rather
    /// than references.
    /// </summary>
    public MeterTrendBucket(
        DateTimeOffset start,
        DateTimeOffset end,
        IReadOnlyDictionary<Meter, double> scores)
    {
        Start = start;
        End = end;
        Scores = scores.ToEquatableDictionary();
    }

    /// <summary>
    /// The period start is unique within one range, so it serves as the identifier.
    /// </summary>
    public DateTimeOffset Id => Start;

    public DateTimeOffset Start { get; init; }
    public DateTimeOffset End { get; init; }

    public EquatableDictionary<Meter, double> Scores { get; init; }
}

/// <summary>
/// A meter's identifier is its raw value.
/// </summary>
public static class MeterExtensions
{
    public static string Id(this Meter meter) => RawValues.RawValue(meter);
}
