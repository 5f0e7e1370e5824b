/*
 * Renders a rounded tile holding a title, a value with monospaced digits and a caption row. When
 * the model has a Highlight, an accent badge built by HighlightBadge is added to the end of the
 * caption row. The tile's accessible name joins the model's non-null strings.
 */
using RalneTec.ComponentModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

namespace RalneTec.Components;

public sealed class StatTile : ComponentView
{
  /// <summary>
  /// The empty-string default lets the parameterless constructor's Refresh build before any model
  /// is assigned.
  /// </summary>
  public static readonly DependencyProperty ModelProperty = Property<StatTile, StatTileModel>(nameof(Model), new("", "", "", ""));

  public StatTile() { Refresh(); }

  public StatTile(StatTileModel model)
  {
    Model = model;
    Refresh();
  }

  public StatTileModel Model
  {
    get => (StatTileModel) GetValue(ModelProperty);
    set => SetValue(ModelProperty, value);
  }

  protected override UIElement Build()
  {
    StatTileModel model = Model;

    TextBlock value = TextStyles.OneLine(TextStyles.MonospacedDigits(TextStyles.Font(
      TextStyles.Text(model.Value, TextStyle.Title2), TextStyle.Title2, FontWeights.SemiBold)));

    var captionRow = new HStack(6, children:
    [
      TextStyles.OneLine(TextStyles.SecondaryCaptionStyle(TextStyles.Text(model.Caption, TextStyle.Body))).Flexible(),
      new Spacer(),
    ])
    { Alignment = VerticalAlignment.Center };

    // The badge is appended after the Spacer, so it comes last in the row, following the flexible
    // caption.
    if (model.Highlight is { } highlight)
      captionRow.Children.Add(HighlightBadge(highlight));

    Border tile = new()
    {
      CornerRadius = new(10),
      Padding = new(14, 10, 14, 10),
      Child = new VStack(4, children:
      [
        TextStyles.OneLine(TextStyles.SecondaryCaptionStyle(TextStyles.Text(model.Title, TextStyle.Body))),
        value,
        captionRow,
      ]),
    };
    ThemePalette.SetPaletteBrush(tile, Border.BackgroundProperty, PaletteColor.QuaternaryFill);
    // OfType<string>() drops null entries such as an absent Highlight, so they add no separator;
    // empty strings are kept.
    AutomationProperties.SetName(tile, string.Join(", ", new[] {model.Title, model.Value, model.Caption, model.Highlight}.OfType<string>()));
    return tile;
  }

  /// <summary>Content-hugging pill: translucent tint + accent-coloured text.</summary>
  private static UIElement HighlightBadge(string text)
  {
    // Opacity is set on the wash alone, so only the background tint is translucent while the text
    // stays fully opaque.
    Border wash = new()
    {
      CornerRadius = new(8),
      Opacity = 0.15,
    };
    ThemePalette.SetPaletteBrush(wash, Border.BackgroundProperty, PaletteColor.Accent);

    TextBlock content = TextStyles.Font(TextStyles.Text(text, TextStyle.Caption2), TextStyle.Caption2, FontWeights.SemiBold);
    TextStyles.Foreground(content, PaletteColor.Accent);
    content.TextWrapping = TextWrapping.NoWrap;
    content.Margin = new(6, 1, 6, 1);

    // Both children share the Grid's single cell. The Border stretches behind the text, and the
    // Grid sizes itself to the text plus its margin.
    return new Grid { Children = { wash, content } };
  }
}
