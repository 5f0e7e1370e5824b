/*
 * Lays out a scrolling column, 28 apart with page margins, whose first item is a header row. The
 * header holds the picker at the left and the navigator at the right, with a spacer between.
 * Picker and Navigator go into Border hosts inside that header. Every Sections change rebuilds the
 * column as the header followed by the sections.
 */
using System.Windows;

using System.Collections.Generic;

using System.Windows.Controls;

using RalneTec.Components;

namespace RalneTec.Layout;

public sealed class StatsPageLayout : Decorator
{
    public static readonly DependencyProperty PickerProperty = LayoutSlots.Register<StatsPageLayout>(nameof(Picker), layout => layout.pickerHost);
    public static readonly DependencyProperty NavigatorProperty = LayoutSlots.Register<StatsPageLayout>(nameof(Navigator), layout => layout.navigatorHost);
    public static readonly DependencyProperty SectionsProperty = LayoutSlots.RegisterList<StatsPageLayout>(nameof(Sections), layout => layout.Arrange());
    private readonly HStack header;
    private readonly Border pickerHost = new(), navigatorHost = new();
    private readonly VStack stack = new(28) { Margin = new Thickness(24, 20, 24, 20) };

    public StatsPageLayout()
    {
        ThemePalette.Install();
        header = new HStack(12, pickerHost, new Spacer(), navigatorHost) { Alignment = VerticalAlignment.Center };
        Child = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Content = stack };
        // The column is built once here, with the empty default list, so the header appears even
        // before Sections is set.
        Arrange();
    }

    public StatsPageLayout(UIElement picker, UIElement navigator, IReadOnlyList<UIElement> sections) : this()
    {
        Picker = picker; Navigator = navigator; Sections = sections;
    }

    public UIElement Picker { get => (UIElement)GetValue(PickerProperty); set => SetValue(PickerProperty, value); }
    public UIElement Navigator { get => (UIElement)GetValue(NavigatorProperty); set => SetValue(NavigatorProperty, value); }
    public IReadOnlyList<UIElement> Sections { get => (IReadOnlyList<UIElement>)GetValue(SectionsProperty); set => SetValue(SectionsProperty, value); }

    /// <summary>
    /// Fill clears the stack first, so each rebuild removes and re-adds the header rather than
    /// duplicating it.
    /// </summary>
    private void Arrange() => LayoutSlots.Fill(stack, [header, .. Sections]);
}
