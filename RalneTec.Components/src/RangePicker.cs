using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;
using RalneTec.Core;

namespace RalneTec.Components;

/// <summary>
/// A segmented control over trend ranges, the chosen one highlighted. A click on another segment raises
/// <see cref="SelectionChanged"/>; setting <see cref="Selection"/> in code does not.
/// </summary>
public sealed class RangePicker : ComponentView
{
    public static readonly DependencyProperty SelectionProperty = Property<RangePicker, TrendRange>(nameof(Selection));

    private readonly IReadOnlyList<TrendRange> ranges;

    /// <summary>Offers <paramref name="ranges"/>, or every range when null.</summary>
    public RangePicker(TrendRange selection, IReadOnlyList<TrendRange>? ranges)
    {
        this.ranges = ranges ?? Enum.GetValues<TrendRange>();
        Selection = selection;
        Refresh();
    }

    public event EventHandler<TrendRange>? SelectionChanged;

    public TrendRange Selection
    {
        get => (TrendRange)GetValue(SelectionProperty);
        set => SetValue(SelectionProperty, value);
    }

    /// <summary>A range's segment title.</summary>
    private static string Title(TrendRange range) => range switch
    {
        TrendRange.Hour => "Hour",
        TrendRange.Day => "Day",
        TrendRange.Week => "Week",
        TrendRange.Month => "Month",
        TrendRange.Year => "Year",
        _ => range.Id(),
    };

    protected override UIElement Build()
    {
        var segments = new HStack(2);
        foreach (var range in ranges)
        {
            var segment = new Button { Content = Title(range), Padding = new Thickness(10, 2, 10, 3) };
            segment.SetResourceReference(StyleProperty, "PlainButtonStyle");
            TextStyles.CaptionStyle(segment);
            if (range == Selection) segment.SetPaletteBrush(Control.BackgroundProperty, PaletteColor.SegmentSelection);
            segment.Click += (_, _) =>
            {
                if (range == Selection) return;
                Selection = range;
                SelectionChanged?.Invoke(this, range);
            };
            segments.Children.Add(segment);
        }
        var track = new Border { CornerRadius = new CornerRadius(6), Padding = new Thickness(2), Child = segments };
        track.SetPaletteBrush(Border.BackgroundProperty, PaletteColor.TertiaryFill);
        return track;
    }
}
