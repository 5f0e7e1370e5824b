using RalneTec.Components;
using System.Windows.Controls;

namespace RalneTec.Components;

/// <summary>The button for a view's main affirmative action, filled with the accent colour.</summary>
public sealed class PrimaryButton : Button
{
    /// <summary>
    /// The parameterless form leaves Action null; a click then does nothing until one is assigned.
    /// </summary>
    public PrimaryButton() : this(string.Empty, null) { }

    private readonly TextBlock label = new();

    public PrimaryButton(string title, System.Action action)
    {
        ThemePalette.Install();
        // The theme's accent button style, by resource reference so it follows theme swaps.
        SetResourceReference(StyleProperty, "AccentButtonStyle");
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
