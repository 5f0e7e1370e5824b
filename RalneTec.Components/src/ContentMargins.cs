using System.Windows;

namespace RalneTec.Components;

/// <summary>The content insets a scroll view hands down to everything inside it.</summary>
public static class ContentMargins
{
    /// <summary>The bottom inset of the enclosing scroll view's content, inherited down the tree.</summary>
    public static readonly DependencyProperty ScrollBottomProperty = DependencyProperty.RegisterAttached(
        "ScrollBottom", typeof(double), typeof(ContentMargins),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.Inherits));

    public static double GetScrollBottom(DependencyObject element) =>
        (double)element.GetValue(ScrollBottomProperty);

    public static void SetScrollBottom(DependencyObject element, double value) =>
        element.SetValue(ScrollBottomProperty, value);
}
