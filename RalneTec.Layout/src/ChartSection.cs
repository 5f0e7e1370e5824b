/*
 * Lays out a chart block as a header row above the chart slot, stacked 10 apart. The header grid
 * puts the title and picker together in its first auto column and the navigator in its last, with
 * a star column between them. Title writes straight to the SectionTitle, while Picker, Navigator
 * and Chart are properties that LayoutSlots ties to their Borders.
 */
using System.Windows;
using System.Windows.Controls;
using RalneTec.Components;

namespace RalneTec.Layout;

/// <summary>
/// The app's one chart block — a caption-style title above a chart.
/// </summary>
public sealed class ChartSection : Decorator
{
    public static readonly DependencyProperty PickerProperty =
        LayoutSlots.Register<ChartSection>(nameof(Picker), section => section.pickerHost);

    public static readonly DependencyProperty NavigatorProperty =
        LayoutSlots.Register<ChartSection>(nameof(Navigator), section => section.navigatorHost);

    public static readonly DependencyProperty ChartProperty =
        LayoutSlots.Register<ChartSection>(nameof(Chart), section => section.chartHost);

    private readonly SectionTitle titleText = new();
    private readonly Border pickerHost = new();
    private readonly Border navigatorHost = new() { VerticalAlignment = VerticalAlignment.Center };
    private readonly Border chartHost = new();

    public string Title
    {
        get => titleText.Text;
        set => titleText.Text = value;
    }

    public UIElement? Picker
    {
        get => (UIElement?)GetValue(PickerProperty);
        set => SetValue(PickerProperty, value);
    }

    public UIElement? Navigator
    {
        get => (UIElement?)GetValue(NavigatorProperty);
        set => SetValue(NavigatorProperty, value);
    }

    public UIElement? Chart
    {
        get => (UIElement?)GetValue(ChartProperty);
        set => SetValue(ChartProperty, value);
    }

    public ChartSection()
    {
        ThemePalette.Install();

        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The star column absorbs spare width so the navigator sits at the right edge. Its
        // MinWidth of 12 keeps at least that gap before the navigator when space is short.
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 12 });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(navigatorHost, 2);
        header.Children.Add(new HStack(12, titleText, pickerHost));
        header.Children.Add(navigatorHost);

        Child = new VStack(10, header, chartHost);
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so the header and hosts exist before the
    /// slots are filled. Any of picker, navigator or chart may be passed as null.
    /// </summary>
    public ChartSection(string title, UIElement? picker, UIElement? navigator, UIElement? chart)
        : this()
    {
        Title = title;
        Picker = picker;
        Navigator = navigator;
        Chart = chart;
    }
}
