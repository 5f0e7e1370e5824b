/*
 * A chart line is a series key plus dated points kept in the order given, and the series Id is the
 * key's Id.
 */
using RalneTec.Core;

namespace RalneTec.ComponentModels;

public readonly record struct ChartLinePoint(DateTimeOffset Date, double Value);

public sealed record ChartLineSeries
{
    public ChartLineSeries(ChartSeriesKey key, IEnumerable<ChartLinePoint> points)
    {
        Key = key;
        Points = points.ToEquatableList();
    }

    public string Id => Key.Id;
    public ChartSeriesKey Key { get; }
    public EquatableList<ChartLinePoint> Points { get; }
}
