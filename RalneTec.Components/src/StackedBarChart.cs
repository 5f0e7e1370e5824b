/*
 * Draws a stacked bar chart. Build picks a caption, with loading taking priority over empty. It
 * gathers legend keys from every bucket value and hands a BarPlot to ChartLayout.Compose.
 * BarPlot's OnRender chooses the vertical scale, draws the axes through DrawAxes, then maps each
 * bucket's time span to x and its running totals to y. Each bar's segments are plain rectangles
 * stacked bottom-up in the order of the bucket's values, and a clip with rounded top corners
 * shapes the whole stack.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using RalneTec.ComponentModels;
using RalneTec.Core;

namespace RalneTec.Components;

// Canvas plot with one rounded bar per bucket, stacked segment by segment.
public sealed class StackedBarChart : ComponentView
{
  public static readonly DependencyProperty BucketsProperty = Property<StackedBarChart, IReadOnlyList<ChartBucket>>(nameof(Buckets), Array.Empty<ChartBucket>());

  public static readonly DependencyProperty PeriodProperty = Property<StackedBarChart, DateInterval?>(nameof(Period));

  public static readonly DependencyProperty RangeProperty = Property<StackedBarChart, TrendRange>(nameof(Range), TrendRange.Week);

  public static readonly DependencyProperty IsLoadingProperty = Property<StackedBarChart, bool>(nameof(IsLoading));

  /// <summary>Each bar keeps its own non-overlapping slot; only the bar
  /// itself narrows, by this share of the slot on each side.</summary>
  public const double BarInsetShare = 0.04;

  public const double BarCornerRadius = 4;

  /// <summary>
  /// Builds content from the property defaults: no buckets, no period, week range and not loading.
  /// </summary>
  public StackedBarChart() { Refresh(); }

  public StackedBarChart(
    IReadOnlyList<ChartBucket> buckets,
    DateInterval period,
    TrendRange range,
    bool isLoading = false)
  {
    Buckets = buckets;
    Period = period;
    Range = range;
    IsLoading = isLoading;
    // Refresh runs after all four assignments so the first build sees every passed value.
    Refresh();
  }

  public IReadOnlyList<ChartBucket> Buckets
  {
    get => (IReadOnlyList<ChartBucket>) GetValue(BucketsProperty);
    set => SetValue(BucketsProperty, value);
  }

  public DateInterval? Period
  {
    get => (DateInterval?) GetValue(PeriodProperty);
    set => SetValue(PeriodProperty, value);
  }

  public TrendRange Range
  {
    get => (TrendRange) GetValue(RangeProperty);
    set => SetValue(RangeProperty, value);
  }

  public bool IsLoading
  {
    get => (bool) GetValue(IsLoadingProperty);
    set => SetValue(IsLoadingProperty, value);
  }

  protected override UIElement Build()
  {
    // A zero total covers both an empty bucket list and buckets whose amounts are all zero.
    // IsLoading wins over it, and null means no caption is shown.
    string? caption = IsLoading ? "Loading…"
      : Buckets.Sum(bucket => bucket.TotalAmount) == 0 ? "No activity in this period" : null;

    IEnumerable<ChartSeriesKey> legendKeys = ChartLayout.DistinctKeys(
      Buckets.SelectMany(bucket => bucket.Values).Select(value => value.Key));

    // Without a period, the plot gets no buckets and a one-hour window starting at the Unix epoch,
    // so the time span stays positive in FractionX.
    BarPlot plot = (Period is { } period)
      ? new(Buckets, period.Start, period.End, Range)
      : new(Array.Empty<ChartBucket>(), DateTimeOffset.UnixEpoch, DateTimeOffset.UnixEpoch.AddHours(1), Range);

    return ChartLayout.Compose(plot, ChartLayout.ChartHeight, caption, legendKeys);
  }

  /// <summary>
  /// The primary-constructor parameters are captured and read on every render; the plot holds no
  /// other per-instance state.
  /// </summary>
  private sealed class BarPlot(
    IReadOnlyList<ChartBucket> buckets,
    DateTimeOffset start,
    DateTimeOffset end,
    TrendRange range) : ChartPlot
  {
    private static readonly NumberFormatInfo PercentFormat = PercentFormatInfo();

    private static NumberFormatInfo PercentFormatInfo()
    {
      NumberFormatInfo format = (NumberFormatInfo) CultureInfo.CurrentCulture.NumberFormat.Clone();
      // No space: "25%" rather than "25 %".
      format.PercentPositivePattern = 1;
      return format;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      double domainMaximum;
      IReadOnlyList<AxisTick> domainTicks;

      // Hour bars are per-minute heights 0…1, so their amounts are expected against a fixed
      // maximum of 1.
      if (range == TrendRange.Hour)
      {
        // Each bar is a minute's height 0…1: 0–100 %, and always the
        // same five ticks (0, 25, 50, 75, 100).
        domainMaximum = 1;
        var shareTicks = new List<AxisTick>();
        // With the no-space pattern, these render as 0%, 25%, 50%, 75% and 100% in the current
        // culture's digits.
        shareTicks.AddRange(new[] {0.0, 0.25, 0.5, 0.75, 1.0}.Select(value =>
          new AxisTick(value, value.ToString("P0", PercentFormat))));
        domainTicks = shareTicks;
      }
      else
      {
        // DefaultIfEmpty(0) keeps Max from throwing on an empty bucket list. MinuteTicks returns
        // the ticks and sets domainMaximum through its out parameter.
        domainTicks = ChartLayout.MinuteTicks(buckets.Select(bucket => bucket.TotalAmount).DefaultIfEmpty(0).Max(), out domainMaximum);
      }

      double duration = (end - start).TotalSeconds;
      // A zero or negative span maps every date to the left edge instead of dividing by zero.
      double FractionX(DateTimeOffset date) =>
        duration > 0 ? (date - start).TotalSeconds / duration : 0;

      List<AxisMark> marks = TrendAxis.Marks(range, start, end).Select(mark =>
        new AxisMark(FractionX(mark), TrendAxis.Label(mark, range))).ToList();

      Rect plot = DrawAxes(drawingContext, domainTicks, 0, domainMaximum, marks);
      // Stops before Y would divide by a zero domainMaximum, and also when the axes leave no room
      // to draw.
      if (plot.Width <= 0 || plot.Height <= 0 || domainMaximum <= 0) return;

      double X(DateTimeOffset date) => plot.Left + FractionX(date) * plot.Width;
      // Measures amounts upward from the plot bottom. For example, with Bottom 200, Height 120 and
      // domainMaximum 60, amount 30 lands at 200 − 30/60 × 120 = 140.
      double Y(double amount) => plot.Bottom - amount / domainMaximum * plot.Height;

      foreach (ChartBucket bucket in buckets)
      {
        // Every bar keeps its own slot; only the bar narrows.
        TimeSpan inset = TimeSpan.FromSeconds((bucket.End - bucket.Start).TotalSeconds * BarInsetShare);
        double left = X(bucket.Start + inset);
        double right = X(bucket.End - inset);
        double barTop = Y(bucket.TotalAmount);
        // Skips buckets whose trimmed span has no width, and bars whose total is zero or less and
        // would reach no higher than the baseline.
        if (right <= left || barTop >= plot.Bottom) continue;

        // Stack clipped to a rounded rect: only the top corners get
        // rounded.
        drawingContext.PushClip(RoundedTop(new Rect(left, barTop, right - left, plot.Bottom - barTop)));
        double runningTotal = 0;
        foreach (ChartBucketValue value in bucket.Values)
        {
          // Each segment spans from Y of the total before it to Y of the total including it. With
          // the numbers above, amounts 30 then 15 give rectangles covering 140–200 and 110–140.
          // Math.Max stops a negative amount from producing a negative height, which Rect rejects
          // with an exception.
          double segmentTop = Y(runningTotal + value.Amount);
          drawingContext.DrawRectangle(
            ThemePalette.Brush(value.Key.Color),
            null,
            new Rect(left, segmentTop, right - left, Math.Max(0, Y(runningTotal) - segmentTop)));
          runningTotal += value.Amount;
        }
        // Pop undoes this bar's PushClip so the next bar is not clipped to its shape; each push is
        // matched within the same loop pass.
        drawingContext.Pop();
      }
    }

    private static StreamGeometry RoundedTop(Rect bar)
    {
      // The radius is capped at half the width and at the full height so both arcs fit. For
      // example, a bar 6 wide and 3 high gets radius 3 instead of 4.
      double radius = Math.Min(StackedBarChart.BarCornerRadius, Math.Min(bar.Width / 2, bar.Height));
      var geometry = new StreamGeometry();
      using (StreamGeometryContext context = geometry.Open())
      {
        // Traces from bottom-left up the left side, round the top-left corner, across the top,
        // round the top-right corner and down the right side. Closing the figure supplies the
        // bottom edge, and marking it filled lets it serve as a clip area.
        context.BeginFigure(new Point(bar.Left, bar.Bottom), true, true);
        context.LineTo(new Point(bar.Left, bar.Top + radius), false, false);
        context.ArcTo(new Point(bar.Left + radius, bar.Top), new Size(radius, radius), 0, false, SweepDirection.Clockwise, false, false);
        context.LineTo(new Point(bar.Right - radius, bar.Top), false, false);
        context.ArcTo(new Point(bar.Right, bar.Top + radius), new Size(radius, radius), 0, false, SweepDirection.Clockwise, false, false);
        context.LineTo(new Point(bar.Right, bar.Bottom), false, false);
      }
      geometry.Freeze();
      return geometry;
    }
  }
}
