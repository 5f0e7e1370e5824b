using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// The grouped-inset board list tiles build: rows equal-spaced with hairline dividers between them,
/// padded, in a palette surface.
static class ListCard
{
    /// <summary>
    /// A fixed 18-wide column keeps every row's text at the same indent whatever the glyph's width.
    /// The 1-point top margin lines the icon up with the first text line.
    /// </summary>
    public static UIElement Icon(string systemImage) =>
        new SymbolImage(systemImage, 14) { Width = 18, Margin = new Thickness(0, 1, 0, 0) }.Secondary();

    public static UIElement Build(IEnumerable<UIElement> rows)
    {
        var stack = new StackPanel();
        var first = true;
        foreach (var row in rows)
        {
            if (!first) stack.Children.Add(Divider.Horizontal());  // a divider between rows, none before the first
            first = false;
            stack.Children.Add(new Border { Padding = new Thickness(0, 8, 0, 8), Child = row });
        }
        // The 4-point vertical padding adds to each row's own 8, so the first and last rows sit 12
        // points from the card edge.
        var card = new Border { CornerRadius = new CornerRadius(10), Padding = new Thickness(14, 4, 14, 4), Child = stack };
        ThemePalette.SetPaletteBrush(card, Border.BackgroundProperty, PaletteColor.QuaternaryFill);
        return card;
    }
}
