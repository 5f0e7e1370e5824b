using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>A text-only button for an action that is a support affordance rather than part of the
/// task at hand.</summary>
public sealed class LinkButton : Button
{
    public LinkButton() : this(string.Empty, null) { }

    public LinkButton(string title, System.Action action)
    {
        ThemePalette.Install();
        SetResourceReference(StyleProperty, "LinkButtonStyle");
        Content = title;
        Action = action;
        // Action is looked up at click time; a null Action makes the click a no-op.
        Click += (_, _) => Action?.Invoke();
        // Applied after Content is set; the caption type styles the button's text.
        TextStyles.CaptionStyle(this);
    }

    public string Title
    {
        // Empty when Content has been replaced by something that is not a string.
        get => Content as string ?? string.Empty;
        set => Content = value;
    }

    public System.Action Action { get; set; }
}
