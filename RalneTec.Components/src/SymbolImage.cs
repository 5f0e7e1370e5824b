/*
 * Turns a symbol name into a small icon. Names found in paths become a Path scaled to Size; all
 * other names become a TextBlock in the icon font, and unknown names show the clock glyph.
 * Changing SystemImage or Size reruns Rebuild through the property callbacks, which replace the
 * child each time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>Small icons named after SF Symbols. Most map to glyphs of
/// the Segoe icon fonts; a few are drawn as vector paths. All follow
/// the element's foreground colour.</summary>
public sealed class SymbolImage : Decorator
{
  /// <summary>
  /// Holds the same value as the "clock" entry and serves as the fallback for names found in
  /// neither table.
  /// </summary>
  private const string ClockGlyph = "\uE917";

  /// <summary>
  /// WPF tries the listed families in order, so the second one is used where the first is
  /// unavailable.
  /// </summary>
  public static readonly FontFamily IconFontFamily = new("Segoe Fluent Icons, Segoe MDL2 Assets");

  /// <summary>
  /// WPF calls the callback only when the value actually changes, so assigning the same name again
  /// does not rebuild.
  /// </summary>
  public static readonly DependencyProperty SystemImageProperty = DependencyProperty.Register(nameof(SystemImage), typeof(string), typeof(SymbolImage), new(null, (element, _) => ((SymbolImage) element).Rebuild()));

  public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(nameof(Size), typeof(double), typeof(SymbolImage), new(14d, (element, _) => ((SymbolImage) element).Rebuild()));

  /// <summary>
  /// This table is consulted only after paths, so a name present in both would draw as a path.
  /// </summary>
  private static readonly Dictionary<string, string> glyphs = new()
  {
    ["waveform.path.ecg"] = "\uE9D9",
    ["chart.line.uptrend.xyaxis"] = "\uE9D2",
    ["chart.bar.doc.horizontal"] = "\uE9F9",
    ["gearshape"] = "\uE713",
    ["arrow.down.circle"] = "\uE896",
    ["person.crop.circle"] = "\uE77B",
    ["person.crop.circle.badge.plus"] = "\uE8FA",
    ["xmark"] = "\uE711",
    ["xmark.circle.fill"] = "\uE894",
    ["magnifyingglass"] = "\uE721",
    ["chevron.left"] = "\uE76B",
    ["chevron.right"] = "\uE76C",
    ["chevron.up"] = "\uE70E",
    ["chevron.down"] = "\uE70D",
    ["hand.raised"] = "\uE733",
    ["minus.circle"] = "\uECC9",
    ["lock.fill"] = "\uE72E",
    ["tray"] = "\uE81C",
    ["line.3.horizontal.decrease.circle"] = "\uE71C",
    ["hourglass"] = "\uE823",
    ["lightbulb"] = "\uEA80",
    ["trophy"] = "\uE734",
    ["eye"] = "\uE890",
    ["internaldrive"] = "\uEDA2",
    ["square.stack.3d.up.fill"] = "\uE8F1",
    ["shuffle"] = "\uE8B1",
    ["clock"] = "\uE917",
  };

  // Symbol name → (geometry, whether it is filled rather than stroked).
  private static readonly Dictionary<string, (Geometry Geometry, bool IsFilled)> paths = new()
  {
    ["flame.fill"] = (Geometry.Parse(
      "M8.6,0.8 C9.3,3.5 12.9,5.5 12.9,9.8 C12.9,12.9 10.7,15.2 8,15.2 " +
      "C5.3,15.2 3.1,12.9 3.1,10.2 C3.1,8 4.2,6.5 5.5,5.3 " +
      "C5.6,6.9 6.2,7.9 7.1,8.5 C7.1,5.6 7.6,3 8.6,0.8 Z"), true),
    ["brain"] = (Geometry.Parse(
      "M8,3 C7,1.8 4.8,2 4.3,3.6 C2.6,3.8 1.8,5.6 2.6,7 C1.6,8 1.9,10 3.3,10.5 " +
      "C3.3,12.3 5.3,13.4 6.8,12.6 C7.2,13.4 8,13.8 8,13.8 " +
      "M8,3 C9,1.8 11.2,2 11.7,3.6 C13.4,3.8 14.2,5.6 13.4,7 C14.4,8 14.1,10 12.7,10.5 " +
      "C12.7,12.3 10.7,13.4 9.2,12.6 C8.8,13.4 8,13.8 8,13.8 " +
      "M8,3 L8,13.8 M5,6 C6,6 6.5,7 6.5,7.6 M11,6 C10,6 9.5,7 9.5,7.6 " +
      "M4.6,9.6 C5.6,9.1 6.5,9.6 6.5,10.6 M11.4,9.6 C10.4,9.1 9.5,9.6 9.5,10.6"), false),
  };

  public SymbolImage()
  {
    // Starts in the tertiary label colour; setting the element's foreground later recolours the
    // icon.
    TextStyles.Foreground(this, PaletteColor.TertiaryLabel);
    Rebuild();
  }

  public SymbolImage(string systemImage, double size = 14)
  {
    TextStyles.Foreground(this, PaletteColor.TertiaryLabel);
    // Size is set before SystemImage so that the rebuild triggered by the name already uses the
    // requested size. Either assignment can trigger Rebuild.
    Size = size;
    SystemImage = systemImage;
  }

  public string SystemImage
  {
    get => (string) GetValue(SystemImageProperty);
    set => SetValue(SystemImageProperty, value);
  }

  public double Size
  {
    get => (double) GetValue(SizeProperty);
    set => SetValue(SizeProperty, value);
  }

  /// <summary>
  /// Checks both tables. Rebuild itself accepts unknown names and falls back to the clock glyph.
  /// </summary>
  public static bool IsKnown(string systemImage) =>
    glyphs.ContainsKey(systemImage) || paths.ContainsKey(systemImage);

  private void Rebuild()
  {
    // A null name is drawn as the clock.
    string name = SystemImage ?? "clock";
    if (paths.TryGetValue(name, out (Geometry Geometry, bool IsFilled) shape))
    {
      // Stretch.Uniform scales the path data into the Size square without distortion. Stroke
      // thickness grows with size: 24 gives 2, while 10 is held at the minimum of 1.
      var path = new System.Windows.Shapes.Path
      {
        Data = shape.Geometry,
        Stretch = Stretch.Uniform,
        Width = Size,
        Height = Size,
        StrokeThickness = Math.Max(1, Size / 12),
        StrokeStartLineCap = PenLineCap.Round,
        StrokeEndLineCap = PenLineCap.Round,
        StrokeLineJoin = PenLineJoin.Round,
        VerticalAlignment = VerticalAlignment.Center,
      };
      // Using this element as the binding source keeps the path's paint in step with the element's
      // foreground, including later changes.
      var binding = new Binding { Source = this, Path = new(TextBlock.ForegroundProperty) };
      // Filled shapes take the colour as Fill; outline shapes take it as Stroke and get no fill.
      path.SetBinding(shape.IsFilled ? Shape.FillProperty : Shape.StrokeProperty, binding);
      Child = path;
      return;
    }

    // Any name not in paths ends here, with missing names resolved by GetValueOrDefault to the
    // clock glyph.
    Child = new TextBlock
    {
      Text = glyphs.GetValueOrDefault(name, ClockGlyph),
      FontFamily = IconFontFamily,
      FontSize = Size,
      FontWeight = FontWeights.Normal,
      VerticalAlignment = VerticalAlignment.Center,
      HorizontalAlignment = HorizontalAlignment.Center,
    };
  }
}
