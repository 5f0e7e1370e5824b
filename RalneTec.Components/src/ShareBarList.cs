using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// One row per app: its label, a bar whose length is its share, and its value —
/// a bar plus a number per row, the number legible without the bar.
/// </summary>
public sealed class ShareBarList : ComponentView
{
    /// <summary>The label's fixed width, in device-independent units.</summary>
    public const double LabelWidth = 120;

    /// <summary>The value's fixed width, in device-independent units.</summary>
    public const double ValueWidth = 110;

    /// <summary>The bar's height — a decorative graphic, not glyph size.</summary>
    private const double BarHeight = 8;

    /// <summary>The horizontal space between the columns.</summary>
    private const double ColumnSpacing = 10;

    /// <summary>The bars, rendered in order.</summary>
    public static readonly DependencyProperty BarsProperty = Property<ShareBarList, IReadOnlyList<ShareBar>>(
        nameof(Bars), Array.Empty<ShareBar>());

    /// <summary>The message shown when there are no bars.</summary>
    public static readonly DependencyProperty EmptyMessageProperty = Property<ShareBarList, string>(
        nameof(EmptyMessage), string.Empty);

    /// <summary>Creates an empty list; use <see cref="Bars"/> and <see cref="EmptyMessage"/>.</summary>
    public ShareBarList()
    {
        this.Refresh();
    }

    /// <summary>Creates a list for the given bars.</summary>
    public ShareBarList(IReadOnlyList<ShareBar> bars, string emptyMessage)
    {
        Bars = bars;
        EmptyMessage = emptyMessage;
        this.Refresh();
    }

    /// <summary>The bars, one per app.</summary>
    public IReadOnlyList<ShareBar> Bars
    {
        get => (IReadOnlyList<ShareBar>)GetValue(BarsProperty);
        set => SetValue(BarsProperty, value);
    }

    /// <summary>The message shown when there are no bars.</summary>
    public string EmptyMessage
    {
        get => (string)GetValue(EmptyMessageProperty);
        set => SetValue(EmptyMessageProperty, value);
    }

    protected override UIElement Build()
    {
        if (Bars.Count == 0)
        {
            // With no bars, the message replaces the whole list rather than sitting above an empty
            // stack.
            return TextStyles.Text(EmptyMessage, TextStyle.Body).SecondaryCaptionStyle();
        }

        var rows = new VStack(spacing: 6);
        foreach (var bar in Bars)
        {
            rows.Children.Add(Row(bar));
        }
        return rows;
    }

    private static UIElement Row(ShareBar bar)
    {
        var row = new Grid();
        // The label and value columns have fixed widths so the bars stay uniform.
        foreach (var width in new[]
        {
            new GridLength(LabelWidth),
            new GridLength(ColumnSpacing),
            new GridLength(1, GridUnitType.Star),
            new GridLength(ColumnSpacing),
            new GridLength(ValueWidth),
        })
        {
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
        }

        var label = TextStyles.Text(bar.Label, TextStyle.Body).BodyTextStyle().OneLine();
        label.VerticalAlignment = VerticalAlignment.Center;
        // Monospaced digits keep values of different lengths aligned under the right edge of the
        // fixed-width column.
        var value = TextStyles.Text(bar.Value, TextStyle.Callout).MonospacedDigits().Secondary().OneLine();
        value.TextAlignment = TextAlignment.Right;
        value.VerticalAlignment = VerticalAlignment.Center;

        var bars = Bar(bar.Share, bar.Color);

        Grid.SetColumn(label, 0);
        Grid.SetColumn(bars, 2);
        Grid.SetColumn(value, 4);
        row.Children.Add(label);
        row.Children.Add(bars);
        row.Children.Add(value);

        // The row is named with label and value together, so the number can be read without the
        // bar.
        AutomationProperties.SetName(row, bar.Label + ", " + bar.Value);
        return row;
    }

    /// <summary>
    /// The fill takes share of the star width and the rest goes to an empty column; for share 0.25,
    /// columns of 0.25* and 0.75* give a fill one quarter of the track.
    /// </summary>
    private static Grid Bar(double share, PaletteColor color)
    {
        var bar = new Grid { Height = BarHeight, VerticalAlignment = VerticalAlignment.Center };
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(share, GridUnitType.Star) });
        // A share outside 0 to 1 gives one column a negative star weight, which GridLength does
        // not accept.
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - share, GridUnitType.Star) });

        var track = new Border { CornerRadius = new CornerRadius(BarHeight / 2) };
        ThemePalette.SetPaletteBrush(track, Border.BackgroundProperty, PaletteColor.TertiaryFill);
        // The track spans both columns and is added first, so the fill draws over it.
        Grid.SetColumnSpan(track, 2);

        var fill = new Border { CornerRadius = new CornerRadius(BarHeight / 2) };
        ThemePalette.SetPaletteBrush(fill, Border.BackgroundProperty, color);

        bar.Children.Add(track);
        bar.Children.Add(fill);
        return bar;
    }
}
