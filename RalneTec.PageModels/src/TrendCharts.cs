using System;
using System.Collections.Generic;
using System.Linq;
using RalneTec.Algorithm;
using RalneTec.ComponentModels;
using RalneTec.Core;

namespace RalneTec.PageModels;

public static class TrendChartExtensions
{
  public static string Id(this TrendChart chart) => chart.RawValue();

  /// The title the trends page shows for a chart.
  public static string Title(this TrendChart chart) => chart switch
  {
    TrendChart.Mode => "Mode",
    TrendChart.Purpose => "Purpose",
    _ => "Signals",
  };
}

internal static class TrendChartBuckets
{
  /// The height under which no bar may drop: a thin column always shows for the
  /// data it stands for.
  public const double MinimumBarHeight = 0.1;

  /// The height of a Mode bar drawn for a gated mode. A gated-write mode is not
  /// an arousal measurement, so its bar draws at this fixed height.
  public const double GatedModeBarHeight = 0.25;

  /// The minutes the chart reads. The Signals chart keeps every minute; the
  /// Mode bars drop the absent minutes, and the Purpose bars hide away time.
  public static IReadOnlyList<DerivedMinute> RelevantMinutes(
    IReadOnlyList<DerivedMinute> minutes, TrendChart @for) =>
    @for switch
    {
      TrendChart.Mode => minutes.Where(m => m.Mode != Mode.Absent).ToList(),
      TrendChart.Signals => minutes,
      _ => minutes.Where(m => !m.Mode.IsAway()).ToList(),
    };

  /// The trend chart a query yields: the Signals chart's per-meter lines, or
  /// either overlay's stacked bars.
  public static TrendChartContent Content(
    TrendChart @for,
    IReadOnlyList<DerivedMinute> minutes,
    TrendRange range,
    DateInterval period,
    DateTimeOffset now,
    Calendar calendar)
  {
    var relevant = RelevantMinutes(minutes, @for);

    switch (@for)
    {
      case TrendChart.Signals:
        var buckets = TrendsCalculator.MeterBuckets(
          relevant, range, period, now, calendar);
        return new TrendChartContent.Lines(LineSeries(buckets, range, now));
      case TrendChart.Mode:
        var modeBuckets = TrendsCalculator.Buckets(
          relevant, range, period, now, calendar);
        return new TrendChartContent.Bars(ChartBuckets(
          modeBuckets, range, relevant,
          m => new ChartSeriesKey(m.Mode),
          ChartBucket.ByMode));
      default:
        var purposeBuckets = TrendsCalculator.Buckets(
          relevant, range, period, now, calendar);
        return new TrendChartContent.Bars(ChartBuckets(
          purposeBuckets, range, relevant,
          m => new ChartSeriesKey(m.Purpose),
          ChartBucket.ByPurpose));
    }
  }

  /// The overlay's buckets for a chart: the counted bar per bucket for every
  /// range but Hour, whose buckets each draw one segment for the minute that
  /// starts them.
  public static IReadOnlyList<ChartBucket> ChartBuckets(
    IReadOnlyList<TrendBucket> buckets, TrendRange range,
    IReadOnlyList<DerivedMinute> minutes,
    Func<DerivedMinute, ChartSeriesKey> key,
    Func<TrendBucket, ChartBucket> counted)
  {
    // Every range but Hour returns the overlay's own counted bars; only Hour builds one segment
    // per minute below.
    if (range != TrendRange.Hour)
      return buckets.Select(counted).ToList();

    // Keyed by minute start, so a bucket matches only a minute whose start equals its own start
    // exactly. When two minutes share a start, the later one in the list wins.
    var minutesByStart = new Dictionary<DateTimeOffset, DerivedMinute>();
    foreach (var minute in minutes)
      minutesByStart[minute.MinuteStart] = minute;

    return buckets.Select(bucket =>
    {
      // A bucket with no matching minute, or with a zero-height minute, keeps an empty column
      // rather than being dropped, so the column count always equals the bucket count.
      IReadOnlyList<ChartBucketValue> values = Array.Empty<ChartBucketValue>();
      if (minutesByStart.TryGetValue(bucket.Start, out var minute))
      {
        var height = BarHeight(minute);
        // Only an Absent minute yields zero here, because every other mode returns at least
        // MinimumBarHeight.
        if (height > 0)
          values = new[] { new ChartBucketValue(key(minute), height) };
      }
      return new ChartBucket(bucket.Start, bucket.End, values);
    }).ToList();
  }

  /// How tall a minute's Hour-bar segment draws on the shared 0...1 axis: its
  /// score, no amount of which may drop it below a visible sliver, except an
  /// Absent minute, whose bar draws not at all, an Idle minute, which draws the
  /// sliver, and a gated Talking, Watching or Pausing minute, which is not
  /// an arousal measurement - its own bar stops at 0.25.
  public static double BarHeight(DerivedMinute of)
  {
    switch (of.Mode)
    {
      case Mode.Absent:
        return 0;
      case Mode.Pausing:
      case Mode.Talking:
      case Mode.Watching:
        return GatedModeBarHeight;
      case Mode.Idle:
        return MinimumBarHeight;
      default:
        // Intensity is capped at 1 and floored at 0.1: 1.4 draws 1, 0.03 draws 0.1, and a negative
        // score also draws 0.1.
        return Math.Max(Math.Min(of.Intensity, 1), MinimumBarHeight);
    }
  }

