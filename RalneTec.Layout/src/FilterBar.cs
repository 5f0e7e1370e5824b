/*
 * Lays out a search slot, a row of filter controls and an optional summary, either all on one line
 * or with the filters wrapped onto a second line. Search and Summary go into fixed Border hosts,
 * and Filters refill an HStack through LayoutSlots, so the three visual children stay the same
 * objects for the bar's lifetime. MeasureOverride picks the mode and the search width and stores
 * them in isOneLine and searchWidth. ArrangeOverride reads those fields, so it depends on the
 * measure pass that ran before it.
 */
using System;

using System.Windows;

using System.Collections.Generic;

using System.Windows.Controls;

using System.Windows.Media;

using RalneTec.Components;

namespace RalneTec.Layout;

public sealed class FilterBar : FrameworkElement
{
    /// <summary>
    /// Assigning Search puts the element into searchHost, and each assignment to Filters replaces
    /// every child of the controls stack.
    /// </summary>
    public static readonly DependencyProperty SearchProperty = LayoutSlots.Register<FilterBar>(nameof(Search), bar => bar.searchHost);
    public static readonly DependencyProperty FiltersProperty = LayoutSlots.RegisterList<FilterBar>(nameof(Filters), bar => LayoutSlots.Fill(bar.controls, bar.Filters));
    public static readonly DependencyProperty SummaryProperty = LayoutSlots.Register<FilterBar>(nameof(Summary), bar => bar.summaryHost);
    /// <summary>
    /// The search slot is 240 wide on one line and is squeezed to no less than 160 when the filters
    /// wrap.
    /// </summary>
    public const double SearchMinimumWidth = 160, SearchMaximumWidth = 240;
    /// <summary>
    /// ItemSpacing is the gap between search and filters on one line, and LineSpacing is the
    /// vertical gap above the wrapped filter row.
    /// </summary>
    private const double ItemSpacing = 12, SpacerMinimum = 8, LineSpacing = 8;
    private readonly Border searchHost = new(), summaryHost = new();
    private readonly HStack controls = new(6);
    private bool isOneLine = true;
    private double searchWidth = SearchMaximumWidth;

    public FilterBar()
    {
        ThemePalette.Install();

        // The three hosts are added once, and VisualChildrenCount and GetVisualChild must report
        // them in this same order.
        foreach (var child in new UIElement[] { searchHost, controls, summaryHost })
        {
            AddVisualChild(child);
            AddLogicalChild(child);
        }
    }

    public FilterBar(UIElement search, IReadOnlyList<UIElement> filters, UIElement summary) : this()
    {
        Search = search;
        Filters = filters;
        Summary = summary;
    }

    public UIElement Search { get => (UIElement)GetValue(SearchProperty); set => SetValue(SearchProperty, value); }
    public IReadOnlyList<UIElement> Filters { get => (IReadOnlyList<UIElement>)GetValue(FiltersProperty); set => SetValue(FiltersProperty, value); }
    public UIElement Summary { get => (UIElement)GetValue(SummaryProperty); set => SetValue(SummaryProperty, value); }
    protected override int VisualChildrenCount => 3;
    /// <summary>
    /// Index 0 is the search host, 1 is the filter row, and any other index returns the summary
    /// host.
    /// </summary>
    protected override Visual GetVisualChild(int index) => index == 0 ? searchHost : index == 1 ? controls : summaryHost;
    protected override System.Collections.IEnumerator LogicalChildren => new UIElement[] { searchHost, controls, summaryHost }.GetEnumerator();
    /// <summary>
    /// True only when the summary host holds a child that is not collapsed, so a hidden summary
    /// takes no width.
    /// </summary>
    private bool HasSummary => summaryHost.Child is { Visibility: not Visibility.Collapsed };
    private double SummaryWidth => HasSummary ? summaryHost.DesiredSize.Width : 0;
    /// <summary>
    /// This is the space kept at the right end: the summary width plus 32 when a summary shows,
    /// otherwise a fixed 20.
    /// </summary>
    private double SummaryTail => HasSummary ? 32 + SummaryWidth : 20;

    protected override Size MeasureOverride(Size availableSize)
    {
        var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
        controls.Measure(infinite);
        summaryHost.Measure(infinite);
        // Example: filters 300 wide and a summary 100 wide give 240 + 12 + 300 + 132 = 684, so an
        // available width of 700 fits on one line and 600 wraps.
        var oneLineWidth = SearchMaximumWidth + ItemSpacing + controls.DesiredSize.Width + SummaryTail;
        // An infinite available width always passes this test, so unconstrained measuring yields
        // one line.
        isOneLine = oneLineWidth <= availableSize.Width;
        if (isOneLine)
        {
            searchWidth = SearchMaximumWidth;
            searchHost.Measure(new Size(searchWidth, double.PositiveInfinity));
            var height = Math.Max(searchHost.DesiredSize.Height, Math.Max(controls.DesiredSize.Height, summaryHost.DesiredSize.Height));
            // With infinite width the natural one-line width is reported; otherwise the bar claims
            // the full available width so the summary can sit at the right edge.
            return new(double.IsInfinity(availableSize.Width) ? oneLineWidth : availableSize.Width, height);
        }

        // The search slot shrinks to leave room for the summary tail, clamped to 160..240; with
        // width 250 and a tail of 132, the 118 left over clamps up to 160.
        searchWidth = Math.Min(SearchMaximumWidth, Math.Max(SearchMinimumWidth, availableSize.Width - SummaryTail));
        searchHost.Measure(new Size(searchWidth, double.PositiveInfinity));
        var firstLine = Math.Max(searchHost.DesiredSize.Height, summaryHost.DesiredSize.Height);
        // Width is the wider of the first line and the filter row, capped at the available width;
        // height stacks the first line, 8, and the filter row.
        return new(Math.Min(availableSize.Width, Math.Max(searchWidth + SummaryTail, controls.DesiredSize.Width)),
            firstLine + LineSpacing + controls.DesiredSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // The first-line height is recomputed exactly as measure did, so each item can be centered
        // vertically within it.
        var firstLine = isOneLine
            ? Math.Max(searchHost.DesiredSize.Height, Math.Max(controls.DesiredSize.Height, summaryHost.DesiredSize.Height))
            : Math.Max(searchHost.DesiredSize.Height, summaryHost.DesiredSize.Height);
        double Centered(UIElement element) => (firstLine - element.DesiredSize.Height) / 2;
        searchHost.Arrange(new(0, Centered(searchHost), searchWidth, searchHost.DesiredSize.Height));
        // The summary is right-aligned to the final width and clamped at x = 0 when it would not
        // fit.
        summaryHost.Arrange(new(Math.Max(0, finalSize.Width - SummaryWidth), Centered(summaryHost), SummaryWidth, summaryHost.DesiredSize.Height));
        if (isOneLine)
            controls.Arrange(new(searchWidth + ItemSpacing, Centered(controls), controls.DesiredSize.Width, controls.DesiredSize.Height));
        else controls.Arrange(new(0, firstLine + LineSpacing, controls.DesiredSize.Width, controls.DesiredSize.Height));
        return finalSize;
    }
}
