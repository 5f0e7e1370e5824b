using RalneTec.Components;
using System.Windows.Controls;

namespace RalneTec.Components;

/// <summary>The button for a view's main affirmative action, filled with the accent colour.</summary>
public sealed class PrimaryButton : Button
{
    private readonly TextBlock label = new();

    public PrimaryButton(string title, System.Action action)
    {
        ThemePalette.Install();
        // The theme's accent button style, by resource reference so it follows theme swaps.
        SetResourceReference(StyleProperty, "AccentButtonStyle");
        label.Text = title;
        Content = label;
        Click += (_, _) => action?.Invoke();
    }

    public string Title
    {
        get => label.Text;
        set => label.Text = value;
    }
}
