/*
 * Builds chart buckets from a TrendBucket's time span and its per-mode or per-purpose minutes.
 * Each factory walks every enum value in declaration order, keeps only those with a positive
 * entry, and wraps each as a ChartBucketValue keyed by ChartSeriesKey.
 */
using RalneTec.Core;

namespace RalneTec.ComponentModels;

public sealed record ChartBucketValue(ChartSeriesKey Key, double Amount);

public sealed record ChartBucket
{
    public ChartBucket(DateTimeOffset start, DateTimeOffset end, IEnumerable<ChartBucketValue> values)
    {
        Start = start;
        End = end;
        Values = values.ToEquatableList();
    }

    public DateTimeOffset Id => Start;
    public DateTimeOffset Start { get; }
    public DateTimeOffset End { get; }
    public EquatableList<ChartBucketValue> Values { get; }
    public double TotalAmount => Values.Sum(value => value.Amount);

    /// <summary>
    /// A mode missing from MinutesByMode or with zero minutes gets no value, so an all-zero bucket
    /// has empty Values and TotalAmount 0.
    /// </summary>
    public static ChartBucket ByMode(TrendBucket bucket) =>
        new(
            bucket.Start,
            bucket.End,
            Enum.GetValues<Mode>()
                .Where(mode => bucket.MinutesByMode.TryGetValue(mode, out var minutes) && minutes > 0)
                .Select(mode => new ChartBucketValue(new ChartSeriesKey(mode), bucket.MinutesByMode[mode])));

    /// <summary>
    /// Same filtering as ByMode, applied to Purpose and MinutesByPurpose.
    /// </summary>
    public static ChartBucket ByPurpose(TrendBucket bucket) =>
        new(
            bucket.Start,
            bucket.End,
            Enum.GetValues<Purpose>()
                .Where(purpose => bucket.MinutesByPurpose.TryGetValue(purpose, out var minutes) && minutes > 0)
                .Select(purpose => new ChartBucketValue(new ChartSeriesKey(purpose), bucket.MinutesByPurpose[purpose])));
}
