using RalneTec.Components;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>A button for an irreversible, destructive action. Its label is drawn in the destructive
/// colour, so it still reads as a button but is plainly not the app's primary affirmative action.</summary>
public sealed class DestructiveButton : Button
{
    /// <summary>
    /// The parameterless form leaves Action null; a click then does nothing until one is assigned.
    /// </summary>
    public DestructiveButton() : this(string.Empty, null) { }

    private readonly TextBlock label = TextStyles.Foreground(new TextBlock(), PaletteColor.Red);

    public DestructiveButton(string title, System.Action action)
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
