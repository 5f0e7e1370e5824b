/*
 * WPF input, disclosure and chart controls. TextArea, EmailField and CheckboxToggle mirror an
 * inner control's state into a dependency property that binds two-way by default. Each property
 * change callback pushes the new value back into the inner control only when it differs, then
 * raises the control's event, so typing and assignment meet in one path. DisclosedText puts
 * read-only monospace text inside a collapsed expander. LineChart rebuilds its status, legend and
 * a nested plot from its properties; the plot maps dates to a fraction of the period and values to
 * a fraction of ValueRange, and draws monotone cubic curves through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RalneTec.ComponentModels;
using RalneTec.Core;

namespace RalneTec.Components;

/// <summary>
/// A multi-line plain text input with a fixed height, an automation name taken from the
/// prompt and, while empty, a secondary placeholder. Output is the plain
/// <see cref="Text"/> string; replacement updates the editor and raise
/// <see cref="TextChanged"/>.
/// </summary>
public sealed class TextArea : Decorator
{
    /// <summary>
    /// Applied as the editor's fixed Height, not as a lower limit.
    /// </summary>
    public const double MinimumHeight = 140;

    /// <summary>
    /// Defaults to the empty string and binds two-way by default, so a binding on Text receives
    /// what the user types without setting a binding mode.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(TextArea),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

    private readonly TextBox textBox;
    private readonly TextBlock hint;

    public TextArea() : this(string.Empty, string.Empty) {}

    public TextArea(string text, string prompt)
    {
        textBox = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            VerticalContentAlignment = VerticalAlignment.Top,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Height = MinimumHeight };
        // The hint shares the Grid cell with the editor; with IsHitTestVisible off, clicks on it
        // reach the editor underneath.
        hint = TextStyles.Foreground(new TextBlock { IsHitTestVisible = false, VerticalAlignment = VerticalAlignment.Top,
            TextWrapping = TextWrapping.Wrap }, PaletteColor.SecondaryLabel);
        ThemePalette.Install();
        // Keeps the placeholder at the editor's font size even when a style or the user changes
        // it.
        hint.SetBinding(TextBlock.FontSizeProperty, new System.Windows.Data.Binding(nameof(TextBox.FontSize)) { Source = textBox });
        // Each edit copies the editor's text into Text. The callback then finds the editor already
        // equal and does not set it again, so there is no loop, but TextChanged is still raised.
        textBox.TextChanged += (_, _) => { Text = textBox.Text; UpdateHint(); };
        // Runs on Loaded because the editor's padding and border are only final once its style has
        // been applied; the offset lines the hint up with where typed text starts.
        textBox.Loaded += (_, _) => hint.Margin = new Thickness(
            textBox.Padding.Left + textBox.BorderThickness.Left + 2,
            textBox.Padding.Top + textBox.BorderThickness.Top,
            textBox.Padding.Right + textBox.BorderThickness.Right, 0);
        // The hint is added after the editor, so it is drawn above it.
        Child = new Grid { Children = { textBox, hint } };
        // Prompt sets both the hint text and the editor's automation name.
        Prompt = prompt;
        Text = text;
        // With empty initial text Text keeps its default, so no callback or editor event fires;
        // this call sets the hint's visibility for that case.
        UpdateHint();
    }

    /// <summary>
    /// Raised from the property callback, so both typing and code that assigns Text or a binding
    /// raise it, once per change of the property value.
    /// </summary>
    public event System.EventHandler<string>? TextChanged;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Prompt
    {
        get => hint.Text;
        set { hint.Text = value; System.Windows.Automation.AutomationProperties.SetName(textBox, value); }
    }

    /// <summary>
    /// Reads the editor rather than Text, so the hint follows what is actually displayed.
    /// </summary>
    private void UpdateHint() => hint.Visibility = textBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

    private static void OnTextChanged(DependencyObject element, DependencyPropertyChangedEventArgs arguments)
    {
        var component = (TextArea)element;
        // A null Text reaches the editor and the event as the empty string, although the property
        // itself holds null.
        var text = (string)arguments.NewValue ?? string.Empty;
        // The comparison stops a programmatic value from being written back over identical editor
        // text, which would replace the text and move the caret.
        if (component.textBox.Text != text) component.textBox.Text = text;
        component.TextChanged?.Invoke(component, text);
    }
}

/// <summary>
/// A single-line e-mail input with a vertically centered editor, an automation name taken
/// from the prompt and a placeholder shown through <see cref="Placeholder"/>.
/// </summary>
public sealed class EmailField : Decorator
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(EmailField),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

    private readonly TextBox textBox;
    private readonly Grid placeholderHost;

    public EmailField() : this(string.Empty, string.Empty) {}

    public EmailField(string text, string prompt)
    {
        // Single-line editor: AcceptsReturn keeps its default, so Enter adds no line break.
        textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        ThemePalette.Install();
        System.Windows.Automation.AutomationProperties.SetName(textBox, prompt);
        textBox.TextChanged += (_, _) => Text = textBox.Text;
        // The returned Grid is the control's only child; Prompt below expects the placeholder
        // TextBlock at index 1 of its children.
        placeholderHost = Placeholder.Wrap(textBox, prompt, true);
        Child = placeholderHost;
        // Set last so a non-empty initial value goes through the callback into the editor.
        Text = text;
    }

    public event System.EventHandler<string>? TextChanged;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Prompt
    {
        get => System.Windows.Automation.AutomationProperties.GetName(textBox);
        set
        {
            System.Windows.Automation.AutomationProperties.SetName(textBox, value);
            // If the second child is not a TextBlock, only the automation name changes.
            if (placeholderHost.Children[1] is TextBlock placeholder) placeholder.Text = value;
        }
    }

    private static void OnTextChanged(DependencyObject element, DependencyPropertyChangedEventArgs arguments)
    {
        var component = (EmailField)element;
        var text = (string)arguments.NewValue ?? string.Empty;
        if (component.textBox.Text != text) component.textBox.Text = text;
        component.TextChanged?.Invoke(component, text);
    }
}

/// <summary>
/// A themed checkbox whose checked state is mirrored into <see cref="IsOn"/>, raising
/// <see cref="IsOnChanged"/> on every change.
/// </summary>
public sealed class CheckboxToggle : CheckBox
{
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
        nameof(IsOn), typeof(bool), typeof(CheckboxToggle),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOnChanged));

    public CheckboxToggle() : this(string.Empty, false) {}

    public CheckboxToggle(string title, bool isOn)
    {
        ThemePalette.Install();
        // An implicit style is keyed by its exact type, so a derived class would otherwise miss
        // the themed CheckBox style; this points the style at the resource keyed by CheckBox.
        SetResourceReference(StyleProperty, typeof(CheckBox));
        // IsChecked is set directly because IsOn = false equals the default and fires no callback,
        // which would leave the box unsynced.
        Content = title; IsOn = isOn; IsChecked = isOn;
        // An indeterminate (null) IsChecked raises neither Checked nor Unchecked, so IsOn keeps
        // its last value.
        Checked += (_, _) => IsOn = true; Unchecked += (_, _) => IsOn = false;
    }

    public event System.EventHandler<bool>? IsOnChanged;

    /// <summary>
    /// Content that is not a string, such as a UI element, reads back as empty.
    /// </summary>
    public string Title { get => Content as string ?? string.Empty; set => Content = value; }

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    private static void OnIsOnChanged(DependencyObject element, DependencyPropertyChangedEventArgs arguments)
    {
        var component = (CheckboxToggle)element;
        var value = (bool)arguments.NewValue;
        // IsChecked is a nullable bool, so a null state also counts as different and is replaced
        // with the new value.
        if (component.IsChecked != value) component.IsChecked = value;
        component.IsOnChanged?.Invoke(component, value);
    }
}

/// <summary>
/// A disclosed read-only monospace text block: a collapsed expander with a secondary
/// caption header that expands to a selectable monospace region.
/// </summary>
public sealed class DisclosedText : Expander
{
    /// <summary>
    /// Used for the rounded corners of the text region.
    /// </summary>
    public const double CornerRadius = 6;
    /// <summary>
    /// Used as both the padding inside the region and, less 2, its top margin. With 8 that gives
    /// padding 8 and a gap of 6 under the header.
    /// </summary>
    public const double Inset = 8;

    private readonly TextBlock titleText;
    private readonly TextBox textBox;

    public DisclosedText() : this(string.Empty, string.Empty) {}

    public DisclosedText(string title, string text)
    {
        titleText = TextStyles.SecondaryCaptionStyle(new TextBlock());
        textBox = new TextBox { IsReadOnly = true, IsReadOnlyCaretVisible = false, TextWrapping = TextWrapping.Wrap,
            FontFamily = TextStyles.MonospacedFontFamily };
        ThemePalette.Install();
        SetResourceReference(StyleProperty, typeof(Expander));
        // Looks up the plain text box style by key, so the editor follows theme changes to that
        // resource.
        textBox.SetResourceReference(StyleProperty, "PlainTextBoxStyle");
        TextStyles.Foreground(TextStyles.Font(textBox, TextStyle.Caption), PaletteColor.Label);
        System.Windows.Automation.AutomationProperties.SetName(textBox, title);
        var region = new Border { CornerRadius = new System.Windows.CornerRadius(CornerRadius),
            Padding = new Thickness(Inset), Margin = new Thickness(0, Inset - 2, 0, 0), Child = textBox };
        // The background brush comes from the palette rather than being fixed, so it follows the
        // active theme.
        ThemePalette.SetPaletteBrush(region, Border.BackgroundProperty, PaletteColor.QuaternaryFill);
        Header = titleText; Content = region; IsExpanded = false;
        Title = title; Text = text;
    }

    public string Title { get => titleText.Text; set => titleText.Text = value; }

    public string Text
    {
        get => textBox.Text;
        // Skips assigning an identical string, which would otherwise replace the text and reset
        // any selection.
        set { if (textBox.Text != value) textBox.Text = value; }
    }
}

/// <summary>
/// A multi-colored line plot over <see cref="ChartLineSeries"/> with monotone curves and
/// point markers in each series' color. Rendering depends only on size, properties, and
/// theme resources.
/// </summary>
public sealed class LineChart : ComponentView
{
    public static readonly DependencyProperty SeriesProperty = Property<LineChart, IReadOnlyList<ChartLineSeries>>(
        nameof(Series), Array.Empty<ChartLineSeries>());

    public static readonly DependencyProperty PeriodProperty = Property<LineChart, DateInterval?>(
        nameof(Period), null);

    public static readonly DependencyProperty RangeProperty = Property<LineChart, TrendRange>(nameof(Range), TrendRange.Week);

    public static readonly DependencyProperty ValueRangeProperty = Property<LineChart, ClosedRange<double>>(
        nameof(ValueRange), new ClosedRange<double>(0, 10));

    public static readonly DependencyProperty IsLoadingProperty = Property<LineChart, bool>(nameof(IsLoading), false);

    public const double LineWidth = 2;
    public const double PointSize = 20;
    public const double LineOpacity = 0.9;
    public const int YAxisMarkCount = 5;

    public LineChart() => Refresh();

    public LineChart(IReadOnlyList<ChartLineSeries> series, DateInterval period, TrendRange range, ClosedRange<double> valueRange, bool isLoading = false)
    {
        Series = series;
        Period = period;
        Range = range;
        ValueRange = valueRange;
        IsLoading = isLoading;
        Refresh();
    }

    public IReadOnlyList<ChartLineSeries> Series
    {
        get => (IReadOnlyList<ChartLineSeries>)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public DateInterval? Period
    {
        get => (DateInterval?)GetValue(PeriodProperty);
        set => SetValue(PeriodProperty, value);
    }

    public TrendRange Range
    {
        get => (TrendRange)GetValue(RangeProperty);
        set => SetValue(RangeProperty, value);
    }

    public ClosedRange<double> ValueRange
    {
        get => (ClosedRange<double>)GetValue(ValueRangeProperty);
        set => SetValue(ValueRangeProperty, value);
    }

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }

    protected override UIElement Build()
    {
        // Loading wins over the empty notice. All is true on an empty sequence, so no series, or
        // only points with value 0, both show "No activity in this period"; otherwise status is
        // null.
        var status = IsLoading ? "Loading…" :
            Series.SelectMany(line => line.Points).All(point => point.Value == 0) ? "No activity in this period" : null;
        var legend = ChartLayout.DistinctKeys(Series.Select(line => line.Key));
        DateTimeOffset start, end;
        // Without a period, a one-hour window from the Unix epoch keeps the time span above zero
        // so the axes can still be laid out.
        if (Period is { } period) (start, end) = (period.Start, period.End);
        else (start, end) = (DateTimeOffset.UnixEpoch, DateTimeOffset.UnixEpoch.AddHours(1));
        return ChartLayout.Compose(new LinePlot(Series, start, end, Range, ValueRange),
            ChartLayout.ChartHeight, status, legend);
    }

    /// <summary>
    /// Holds the values passed in from Build, so it draws that snapshot; later property changes
    /// take effect only through a new plot.
    /// </summary>
    private sealed class LinePlot : ChartPlot
    {
        private readonly IReadOnlyList<ChartLineSeries> series;
        private readonly DateTimeOffset start;
        private readonly DateTimeOffset end;
        private readonly TrendRange range;
        private readonly ClosedRange<double> valueRange;

        public LinePlot(IReadOnlyList<ChartLineSeries> series, DateTimeOffset start, DateTimeOffset end,
            TrendRange range, ClosedRange<double> valueRange)
        {
            this.series = series;
            this.start = start;
            this.end = end;
            this.range = range;
            this.valueRange = valueRange;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var span = valueRange.UpperBound - valueRange.LowerBound;

            // Spreads about YAxisMarkCount ticks over whole-number steps of at least 1. For 0..10
            // the step is 2, giving ticks 0, 2, 4, 6, 8, 10; for 0..3, 0.6 rounds up to 1, giving
            // 0, 1, 2, 3.
            var step = Math.Max(1, Math.Ceiling(span / YAxisMarkCount));
            var ticks = new List<AxisTick>();
            // Starts at the first multiple of step at or above the lower bound, and the step/1000
            // slack keeps the upper bound despite floating-point drift. For -7..13 the step is 4,
            // so the ticks are -4, 0, 4, 8, 12.
            for (var value = Math.Ceiling(valueRange.LowerBound / step) * step;
                 value <= valueRange.UpperBound + step / 1000;
                 value += step)
            {
                // Labels are whole numbers formatted for the current culture.
                ticks.Add(new AxisTick(value, value.ToString("0", System.Globalization.CultureInfo.CurrentCulture)));
            }

            var duration = (end - start).TotalSeconds;
            // Maps a date to its fraction of the period: 6 hours into a 24-hour period gives 0.25.
            // Dates outside the period fall outside 0..1, and a zero-length period sends every
            // date to 0.
            double Unit(DateTimeOffset date) => duration > 0 ? (date - start).TotalSeconds / duration : 0;
            var marks = TrendAxis.Marks(range, start, end).Select(mark => new AxisMark(Unit(mark), TrendAxis.Label(mark, range))).ToList();
            var plot = DrawAxes(drawingContext, ticks, valueRange.LowerBound, valueRange.UpperBound, marks);

            // Returns only after the axes are drawn, so an empty area or a flat value range still
            // shows axes. The span check also guards the division inside Point.
            if (plot.Width <= 0 || plot.Height <= 0 || span <= 0) return;

            // Gives each marker an area of PointSize: sqrt(20/π) ≈ 2.52.
            var dotRadius = Math.Sqrt(PointSize / Math.PI);
            // Widens the clip by a marker radius plus one so markers on the plot edge stay whole,
            // while points far outside the period are cut off.
            var clip = plot; clip.Inflate(dotRadius + 1, dotRadius + 1);
            drawingContext.PushClip(new RectangleGeometry(clip));

            // Screen Y grows downward, so values are measured up from the bottom. With range 0..10
            // and a height of 200, value 5 sits 100 above the bottom.
            Point Point(ChartLinePoint point) => new(
                plot.Left + Unit(point.Date) * plot.Width,
                plot.Bottom - (point.Value - valueRange.LowerBound) / span * plot.Height);

            // Drawn in reverse so the first series is painted last and ends up on top.
            foreach (var line in series.Reverse())
            {
                // Sorting by date keeps X non-decreasing, which the monotone curve relies on.
                var points = line.Points.OrderBy(point => point.Date).Select(Point).ToList();
                var brush = ThemePalette.Brush(line.Key.Color);
                // Each opacity push is paired with the Pop after the markers; the final Pop
                // removes the clip.
                drawingContext.PushOpacity(LineOpacity);
                // A lone point has no segment, so it gets only its marker.
                if (points.Count > 1)
                {
                    var pen = new Pen(brush, LineWidth) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
                    drawingContext.DrawGeometry(null, pen, MonotoneCurve(points));
                }
                foreach (var point in points)
                {
                    drawingContext.DrawEllipse(brush, null, point, dotRadius, dotRadius);
                }
                drawingContext.Pop();
            }

            drawingContext.Pop();
        }

        private static StreamGeometry MonotoneCurve(IReadOnlyList<Point> points)
        {
            var count = points.Count;
            var tangents = new double[count];
            // Secant i is the slope of segment i; a zero-width segment counts as flat.
            var secants = new double[count - 1];
            for (var index = 0; index < count - 1; index++)
            {
                var step = points[index + 1].X - points[index].X;
                secants[index] = step != 0 ? (points[index + 1].Y - points[index].Y) / step : 0;
            }

            for (var index = 1; index < count - 1; index++)
            {
                var before = points[index].X - points[index - 1].X;
                var after = points[index + 1].X - points[index].X;
                var left = secants[index - 1];
                var right = secants[index];
                var middle = before + after != 0 ? (left * after + right * before) / (before + after) : 0;
                // When the neighbouring slopes differ in sign, the signs cancel and the tangent is
                // 0, so the curve does not overshoot at a peak. Otherwise it takes the smaller of
                // both slopes and half the weighted slope. For (0,0),(1,1),(2,3): secants 1 and 2,
                // middle 1.5, so the tangent is 2·min(1, 0.75) = 1.5.
                tangents[index] = (Math.Sign(left) + Math.Sign(right)) *
                    Math.Min(Math.Min(Math.Abs(left), Math.Abs(right)), 0.5 * Math.Abs(middle));
            }

            // With exactly two points the neighbour is the secant itself, so (3s − s)/2 = s and
            // the curve is a straight segment. In the example above, the first tangent is (3·1 −
            // 1.5)/2 = 0.75 and the last is (3·2 − 1.5)/2 = 2.25.
            tangents[0] = EndTangent(points[0], points[1], tangents.Length > 2 ? tangents[1] : secants[0], secants[0]);
            tangents[count - 1] = EndTangent(points[count - 2], points[count - 1], count > 2 ? tangents[count - 2] : secants[0], secants[count - 2]);

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                // An open, unfilled figure, so only the stroke is drawn.
                context.BeginFigure(points[0], false, false);
                for (var index = 0; index < count - 1; index++)
                {
                    var from = points[index];
                    var to = points[index + 1];
                    // Puts the control points a third of the way along each segment, following the
                    // end tangents; this turns Hermite tangents into cubic Bezier segments.
                    var third = (to.X - from.X) / 3;
                    context.BezierTo(
                        new Point(from.X + third, from.Y + third * tangents[index]),
                        new Point(to.X - third, to.Y - third * tangents[index + 1]),
                        to, true, true);
                }
            }

            // Freezing makes the geometry immutable, so WPF does not track changes to it while
            // rendering.
            geometry.Freeze();
            return geometry;
        }

        private static double EndTangent(Point from, Point to, double neighborTangent, double secant)
        {
            // A zero-width end segment has no usable slope, so the end takes its neighbour's
            // tangent.
            if (to.X - from.X == 0) return neighborTangent;
            return (3 * secant - neighborTangent) / 2;
        }
    }
}
