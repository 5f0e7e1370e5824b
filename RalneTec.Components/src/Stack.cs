using System.Windows;
using System.Windows.Controls;

namespace RalneTec.Components;

/// <summary>
/// A space in a stack whose length can change, while every other child stays its natural
/// length.
/// </summary>
public sealed class Spacer : FrameworkElement
{
    /// <summary>Creates a space with the given smallest length.</summary>
    public Spacer(double minLength = 0)
    {
        MinLength = minLength;
    }

    /// <summary>The smallest length, in device-independent units.</summary>
    public double MinLength { get; set; }
}

/// <summary>
/// Arranges children in a row, with a fixed spacing between each adjacent pair. A child
/// marked flexible takes any space left beside the others, up to its own natural length
/// — never more, so a neighbor the rule did not anticipate cannot be pushed out of the
/// window. A <see cref="Spacer"/> child takes space instead.
/// </summary>
public sealed class HStack : Panel
{
    /// <summary>The spacing between adjacent children, in device-independent units.</summary>
    public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(
        nameof(Spacing), typeof(double), typeof(HStack),
        new FrameworkPropertyMetadata(8.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>How children of different heights line up vertically.</summary>
    public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register(
        nameof(Alignment), typeof(VerticalAlignment), typeof(HStack),
        new FrameworkPropertyMetadata(VerticalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange));

    /// <summary>Marks a child that takes any space its neighbors' natural lengths leave free.</summary>
    public static readonly DependencyProperty IsFlexibleProperty = DependencyProperty.RegisterAttached(
        "IsFlexible", typeof(bool), typeof(HStack), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    /// <summary>Creates an empty row with the default spacing.</summary>
    public HStack()
    {
    }

    /// <summary>Creates a row with the given spacing and children.</summary>
    public HStack(double spacing, params UIElement[] children)
    {
        Spacing = spacing;
        foreach (var child in children)
        {
            if (child is not null)
            {
                Children.Add(child);
            }
        }
    }

    /// <summary>The spacing between adjacent children, in device-independent units.</summary>
    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    /// <summary>How children of different heights line up vertically.</summary>
    public VerticalAlignment Alignment
    {
        get => (VerticalAlignment)GetValue(AlignmentProperty);
        set => SetValue(AlignmentProperty, value);
    }

    /// <summary>Whether the child takes any space its neighbors' natural lengths leave free.</summary>
    public static bool GetIsFlexible(UIElement element) => (bool)element.GetValue(IsFlexibleProperty);

    /// <summary>Sets whether the child takes any space its neighbors' natural lengths leave free.</summary>
    public static void SetIsFlexible(UIElement element, bool value) => element.SetValue(IsFlexibleProperty, value);

    /// <summary>The children taking up space; a collapsed child is skipped entirely.</summary>
    private List<UIElement> VisibleChildren => Children.Cast<UIElement>()
        .Where(child => child.Visibility != Visibility.Collapsed)
        .ToList();

    protected override Size MeasureOverride(Size availableSize)
    {
        var children = VisibleChildren;
        // Spacing counts only gaps between visible children: four children give three gaps, and
        // none or one child gives zero.
        var totalSpacing = Spacing * Math.Max(0, children.Count - 1);
        var fixedLength = 0.0;
        var minLength = 0.0;
        var maxHeight = 0.0;

        // First pass: every non-flexible child's natural size, and every space's minimum
        // length.
        var flexible = new List<UIElement>();
        // Children are measured with unlimited width so each reports its natural length before any
        // room is divided.
        var childConstraint = new Size(double.PositiveInfinity, availableSize.Height);
        foreach (var child in children)
        {
            if (child is Spacer spacer)
            {
                // A spacer is measured at zero; its length comes only from MinLength here and from
                // leftover room when arranging.
                spacer.Measure(new Size(0, 0));
                minLength += spacer.MinLength;
                continue;
            }
            if (GetIsFlexible(child))
            {
                child.Measure(childConstraint);
                flexible.Add(child);
                continue;
            }
            child.Measure(childConstraint);
            fixedLength += child.DesiredSize.Width;
            maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
        }

        // Second pass: hand the flexible children what is left between the fixed children
        // and the spaces' minimum lengths — no more.
        var room = Math.Max(
            0,
            availableSize.Width
                - fixedLength
                - totalSpacing
                - minLength);
        var flexibleNeed = flexible.Sum(child => child.DesiredSize.Width);
        var grantedLength = 0.0;
        foreach (var child in flexible)
        {
            // Example: room 100 with flexible naturals 150 and 50 (need 200) grants 75 and 25,
            // each half its natural length.
            if (flexibleNeed > room)
            {
                // Not enough to give everyone their natural length, so share proportionally — never
                // past it, so a neighbor is squeezed rather than pushed out of the window.
                var granted = flexibleNeed > 0 ? room * child.DesiredSize.Width / flexibleNeed : 0;
                // Remeasuring with the granted width lets the child wrap or trim; the DesiredSize
                // read next is the reduced one.
                child.Measure(new Size(granted, availableSize.Height));
            }
            // Otherwise the natural size measured in the first pass stands.
            grantedLength += child.DesiredSize.Width;
            maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
        }

        // The reported width includes spacers only at their minimum; any extra room goes to them
        // in arrange.
        return new Size(fixedLength + grantedLength + totalSpacing + minLength, maxHeight);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var children = VisibleChildren;
        var spaces = children.OfType<Spacer>().ToList();
        // Flexible children are counted at the DesiredSize from measure, so a shrunk child stays
        // shrunk here.
        var occupied = children.Where(child => child is not Spacer).Sum(child => child.DesiredSize.Width)
            + Spacing * Math.Max(0, children.Count - 1)
            + spaces.Sum(spacer => spacer.MinLength);
        // Leftover width is split evenly between spacers: 90 left over with three spacers adds 30
        // to each MinLength.
        var spaceLength = spaces.Count > 0 ? Math.Max(0, finalSize.Width - occupied) / spaces.Count : 0;

        var x = 0.0;
        foreach (var child in children)
        {
            var length = child is Spacer spacer ? spacer.MinLength + spaceLength : child.DesiredSize.Width;
            // Stretch fills the full height; other alignments never exceed the row's height even
            // if the child wanted more.
            var height = Alignment == VerticalAlignment.Stretch
                ? finalSize.Height
                : Math.Min(child.DesiredSize.Height, finalSize.Height);
            var top = Alignment switch
            {
                VerticalAlignment.Top or VerticalAlignment.Stretch => 0,
                VerticalAlignment.Bottom => finalSize.Height - height,
                _ => (finalSize.Height - height) / 2,
            };
            child.Arrange(new Rect(x, top, length, height));
            // Spacing is added after every child, including the last, but nothing is placed after
            // it, so it never shows.
            x += length + Spacing;
        }
        return finalSize;
    }
}

/// <summary>
/// Arranges children in a column, with a fixed spacing between each adjacent pair. A
/// <see cref="Spacer"/> child takes any space left beside the others.
/// </summary>
public sealed class VStack : Panel
{
    /// <summary>The spacing between adjacent children, in device-independent units.</summary>
    public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(
        nameof(Spacing), typeof(double), typeof(VStack),
        new FrameworkPropertyMetadata(8.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>How children of different widths line up horizontally.</summary>
    public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register(
        nameof(Alignment), typeof(HorizontalAlignment), typeof(VStack),
        new FrameworkPropertyMetadata(HorizontalAlignment.Stretch, FrameworkPropertyMetadataOptions.AffectsArrange));

    /// <summary>Creates an empty column with the default spacing.</summary>
    public VStack()
    {
    }

    /// <summary>Creates a column with the given spacing and children.</summary>
    public VStack(double spacing, params UIElement[] children)
    {
        Spacing = spacing;
        foreach (var child in children)
        {
            if (child is not null)
            {
                Children.Add(child);
            }
        }
    }

    /// <summary>The spacing between adjacent children, in device-independent units.</summary>
    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    /// <summary>How children of different widths line up horizontally.</summary>
    public HorizontalAlignment Alignment
    {
        get => (HorizontalAlignment)GetValue(AlignmentProperty);
        set => SetValue(AlignmentProperty, value);
    }

    /// <summary>The children taking up space; a collapsed child is skipped entirely.</summary>
    private List<UIElement> VisibleChildren => Children.Cast<UIElement>()
        .Where(child => child.Visibility != Visibility.Collapsed)
        .ToList();

    protected override Size MeasureOverride(Size availableSize)
    {
        var children = VisibleChildren;
        // This running total starts as the gaps and then accumulates every child's height and
        // spacer minimum, becoming the desired height.
        var height = Spacing * Math.Max(0, children.Count - 1);
        var maxWidth = 0.0;
        foreach (var child in children)
        {
            if (child is Spacer spacer)
            {
                spacer.Measure(new Size(0, 0));
                height += spacer.MinLength;
                continue;
            }
            // Children get the column's width but unlimited height, so each reports its natural
            // height.
            child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
            height += child.DesiredSize.Height;
            maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
        }
        return new Size(maxWidth, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var children = VisibleChildren;
        var spaces = children.OfType<Spacer>().ToList();
        var occupied = children.Where(child => child is not Spacer).Sum(child => child.DesiredSize.Height)
            + Spacing * Math.Max(0, children.Count - 1)
            + spaces.Sum(spacer => spacer.MinLength);
        // Leftover height is split evenly between spacers, as in the row panel.
        var spaceLength = spaces.Count > 0 ? Math.Max(0, finalSize.Height - occupied) / spaces.Count : 0;

        var y = 0.0;
        foreach (var child in children)
        {
            var length = child is Spacer spacer ? spacer.MinLength + spaceLength : child.DesiredSize.Height;
            // Stretch gives every child the full width; otherwise a child is capped at the
            // column's width.
            var width = Alignment == HorizontalAlignment.Stretch
                ? finalSize.Width
                : Math.Min(child.DesiredSize.Width, finalSize.Width);
            var left = Alignment switch
            {
                HorizontalAlignment.Left or HorizontalAlignment.Stretch => 0,
                HorizontalAlignment.Right => finalSize.Width - width,
                _ => (finalSize.Width - width) / 2,
            };
            child.Arrange(new Rect(left, y, width, length));
            y += length + Spacing;
        }
        return finalSize;
    }
}
