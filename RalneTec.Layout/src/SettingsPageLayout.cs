/*
 * Shows a vertical stack of settings sections inside a scroll viewer, 20 apart with page margins.
 * Each assignment to Sections clears the stack and adds the new elements in order.
 */
using System.Windows;

using System.Collections.Generic;

using System.Windows.Controls;

using RalneTec.Components;

namespace RalneTec.Layout;

public sealed class SettingsPageLayout : Decorator
{
    public static readonly DependencyProperty SectionsProperty = LayoutSlots.RegisterList<SettingsPageLayout>(
        nameof(Sections), layout => LayoutSlots.Fill(layout.sections, layout.Sections));

    private readonly VStack sections = new(20) { Margin = new(24, 8, 24, 24) };

    public SettingsPageLayout()
    {
        ThemePalette.Install();
        // Horizontal scrolling is off, so the stack is measured against the viewport width and
        // wide sections cannot widen the page.
        Child = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Content = sections };
    }

    public SettingsPageLayout(IReadOnlyList<UIElement> sections) : this() => Sections = sections;
    public IReadOnlyList<UIElement> Sections { get => (IReadOnlyList<UIElement>)GetValue(SectionsProperty); set => SetValue(SectionsProperty, value); }
}
