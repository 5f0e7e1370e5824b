using System.Collections.Immutable;

namespace RalneTec.Core;

/// <summary>
/// How many context ticks of each mode and purpose landed in one period — the shape the overview
/// bars are drawn from. A bucket is identified by the start of its period.
/// </summary>
public sealed record TrendBucket
{
    /// <summary>
    /// The dictionaries are copied into equatable forms, so two buckets with equal contents compare
    /// equal as records.
    /// </summary>
    public TrendBucket(
        DateTimeOffset start,
        DateTimeOffset end,
        IReadOnlyDictionary<Mode, int> minutesByMode,
        IReadOnlyDictionary<Purpose, int> minutesByPurpose)
    {
        Start = start;
        End = end;
        MinutesByMode = minutesByMode.ToEquatableDictionary();
        MinutesByPurpose = minutesByPurpose.ToEquatableDictionary();
    }

    /// <summary>
    /// Two buckets of one range never share a start, so the start alone identifies a bucket.
    /// </summary>
    public DateTimeOffset Id => Start;

    public DateTimeOffset Start { get; init; }
    public DateTimeOffset End { get; init; }

    public EquatableDictionary<Mode, int> MinutesByMode { get; init; }
    public EquatableDictionary<Purpose, int> MinutesByPurpose { get; init; }
}
