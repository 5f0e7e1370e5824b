using System.Windows;
using System.Windows.Media;

namespace RalneTec.Components;

/// <summary>
/// The app's icons. The app ships no art, so each is a plain placeholder: a rounded square in the accent blue
/// with a light ring, a shade lighter for dark title bars.
/// </summary>
public static class AppIcons
{
    /// <summary>The window and taskbar icon.</summary>
    public static ImageSource WindowIcon(bool isDark) => Icon(isDark);

    /// <summary>The glyph beside a window title.</summary>
    public static ImageSource TitleIcon(bool isDark) => Icon(isDark);

    private static ImageSource Icon(bool isDark)
    {
        var fill = new SolidColorBrush(isDark ? Color.FromRgb(0x0A, 0x84, 0xFF) : Color.FromRgb(0x00, 0x7A, 0xFF));
        var drawing = new DrawingGroup();
        drawing.Children.Add(new GeometryDrawing(fill, null, new RectangleGeometry(new Rect(0, 0, 32, 32), 7, 7)));
        drawing.Children.Add(new GeometryDrawing(null, new Pen(Brushes.White, 3), new EllipseGeometry(new Point(16, 16), 9, 9)));
        var image = new DrawingImage(drawing);
        image.Freeze();
        return image;
    }
}
