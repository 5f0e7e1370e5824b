using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// Text sizes, weights and colors shared by the components.
public static class TextStyles
{
    /// The monospaced typeface, with a fallback.
    public static readonly FontFamily MonospacedFontFamily = new("Cascadia Mono, Consolas");

    /// The built-in text styles' point sizes.
    public static double Size(TextStyle style) => style switch
    {
        TextStyle.Title => 24,
        TextStyle.Title2 => 19,
        TextStyle.Headline => 14,
        TextStyle.Body => 14,
        TextStyle.Callout => 13,
        TextStyle.Subheadline => 12,
        TextStyle.Caption => 12,
        _ => 11,
    };

    /// Headline is the built-in style that defaults to semibold.
    public static FontWeight Weight(TextStyle style) => style == TextStyle.Headline ? FontWeights.SemiBold : FontWeights.Normal;

    /// A `TextBlock` already set to a palette color, for static text.
    public static TextBlock Text(string text, TextStyle style = TextStyle.Body)
        => new TextBlock { Text = text }.Font(style).Foreground(PaletteColor.Label);

    /// Sizes and weights an arbitrary element by `TextStyle` - the same metrics `Text()` uses. `weight`
    /// overrides the style's default weight.
    public static T Font<T>(this T element, TextStyle style, FontWeight? weight = null)
        where T : DependencyObject
    {
        // Uses the TextElement attached properties, so any element can carry the style and pass it
        // on to the text inside it.
        element.SetValue(TextElement.FontSizeProperty, Size(style));
        element.SetValue(TextElement.FontWeightProperty, weight ?? Weight(style));
        return element;
    }

    /// Binds the element's foreground to a palette color.
    public static T Foreground<T>(this T element, PaletteColor color) where T : FrameworkElement
    {
        ThemePalette.SetPaletteBrush(element, TextElement.ForegroundProperty, color);
        return element;
    }

    /// Binds the element's foreground to the secondary text color.
    public static T Secondary<T>(this T element) where T : FrameworkElement => element.Foreground(PaletteColor.SecondaryLabel);

    /// Gives label columns equal digit widths so an aligned numeric block doesn't jitter as its digits tick over.
    public static T MonospacedDigits<T>(this T element) where T : DependencyObject
    {
        Typography.SetNumeralAlignment(element, FontNumeralAlignment.Tabular);
        return element;
    }

    /// Truncates overflowing text to a single line with an ellipsis.
    public static T OneLine<T>(this T text) where T : TextBlock
    {
        text.TextWrapping = TextWrapping.NoWrap;
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        return text;
    }

    /// Lets descriptive text wrap when a component is narrower than its text demands.
    public static T Wrapping<T>(this T text) where T : TextBlock
    {
        text.TextWrapping = TextWrapping.Wrap;
        return text;
    }

    /// The page title: title size, semibold.
    public static T PageTitleStyle<T>(this T element) where T : DependencyObject => element.Font(TextStyle.Title, FontWeights.SemiBold);

    /// The section header: the headline style.
    public static T SectionTitleStyle<T>(this T element) where T : DependencyObject => element.Font(TextStyle.Headline);

    /// Body text in components: the callout size.
    public static T BodyTextStyle<T>(this T element) where T : DependencyObject => element.Font(TextStyle.Callout);

    /// <summary>
    /// A caption in the inherited foreground, unlike the secondary caption below.
    /// </summary>
    public static T CaptionStyle<T>(this T element) where T : DependencyObject => element.Font(TextStyle.Caption);

    /// A caption in the secondary text color.
    public static T SecondaryCaptionStyle<T>(this T element) where T : FrameworkElement => element.Font(TextStyle.Caption).Secondary();

    /// A secondary caption with tabular digits, for timestamps.
    public static T TimestampStyle<T>(this T element) where T : FrameworkElement =>
        element.Font(TextStyle.Caption).MonospacedDigits().Secondary();
}
