/*
 * Builds an activity page as a four-row grid: meters on top, a divider, filters, then a stream
 * that takes all remaining height. Each part sits in its own Border host. The callbacks passed to
 * LayoutSlots.Register select which host each property is routed to. The constructor with
 * arguments chains to the parameterless one, so the grid exists before any property is set.
 */
using System.Windows;
using System.Windows.Controls;
using RalneTec.Components;

namespace RalneTec.Layout;

public sealed class ActivityPageLayout : Decorator
{
    public static readonly DependencyProperty MetersProperty = LayoutSlots.Register<ActivityPageLayout>(
        nameof(Meters),
        layout => layout.metersHost);

    public static readonly DependencyProperty FiltersProperty = LayoutSlots.Register<ActivityPageLayout>(
        nameof(Filters),
        layout => layout.filtersHost);

    public static readonly DependencyProperty StreamProperty = LayoutSlots.Register<ActivityPageLayout>(
        nameof(Stream),
        layout => layout.streamHost);

    /// <summary>
    /// All hosts share 24 left and right margins and zero bottom, so the vertical gaps come only
    /// from top margins: 20 above meters, 16 above each later part.
    /// </summary>
    private readonly Border metersHost = new() { Margin = new Thickness(24, 20, 24, 0) };
    private readonly Border filtersHost = new() { Margin = new Thickness(24, 16, 24, 0) };
    private readonly Border streamHost = new() { Margin = new Thickness(24, 16, 24, 0) };

    public ActivityPageLayout()
    {
        ThemePalette.Install();
        // This is set on the stream host, the only part in the star-sized row.
        ContentMargins.SetScrollBottom(streamHost, 16);

        var divider = Divider.Horizontal();
        // Same margin as the filter and stream hosts, so the divider's edges line up with their
        // content.
        divider.Margin = new Thickness(24, 16, 24, 0);

        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Only the last row is star-sized; e.g. a 600-tall grid whose auto rows total 150 leaves
        // 450 for the stream.
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // metersHost gets no Grid.SetRow call and so stays in row 0 by default.
        grid.Children.Add(metersHost);
        grid.Children.Add(divider);
        grid.Children.Add(filtersHost);
        grid.Children.Add(streamHost);

        Grid.SetRow(divider, 1);
        Grid.SetRow(filtersHost, 2);
        Grid.SetRow(streamHost, 3);

        Child = grid;
    }

    public ActivityPageLayout(UIElement meters, UIElement filters, UIElement stream)
        : this()
    {
        Meters = meters;
        Filters = filters;
        Stream = stream;
    }

    public UIElement? Meters
    {
        get { return (UIElement?)GetValue(MetersProperty); }
        set { SetValue(MetersProperty, value); }
    }

    public UIElement? Filters
    {
        get { return (UIElement?)GetValue(FiltersProperty); }
        set { SetValue(FiltersProperty, value); }
    }

    public UIElement? Stream
    {
        get { return (UIElement?)GetValue(StreamProperty); }
        set { SetValue(StreamProperty, value); }
    }
}
