using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// An error message: body text in red, wrapping.
public sealed class ErrorText : TextBlock
{
    /// An empty message, for callers that set the text later.
    public ErrorText() : this(string.Empty) { }

    public ErrorText(string text)
    {
        Text = text;
        this.BodyTextStyle().Foreground(PaletteColor.Red).Wrapping();
    }
}
