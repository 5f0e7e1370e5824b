using System.Windows;
using System.Windows.Media;
using RalneTec.ComponentModels;
using RalneTec.Core;

namespace RalneTec.Components;

/// <summary>
/// The daily rhythm: one bar per hour of the day, as high as the active minutes an average day holds in that
/// hour.
/// </summary>
public sealed class RhythmChart : ComponentView
{
    public static readonly DependencyProperty PointsProperty = Property<RhythmChart, IReadOnlyList<DailyRhythmPoint>>(
        nameof(Points), Array.Empty<DailyRhythmPoint>());

    private static readonly ChartSeriesKey ActiveKey = new("rhythm.active", "Active minutes per day", Palette.Activity);

    public RhythmChart() { Refresh(); }

    public IReadOnlyList<DailyRhythmPoint> Points
    {
        get => (IReadOnlyList<DailyRhythmPoint>)GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    protected override UIElement Build()
    {
        var caption = Points.All(point => point.ActiveMinutesPerDay == 0) ? "No activity in this period" : null;
        return ChartLayout.Compose(new RhythmPlot(Points), ChartLayout.ChartHeight, caption, [ActiveKey]);
    }

    private sealed class RhythmPlot(IReadOnlyList<DailyRhythmPoint> points) : ChartPlot
    {
        private const int Hours = 24;

        protected override void OnRender(DrawingContext drawingContext)
        {
            var ticks = ChartLayout.MinuteTicks(points.Select(point => point.ActiveMinutesPerDay).DefaultIfEmpty(0).Max(),
                out var domainMaximum);
            // A mark every three hours, captioned like the day range's axis.
            var marks = Enumerable.Range(0, Hours / 3).Select(index => index * 3)
                .Select(hour => new AxisMark((double)hour / Hours, TrendAxis.HourLabel(DateTime.MinValue.AddHours(hour))))
                .ToList();
            var plot = DrawAxes(drawingContext, ticks, 0, domainMaximum, marks);
            if (plot.Width <= 0 || plot.Height <= 0 || domainMaximum <= 0) return;

            var brush = ThemePalette.Brush(ActiveKey.Color);
            var slot = plot.Width / Hours;
            foreach (var point in points)
            {
                var height = point.ActiveMinutesPerDay / domainMaximum * plot.Height;
                if (height <= 0) continue;
                // Each bar keeps its own slot and narrows by the stacked chart's inset on each side.
                drawingContext.DrawRectangle(brush, null, new Rect(
                    plot.Left + (point.Hour + StackedBarChart.BarInsetShare) * slot, plot.Bottom - height,
                    slot * (1 - 2 * StackedBarChart.BarInsetShare), height));
            }
        }
    }
}
