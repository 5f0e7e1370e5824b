/*
 * Builds the pieces that charts share: minute-based Y-axis ticks and a fixed-height composition of
 * a plot with a legend beneath it. MinuteTicks picks a round step, from which it derives the
 * domain maximum that a plot scales against. Compose stacks the plot, an optional centred overlay
 * caption and the legend. DistinctKeys filters repeated series before they reach that legend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using RalneTec.ComponentModels;
using RalneTec.Components;

namespace RalneTec.Components;

/// <summary>One height for every chart, and the swatch-and-label legend they share.</summary>
internal static class ChartLayout
{
    public const double ChartHeight = 180;

    /// <summary>Round ticks covering <paramref name="maximum"/>, and the domain's own maximum. An empty range
    /// spans an hour.</summary>
    public static IReadOnlyList<AxisTick> MinuteTicks(double maximum, out double domainMaximum)
    {
        // Takes the smallest step giving at most five intervals; for example, 47 fails at 5 (9.4)
        // and settles on 10.
        var step = new[] { 1d, 2, 5, 10, 15, 20, 30, 60, 120, 180, 240, 360, 480, 720, 1440 }
            .FirstOrDefault(candidate => maximum / candidate <= 5);
        // Above 7200 no candidate fits, so FirstOrDefault yields 0 and the step becomes whole
        // days.
        step = step == 0 ? Math.Ceiling(maximum / 5 / 1440) * 1440 : step;
        // Rounds up to a multiple of the step, so 47 with step 10 gives 50.
        domainMaximum = maximum > 0 ? Math.Ceiling(maximum / step) * step : 60;
        if (maximum <= 0)
        {
            // An empty or negative maximum first picks step 1, which would give 61 ticks over the
            // hour; 15 yields 0, 15, 30, 45 and 60.
            step = 15;
        }
        var ticks = new List<AxisTick>();
        // The step/1000 slack keeps the last tick when repeated addition lands just above the
        // domain maximum.
        for (var value = 0d; value <= domainMaximum + step / 1000; value += step)
        {
            ticks.Add(new AxisTick(value,
                ChartModels.FormatMinutes((int)Math.Round(value, MidpointRounding.AwayFromZero))));
        }
        return ticks;
    }

    /// <summary>The plot and its legend as one control, at the given height.</summary>
    public static UIElement Compose(ChartPlot plot, double height, string overlay,
        IEnumerable<ChartSeriesKey> legendKeys)
    {
        var plotArea = new Grid();
        plotArea.Children.Add(plot);
        if (overlay != null)
        {
            var overlayText = TextStyles.SecondaryCaptionStyle(TextStyles.Text(overlay, TextStyle.Body));
            overlayText.HorizontalAlignment = HorizontalAlignment.Center;
            overlayText.VerticalAlignment = VerticalAlignment.Center;
            overlayText.Margin = new Thickness(0, 0, 24, 20);
            plotArea.Children.Add(overlayText);
        }
        var legend = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach (var key in legendKeys)
        {
            var swatch = new Ellipse { Width = 8, Height = 8,
                Margin = new Thickness(0, 0, 5, 0) };
            ThemePalette.SetPaletteBrush(swatch, Shape.FillProperty, key.Color);
            var label = TextStyles.SecondaryCaptionStyle(TextStyles.Text(key.Label, TextStyle.Body));
            legend.Children.Add(new HStack(0, swatch, label)
            {
                Margin = new Thickness(0, 0, 12, 2),
            });
        }
        // The star row gives the plot whatever height the auto-sized legend leaves.
        var composition = new Grid { Height = height };
        composition.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        composition.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Grid.SetRow(legend, 1);
        composition.Children.Add(plotArea);
        composition.Children.Add(legend);
        return composition;
    }

    /// <summary>A legend key per series identity, in the order given, once.</summary>
    public static IEnumerable<ChartSeriesKey> DistinctKeys(IEnumerable<ChartSeriesKey> keys)
    {
        var seen = new HashSet<string>();
        // ToList runs the filter once, so a second enumeration doesn't meet an already-filled set
        // and yield nothing.
        return keys.Where(key => seen.Add(key.Id)).ToList();
    }
}
