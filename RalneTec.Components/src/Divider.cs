/*
 * Builds one-unit separator borders in the theme's separator color: horizontal ones with a fixed
 * height, vertical ones with a fixed width. SnapsToDevicePixels keeps the line sharp.
 */
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

public static class Divider
{
    public static Border Horizontal()
    {
        var border = new Border { Height = 1, SnapsToDevicePixels = true };
        ThemePalette.SetPaletteBrush(border, Border.BackgroundProperty, PaletteColor.Separator);
        return border;
    }

    public static Border Vertical()
    {
        var border = new Border { Width = 1, SnapsToDevicePixels = true };
        ThemePalette.SetPaletteBrush(border, Border.BackgroundProperty, PaletteColor.Separator);
        return border;
    }
}
