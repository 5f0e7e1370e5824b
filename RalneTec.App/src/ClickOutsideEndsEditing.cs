/*
 * Registers one class-level handler for left mouse presses on every Window. When a text box or
 * password box has keyboard focus and the press lands outside any text input, it clears that
 * focus. It decides this by walking up from the clicked element to the root.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RalneTec.App;

/// <summary>
/// Removes keyboard focus when a mouse click lands outside the current editable
/// text, so the insertion caret cannot stay visible after the pointer moves away.
/// </summary>
internal static class ClickOutsideEndsEditing
{
    static bool isInstalled;

    public static void Install()
    {
        // Repeated calls do nothing, so the handler is registered only once.
        if (isInstalled) return;
        isInstalled = true;
        EventManager.RegisterClassHandler(
            typeof(Window),
            UIElement.PreviewMouseDownEvent,
            new MouseButtonEventHandler(EndEditingIfClickIsOutsideText));
    }

    static void EndEditingIfClickIsOutsideText(object sender, MouseButtonEventArgs arguments)
    {
        if (arguments.ChangedButton != MouseButton.Left) return;
        if (Keyboard.FocusedElement is not DependencyObject focusedElement) return;
        if (!IsTextInput(focusedElement)) return;
        // Clicks inside any text input, including a different one, keep focus and let the normal
        // focus change happen.
        if (arguments.OriginalSource is DependencyObject clickedElement && IsInsideTextInput(clickedElement)) return;
        // Clears the logical focus in the element's focus scope, then the keyboard focus.
        FocusManager.SetFocusedElement(FocusManager.GetFocusScope(focusedElement), null);
        Keyboard.ClearFocus();
    }

    static bool IsTextInput(DependencyObject element) => element is
        TextBoxBase or
        PasswordBox;

    static bool IsInsideTextInput(DependencyObject element)
    {
        for (var current = element; current is not null; current = Parent(current))
            if (IsTextInput(current)) return true;
        return false;
    }

    static DependencyObject Parent(DependencyObject element)
    {
        // Walks the visual tree for visuals and falls back to the logical tree. Non-visual
        // elements, such as text content, use only the logical tree.
        return element is Visual or Visual3D
            ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element)
            : LogicalTreeHelper.GetParent(element);
    }
}
