using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>A frameless, icon-only button. It carries no visible title, so it always states what it
/// does through <see cref="Help"/> (a tooltip) as well as automation text.</summary>
public sealed class IconButton : Button
{
    public IconButton() : this("clock", string.Empty, null) { }

    private readonly SymbolImage image = TextStyles.Secondary(new SymbolImage());

    public IconButton(string systemImage, string help, System.Action action = null)
    {
        ThemePalette.Install();
        // Resource reference rather than a direct lookup, so the style follows later theme
        // changes.
        SetResourceReference(StyleProperty, "PlainButtonStyle");
        Padding = new Thickness(3);
        Content = image;
        // Set after Content so the symbol is applied to the image already placed in the button.
        SystemImage = systemImage;
        Help = help;
        Action = action;
        // Action is read per click, so a null Action leaves the click inert rather than throwing.
        Click += (_, _) => Action?.Invoke();
    }

    /// <summary>The symbol name.</summary>
    public string SystemImage
    {
        get => image.SystemImage ?? string.Empty;
        set => image.SystemImage = value;
    }

    /// <summary>The symbol's drawn height in logical pixels.</summary>
    public double ImageSize
    {
        get => image.Size;
        set => image.Size = value;
    }

    /// <summary>What the button does. Doubles as its tooltip and automation name, so an
    /// icon-only button is never anonymous to assistive technology.</summary>
    public string Help
    {
        // Returns empty when the tooltip was replaced by something other than a string.
        get => ToolTip as string ?? string.Empty;
        set
        {
            ToolTip = value;
            // Kept in step with the tooltip, since the button has no visible text for automation
            // to fall back on.
            AutomationProperties.SetName(this, value);
        }
    }

    public System.Action Action { get; set; }
}
