using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// A row's minutes as a strip of small bars in time order, each as high as that minute's input share. Long
/// rows are squeezed to the strip's maximum width.
/// </summary>
public sealed class MinuteActivityStrip : Decorator
{
    private const double StripHeight = 12;
    private const double BarWidth = 3;
    private const double MaximumWidth = 240;

    public MinuteActivityStrip(IReadOnlyList<MinuteActivity> activity)
    {
        var width = Math.Min(activity.Count * (BarWidth + 1), MaximumWidth);
        // The 1-point gap between bars goes once they are squeezed.
        var gap = activity.Count * (BarWidth + 1) <= MaximumWidth ? 1 : 0;
        var bars = new UniformGrid { Rows = 1, Columns = Math.Max(1, activity.Count), Width = width, Height = StripHeight };
        foreach (var minute in activity.OrderBy(minute => minute.MinuteStart))
        {
            // A minute without input keeps a one-point stub in the fill colour, so gaps still show as minutes.
            var bar = new Border { Height = Math.Max(1, minute.InputShare * StripHeight), Margin = new Thickness(0, 0, gap, 0),
                VerticalAlignment = VerticalAlignment.Bottom };
            ThemePalette.SetPaletteBrush(bar, Border.BackgroundProperty, minute.InputShare > 0 ? Palette.Activity : PaletteColor.TertiaryFill);
            bars.Children.Add(bar);
        }
        Child = bars;
    }
}