  /// The Signals chart: one continuous line per meter across every trend
  /// bucket. The Hour range keeps only the buckets that have ended by now, so
  /// its line has no dip to zero for the still-unfinished hours after. Every
  /// other range keeps each bucket, even a quiet one's whole-zero reading.
  public static IReadOnlyList<ChartLineSeries> LineSeries(
    IReadOnlyList<MeterTrendBucket> buckets,
    TrendRange range,
    DateTimeOffset now)
  {
    // Hour drops buckets that have not ended by now. If now falls inside a bucket, that bucket is
    // left out too, since its End is later than now.
    IReadOnlyList<MeterTrendBucket> plotted =
      range != TrendRange.Hour ? buckets : buckets.Where(b => b.End <= now).ToList();

    // Every Meter value gets a series, even one with no score in any bucket. A missing score reads
    // as 0, so all series have the same points in the same order.
    return Enum.GetValues<Meter>()
      .Select(meter => new ChartLineSeries(
        new ChartSeriesKey(meter),
        plotted.Select(bucket =>
          new ChartLinePoint(bucket.Start, bucket.Scores.GetValueOrDefault(meter)))
        .ToList()))
      .ToList();
  }
}

/// What a trend chart draws: stacked bars, or one line per meter.
public abstract record TrendChartContent
{
  /// <summary>
  /// The private constructor means only the nested Bars and Lines records can derive from this
  /// type.
  /// </summary>
  private TrendChartContent()
  {
  }

  /// The stacked bars, one bucket per column.
  public sealed record Bars(
    IReadOnlyList<ChartBucket> Buckets) : TrendChartContent
  {
    public bool Equals(Bars? other) =>
      other is not null && Buckets.SequenceEqual(other.Buckets);

    /// <summary>
    /// The hash uses only the count, which stays consistent with the sequence equality above, since
    /// equal sequences have equal counts.
    /// </summary>
    public override int GetHashCode() => Buckets.Count;
  }

  /// One continuous line per meter across every trend bucket.
  public sealed record Lines(
    IReadOnlyList<ChartLineSeries> Series) : TrendChartContent
  {
    public bool Equals(Lines? other) =>
      other is not null && Series.SequenceEqual(other.Series);

    /// <summary>
    /// Same count-only hash as Bars, matching the sequence equality in Equals.
    /// </summary>
    public override int GetHashCode() => Series.Count;
  }
}

/// A trend chart's state for the trends page: its range, the offset of the
/// viewed window and its label, the bucketed content to draw, and whether it is
/// still loading.
public sealed record TrendChartState(
  TrendRange Range,
  int PeriodOffset,
  DateInterval Period,
  string PeriodLabel,
  TrendChartContent Content,
  bool IsLoading)
{
  /// Whether a later window than the viewed one exists: only while
  /// PeriodOffset steps into earlier ones.
  public bool CanGoForward => PeriodOffset < 0;
}

internal static class TrendPeriods
{
  /// The window a trend query covers at offset whole periods out: offset 0 is
  /// the live window, -1 the one before it.
  public static DateInterval Period(
    TrendRange @for, int offset, DateTimeOffset now, Calendar calendar)
  {
    var latest = TrendsCalculator.Period(@for, now, calendar);
    if (offset == 0)
      return latest;
    // Steps back offset whole periods from the live window's start; -2 on Month moves two months
    // earlier. The result is re-snapped through TrendsCalculator.Period, so the window keeps that
    // range's usual bounds.
    var start = calendar.Date(@for.PeriodComponent(), offset, latest.Start);
    // If the calendar can't produce the stepped date, the live window is shown instead.
    return start is { } d
      ? TrendsCalculator.Period(@for, d, calendar)
      : latest;
  }

  /// Every calendar day a period covers, from its own start day up to (not
  /// including) its end.
  public static IReadOnlyList<DateTimeOffset> DayStarts(
    DateInterval @in, Calendar calendar)
  {
    var starts = new List<DateTimeOffset>();
    // Starts at the start of the first day, so a window opening mid-day still lists that day.
    var day = calendar.StartOfDay(@in.Start);
    while (day < @in.End)
    {
      starts.Add(day);
      // If the calendar can't add a day, the loop stops and returns the days gathered so far,
      // rather than looping on the same day.
      if (calendar.Date(Calendar.Component.Day, 1, day) is not { } next)
        break;
      day = next;
    }
    return starts;
  }

  /// The label a trend page's period picker shows: the hour span for the Hour
  /// range, "Today"/"This week"/"This month" for the live offset,
  /// "Yesterday"/"Last week"/"Last month" one back, and the dates of the
  /// window when stepped further out.
  public static string Label(
    TrendRange @for, int offset, DateInterval period,
    DateTimeOffset now, Calendar calendar)
  {
    var format = new DateFormats(calendar.TimeZone);
    switch (@for)
    {
      case TrendRange.Hour:
      {
        var hours = format.Hour(period.Start) + " – " + format.Hour(period.End);
        // The date is prefixed only when the window's start falls on a different day from now.
        return calendar.IsDate(period.Start, now)
          ? hours
          : format.MonthDay(period.Start) + ", " + hours;
      }
      case TrendRange.Day:
        return offset switch
        {
          -1 => "Yesterday",
          0 => "Today",
          _ => format.WeekdayMonthDay(period.Start),
        };
      case TrendRange.Week:
        return offset switch
        {
          -1 => "Last week",
          0 => "This week",
          _ => format.MonthDay(period.Start) + " – "
               + format.MonthDay(period.End.AddingTimeInterval(-1)),
        };
      case TrendRange.Year:
        return offset switch
        {
          -1 => "Last year",
          0 => "This year",
          _ => calendar.GetComponent(Calendar.Component.Year, period.Start)
                 .ToString(System.Globalization.CultureInfo.InvariantCulture),
        };
      default:
        return offset switch
        {
          -1 => "Last month",
          0 => "This month",
          _ => format.MonthYear(period.Start),
        };
    }
  }
}
