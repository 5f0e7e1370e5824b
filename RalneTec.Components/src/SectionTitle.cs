using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// A sub-group header, in the headline style.
public sealed class SectionTitle : TextBlock
{
    /// An empty title, for `Build()` methods that configure the text after construction.
    public SectionTitle() : this(string.Empty) { }

    public SectionTitle(string text)
    {
        Text = text;
        // Uses the same styling path as the other text components, so headline metrics stay in one
        // place.
        this.SectionTitleStyle().Foreground(PaletteColor.Label);
    }
}
