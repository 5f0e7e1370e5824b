using RalneTec.Components;
using System.Windows.Controls;

namespace RalneTec.Components;

/// <summary>A plain button for an action beside or below the main one.</summary>
public sealed class SecondaryButton : Button
{
    /// <summary>
    /// The parameterless form leaves Action null; a click then does nothing until one is assigned.
    /// </summary>
    public SecondaryButton() : this(string.Empty, null) { }

    private readonly TextBlock label = new();

    public SecondaryButton(string title, System.Action action)
    {
        ThemePalette.Install();
        // Takes the implicit Button style by resource reference, so the derived type still looks
        // like a plain button and follows theme swaps.
        SetResourceReference(StyleProperty, typeof(Button));
        label.Text = title;
        Content = label;
        Action = action;
        // Reads Action at click time, so reassigning it later takes effect without rewiring.
        Click += (_, _) => Action?.Invoke();
    }

    public string Title
    {
        get => label.Text;
        set => label.Text = value;
    }

    public System.Action Action { get; set; }
}
