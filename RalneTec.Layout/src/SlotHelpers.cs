/*
 * Wires dependency properties of layout classes to their hosts. A single-element property becomes
 * the Child of a Decorator chosen by the owner, and a list property triggers a refill callback.
 * Every element passes through Slot.Detached before it is hosted. PaddedSlot is a decorator that
 * insets its one child by Padding.
 */
using System;

using System.Windows;

using System.Collections.Generic;

using System.Windows.Controls;

using RalneTec.Components;

namespace RalneTec.Layout;

internal static class LayoutSlots
{
    public static DependencyProperty Register<TOwner>(string name, Func<TOwner, Decorator> host)
        where TOwner : DependencyObject =>
        DependencyProperty.Register(name, typeof(UIElement), typeof(TOwner),
            new PropertyMetadata(null, (element, arguments) =>
                host((TOwner)element).Child = arguments.NewValue is UIElement view ? Slot.Detached(view) : null));

    public static DependencyProperty RegisterList<TOwner>(string name, Action<TOwner> onChanged)
        where TOwner : DependencyObject => DependencyProperty.Register(name, typeof(IReadOnlyList<UIElement>), typeof(TOwner),
        new PropertyMetadata(Array.Empty<UIElement>(), (element, _) => onChanged((TOwner)element)));

    public static void Fill(Panel panel, IEnumerable<UIElement> children)
    {
        // Old children are removed first, so repeated calls never duplicate them. The list is
        // enumerated, so children must not be null.
        panel.Children.Clear();
        foreach (var child in children) panel.Children.Add(Slot.Detached(child));
    }
}

/// <summary>Adds padding around one child.</summary>
internal sealed class PaddedSlot : Decorator
{
    public Thickness Padding { get; set; }

    protected override Size MeasureOverride(Size constraint)
    {
        var child = Child;
        // A null or collapsed child takes no space, and a collapsed child is still measured at
        // zero size.
        if (child is null || child.Visibility == Visibility.Collapsed) { Child?.Measure(new(0, 0)); return new(0, 0); }
        var width = Padding.Left + Padding.Right;
        var height = Padding.Top + Padding.Bottom;
        // Example: padding 8 on every side and a 100 by 100 constraint measure the child at 84 by
        // 84; a 50 by 20 child then reports 66 by 36.
        child.Measure(new(Math.Max(0, constraint.Width - width), Math.Max(0, constraint.Height - height)));
        return new(child.DesiredSize.Width + width, child.DesiredSize.Height + height);
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        var child = Child;
        if (child is not null && child.Visibility != Visibility.Collapsed)
            child.Arrange(new(Padding.Left, Padding.Top, Math.Max(0, arrangeSize.Width - Padding.Left - Padding.Right),
                Math.Max(0, arrangeSize.Height - Padding.Top - Padding.Bottom)));
        return arrangeSize;
    }
}
