using System.Windows;

namespace RalneTec.Components;

/// <summary>
/// Terse construction helpers for the library's stack panels.
/// </summary>
public static class StackExtensions
{
    /// <summary>
    /// Marks the element as flexible in an <see cref="HStack"/>: it shares the room its
    /// neighbors leave free, up to its own natural length.
    /// </summary>
    public static T Flexible<T>(this T element) where T : UIElement
    {
        // This only sets the attached property; an element outside an HStack ignores it.
        HStack.SetIsFlexible(element, true);
        return element;
    }
}
