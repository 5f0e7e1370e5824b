using RalneTec.Components;
using System.Windows.Controls;

namespace RalneTec.Components;

/// <summary>A plain button for an action beside or below the main one.</summary>
public sealed class SecondaryButton : Button
{
    public SecondaryButton(string title, System.Action action)
    {
        ThemePalette.Install();
        // Takes the implicit Button style by resource reference, so the derived type still looks
        // like a plain button and follows theme swaps.
        SetResourceReference(StyleProperty, typeof(Button));
        Content = new TextBlock { Text = title };
        Click += (_, _) => action?.Invoke();
    }
}
