using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// An error message: body text in red, wrapping.
public sealed class ErrorText : TextBlock
{
    public ErrorText(string text)
    {
        Text = text;
        this.BodyTextStyle().Foreground(PaletteColor.Red).Wrapping();
    }
}
