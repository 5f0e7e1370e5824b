/*
 * Lays out the trends page as a vertically scrolling stack: the chart elements come first,
 * followed by titled "Bests and streaks" and "Recommendations" sections. The three slots are
 * dependency properties registered through LayoutSlots. The chart and bests lists pass callbacks
 * that refill the outer stack or the bests stack. The recommendations slot passes a selector that
 * returns its Border host. The parameterless constructor builds the fixed tree once and arranges
 * it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using RalneTec.Components;

namespace RalneTec.Layout;

public sealed class TrendsPageLayout : Decorator {
	/// <summary>
	/// The callback rebuilds the whole outer stack, because charts sit ahead of both sections.
	/// </summary>
	public static readonly DependencyProperty ChartsProperty =
		LayoutSlots.RegisterList<TrendsPageLayout>(nameof(Charts), static (TrendsPageLayout layout) => layout.Arrange());
	public static readonly DependencyProperty BestsAndStreaksProperty =
		LayoutSlots.RegisterList<TrendsPageLayout>(nameof(BestsAndStreaks), static (TrendsPageLayout layout) => layout.ArrangeBestsAndStreaks());
	public static readonly DependencyProperty RecommendationsProperty =
		LayoutSlots.Register<TrendsPageLayout>(nameof(Recommendations), static (TrendsPageLayout layout) => layout.recommendationsHost);

	private readonly PageSection bestsAndStreaksSection;
	private readonly PageSection recommendationsSection;
	private readonly Border recommendationsHost = new Border();
	private readonly VStack bestsAndStreaksHost = new VStack(18);

	private readonly VStack sections = new VStack(28) {
		Margin = new Thickness(24, 20, 24, 20)
	};

	public TrendsPageLayout() {
		ThemePalette.Install();
		bestsAndStreaksSection = new PageSection("Bests and streaks", bestsAndStreaksHost);
		recommendationsSection = new PageSection("Recommendations", recommendationsHost);
		// Disabling horizontal scrolling makes content take the viewport width instead of growing
		// sideways.
		Child = new ScrollViewer {
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
			HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
			Content = sections
		};
		Arrange();
	}

	public TrendsPageLayout(IReadOnlyList<UIElement> charts, IReadOnlyList<UIElement> bestsAndStreaks, UIElement recommendations)
		: this() {
		Charts = charts;
		BestsAndStreaks = bestsAndStreaks;
		Recommendations = recommendations;
	}

	public IReadOnlyList<UIElement> Charts {
		get { return (IReadOnlyList<UIElement>)GetValue(ChartsProperty); }
		set { SetValue(ChartsProperty, value); }
	}

	public IReadOnlyList<UIElement> BestsAndStreaks {
		get { return (IReadOnlyList<UIElement>)GetValue(BestsAndStreaksProperty); }
		set { SetValue(BestsAndStreaksProperty, value); }
	}

	public UIElement Recommendations {
		get { return (UIElement)GetValue(RecommendationsProperty); }
		set { SetValue(RecommendationsProperty, value); }
	}

	private void Arrange() {
		// Builds a new list on each call, with the charts in order followed by the two fixed
		// sections.
		LayoutSlots.Fill(sections, [.. Charts, bestsAndStreaksSection, recommendationsSection]);
	}

	private void ArrangeBestsAndStreaks() {
		LayoutSlots.Fill(bestsAndStreaksHost, BestsAndStreaks);
	}
}
