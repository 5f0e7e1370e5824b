using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// A notice that needs the reader's attention without being an error: body text in orange, wrapping.
public sealed class NoticeText : TextBlock
{
    public NoticeText(string text)
    {
        Text = text;
        this.BodyTextStyle().Foreground(PaletteColor.Orange).Wrapping();
    }
}
