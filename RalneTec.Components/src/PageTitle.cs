using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// A page title, in the title size and semibold.
public sealed class PageTitle : TextBlock
{
    /// An empty title, for `Build()` methods that configure the text after construction.
    public PageTitle() : this(string.Empty) { }

    public PageTitle(string text)
    {
        Text = text;
        // Applied after the text is set, and the same way for both constructors.
        this.PageTitleStyle().Foreground(PaletteColor.Label);
    }
}
