/*
 * Shows a 14-pixel app glyph beside the title in semibold text. The constructor subscribes to
 * scheme changes so the content rebuilds with the matching light or dark glyph.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// A window title: the app glyph beside the window name.
public sealed class WindowTitle : ComponentView
{
    public static readonly DependencyProperty TitleProperty = Property<WindowTitle, string>(nameof(Title), string.Empty);

    public WindowTitle() : this(string.Empty) { }

    public WindowTitle(string title)
    {
        Title = title;
        ThemePalette.Track(this, Refresh);  // the glyph swaps with the light/dark scheme
        Refresh();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    protected override UIElement Build()
    {
        // A 4-unit gap separates the glyph from the text; the glyph is picked from the scheme
        // current at build time.
        var content = new HStack(4,
            new Image { Source = AppIcons.TitleIcon(ThemePalette.IsDark), Width = 14, Height = 14 },
            new TextBlock { Text = Title, FontSize = 12.5, FontWeight = FontWeights.SemiBold }
                .Foreground(PaletteColor.Label));
        // Gives the whole stack the title as its automation name.
        AutomationProperties.SetName(content, Title);
        return content;
    }
}
