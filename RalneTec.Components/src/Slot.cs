using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalneTec.Components;

/// <summary>Frees an element from whatever currently holds it, so it can be placed somewhere new.</summary>
public static class Slot
{
    /// <summary>Removes the element from its logical and visual parents, and returns it.</summary>
    public static T Detached<T>(T element) where T : UIElement
    {
        var logicalParent = LogicalTreeHelper.GetParent(element);
        if (logicalParent != null)
        {
            // The logical parent goes first; removing from a panel usually clears the visual link
            // too, so the visual step often finds none.
            Remove(logicalParent, element);
        }
        var visualParent = VisualTreeHelper.GetParent(element);
        if (visualParent != null)
        {
            Remove(visualParent, element);
        }
        return element;
    }

    private static void Remove(DependencyObject parent, UIElement element)
    {
        // Parents of other kinds are left untouched, and the element may then still be attached.
        switch (parent)
        {
            case Panel panel:
                panel.Children.Remove(element);
                break;
            // The identity check stops a parent whose child has already changed from losing that
            // other child.
            case Decorator decorator when decorator.Child == element:
                decorator.Child = null;
                break;
            case ContentControl contentControl when contentControl.Content == element:
                contentControl.Content = null;
                break;
            case ContentPresenter presenter when presenter.Content == element:
                presenter.Content = null;
                break;
        }
    }
}
