using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace RalneTec.Components;

/// <summary>
/// One line of text that, when too wide, keeps its start and its end and drops the middle for an ellipsis
/// (a URL or a path stays recognisable). It draws in the inherited font and foreground.
/// </summary>
public sealed class MiddleTruncatedText : FrameworkElement
{
    private readonly string text;

    /// <summary>The text as last fitted by measure, and drawn.</summary>
    private string shown = string.Empty;

    public MiddleTruncatedText(string text) => this.text = text;

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs arguments)
    {
        base.OnPropertyChanged(arguments);
        // A change of the inherited text style refits and redraws.
        if (arguments.Property == TextElement.FontFamilyProperty || arguments.Property == TextElement.FontSizeProperty
            || arguments.Property == TextElement.FontWeightProperty || arguments.Property == TextElement.ForegroundProperty)
        {
            InvalidateMeasure();
            InvalidateVisual();
        }
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        shown = Fitted(availableSize.Width);
        var formatted = Format(shown);
        return new Size(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
    }

    protected override void OnRender(DrawingContext drawingContext) => drawingContext.DrawText(Format(shown), new Point(0, 0));

    /// <summary>
    /// The whole text when it fits; else the most characters that fit with an ellipsis, split evenly between
    /// the start and the end (the start gets the odd one).
    /// </summary>
    private string Fitted(double width)
    {
        if (Format(text).WidthIncludingTrailingWhitespace <= width) return text;
        int low = 0, high = text.Length - 1;
        while (low < high)
        {
            var kept = (low + high + 1) / 2;
            if (Format(Middle(text, kept)).WidthIncludingTrailingWhitespace <= width) low = kept;
            else high = kept - 1;
        }
        return Middle(text, low);
    }

    private static string Middle(string text, int kept) => text[..((kept + 1) / 2)] + "…" + text[(text.Length - kept / 2)..];

    private FormattedText Format(string text) => new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
        new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this), TextElement.GetFontWeight(this),
            TextElement.GetFontStretch(this)),
        TextElement.GetFontSize(this), TextElement.GetForeground(this), VisualTreeHelper.GetDpi(this).PixelsPerDip);
}
