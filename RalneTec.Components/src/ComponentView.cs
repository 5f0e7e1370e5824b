using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// A component whose rendered tree changes with its state: it builds that tree in code, and
/// <see cref="Refresh"/> discards and rebuilds it.
/// </summary>
public abstract class ComponentView : Decorator
{
    /// <summary>Builds the component's current view tree - called again on every change.</summary>
    protected abstract UIElement Build();

    /// <summary>Installs the shared stylesheet, like every control.</summary>
    protected ComponentView()
    {
        ThemePalette.Install();
        // The decorator itself takes no focus; focus goes to the controls it builds.
        Focusable = false;
    }

    /// <summary>Rebuilds the content after this component's properties change.</summary>
    protected void Refresh() => Child = Build();

    /// <summary>
    /// Declares a dependency property whose change triggers <see cref="Refresh"/>, so every write path - setter,
    /// direct <c>SetValue</c> or a binding - rebuilds the component.
    /// </summary>
    protected static DependencyProperty Property<TOwner, TValue>(string name, TValue defaultValue = default!)
        where TOwner : ComponentView => DependencyProperty.Register(name, typeof(TValue), typeof(TOwner),
            new PropertyMetadata(defaultValue, (element, _) => ((ComponentView)element).Refresh()));
}
