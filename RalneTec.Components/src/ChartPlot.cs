using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using RalneTec.ComponentModels;
using RalneTec.Components;

namespace RalneTec.Components;

/// <summary>A Y-axis tick: the value it sits at and its label.</summary>
internal readonly record struct AxisTick(double Value, string Label);

/// <summary>An X-axis mark: its share of the plot's width and its label.</summary>
internal readonly record struct AxisMark(double Share, string Label);

/// <summary>A chart's drawing surface: it draws its axes and their labels, and redraws whenever the theme
/// changes.</summary>
internal abstract class ChartPlot : FrameworkElement
{
    private const double LabelSize = 11, LabelGap = 6, TickLength = 4;

    /// <summary>
    /// Any theme change invalidates the drawing, so colours are re-read on the next render.
    /// </summary>
    protected ChartPlot() => ThemePalette.Track(this, InvalidateVisual);

    /// <summary>A label in the chart's own type. DrawText has no ambient font, so every label is built explicitly
    /// from the app's face and the window's DPI - otherwise it renders tiny on high-DPI displays.</summary>
    protected FormattedText Text(string text) =>
        new(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            new Typeface(TextElement.GetFontFamily(this), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
            LabelSize, ThemePalette.Brush(PaletteColor.SecondaryLabel),
            VisualTreeHelper.GetDpi(this).PixelsPerDip);

    /// <summary>Draws both rails, and reserves room for them: Y-axis labels along the right edge, with the tick
    /// lines running to them, and X-axis marks along the bottom. Returns the area a plot then draws into.</summary>
    protected Rect DrawAxes(DrawingContext drawingContext, IReadOnlyList<AxisTick> yTicks, double yMinimum,
        double yMaximum, IReadOnlyList<AxisMark> xMarks)
    {
        var yLabels = yTicks.Select(tick => Text(tick.Label)).ToList();
        // One label height sets both the top inset, half a label so the top tick's label is not
        // clipped, and the bottom rail.
        var labelHeight = Text("0").Height;
        var widestLabel = yLabels.Count == 0 ? 0 : yLabels.Max(label => label.Width);
        // With no Y ticks nothing is reserved on the right, and the plot takes the full width.
        var labelsWidth = yLabels.Count == 0 ? 0 : widestLabel + LabelGap;
        var bottomInset = TickLength + 2 + labelHeight;
        // Clamped at zero so a control smaller than its labels yields an empty plot rather than a
        // negative size.
        var plot = new Rect(0, labelHeight / 2, Math.Max(0, RenderSize.Width - labelsWidth),
            Math.Max(0, RenderSize.Height - labelHeight / 2 - bottomInset));

        var axisPen = new Pen(ThemePalette.Brush(PaletteColor.Separator), 1);
        var range = yMaximum - yMinimum;
        for (var index = 0; index < yTicks.Count; index++)
        {
            // A zero or negative range puts every tick on the bottom line instead of dividing by
            // zero.
            var y = Snap(plot.Bottom - (range > 0 ? (yTicks[index].Value - yMinimum) / range : 0) * plot.Height);
            drawingContext.DrawLine(axisPen, new Point(plot.Left, y), new Point(plot.Right, y));
            drawingContext.DrawText(yLabels[index], new Point(plot.Right + LabelGap,
                y - yLabels[index].Height / 2));
        }
        foreach (var (share, label) in xMarks)
        {
            var x = Snap(plot.Left + share * plot.Width);
            drawingContext.DrawLine(axisPen, new Point(x, plot.Top), new Point(x, plot.Bottom + TickLength));
            var caption = Text(label);
            // A mark's label is dropped when it would run past the plot's right edge into the Y
            // labels.
            if (x + 2 + caption.Width <= plot.Right)
            {
                drawingContext.DrawText(caption, new Point(x + 2, plot.Bottom + TickLength + 2));
            }
        }
        return plot;
    }

    /// <summary>Lands a value on the half-pixel grid, so a thin line rests on one pixel rather than blurring
    /// across two.</summary>
    protected static double Snap(double value) => Math.Floor(value) + 0.5;

    /// <summary>The space reserved below the plot: the ticks and their labels.</summary>
    protected double PlotBottomInset => Text("0").Height + TickLength + 2;
}
