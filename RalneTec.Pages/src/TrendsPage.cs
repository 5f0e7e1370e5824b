/*
 * Builds the Trends tab: one chart section for each TrendChart value, plus streak tiles,
 * personal-best tiles and recommendations. ChartControls.Make reads each chart's state, wires that
 * chart's picker and navigator to model calls that carry the chart, and chooses a line or bar
 * canvas based on the content kind at creation time. Update either shows a fixed loading empty
 * state as Child, or pushes each chart's state and the tile and recommendation data and then puts
 * the layout back as Child. UpdateBanner wraps a Banner, refreshes its message, and collapses
 * itself whenever the model is not showing.
 */
using System.Windows;
using RalneTec.Components;
using RalneTec.Core;
using RalneTec.Layout;
using RalneTec.PageModels;

namespace RalneTec.Pages;

/// <summary>
/// The Trends tab: one chart per trend (each with its own range and period state), streaks, personal bests and recommendations.
/// </summary>
public sealed class TrendsPage : PageView
{
    private readonly TrendsPageModel model;
    /// <summary>
    /// Keyed by chart so that Update can fetch each chart's state from model.State.
    /// </summary>
    private readonly Dictionary<TrendChart, ChartControls> controls = [];
    private readonly StatTileGrid streaks;
    private readonly StatTileGrid personalBests;
    private readonly RecommendationList recommendations;
    /// <summary>
    /// Created once and reused as Child each time history is loading.
    /// </summary>
    private readonly EmptyState loadingHistory = new(
        "hourglass", "Loading history", "Reading the last 30 days of activity.");
    private readonly TrendsPageLayout layout;

    /// <summary>Creates the Trends tab bound to <paramref name="model"/>.</summary>
    public TrendsPage(TrendsPageModel model)
        : base(model)
    {
        this.model = model;

        var sections = new List<UIElement>();
        // Enum.GetValues returns the values in order of their underlying numbers, so that order
        // fixes the order of the sections.
        foreach (var chart in Enum.GetValues<TrendChart>())
        {
            var sectionControls = ChartControls.Make(chart, model);
            controls[chart] = sectionControls;
            sections.Add(sectionControls.Section);
        }

        streaks = new StatTileGrid("Streaks", null, model.StreakTiles);
        personalBests = new StatTileGrid("Personal bests", BestsAndStreaksTiles.PersonalBestsCaption, model.PersonalBestTiles);
        recommendations = new RecommendationList(model.Recommendations);

        // The layout is built here but becomes Child only in Update, once history is no longer
        // loading.
        layout = new TrendsPageLayout(
            sections,
            [streaks, personalBests],
            recommendations);

        Update();
    }

    /// <inheritdoc />
    protected override void Update()
    {
        // While history loads, the charts and tiles are not updated, and the loading state
        // replaces the whole layout.
        if (model.IsLoadingHistory)
        {
            Child = loadingHistory;
            return;
        }

        foreach (var (chart, sectionControls) in controls)
        {
            sectionControls.Update(model.State(chart));
        }

        streaks.Tiles = model.StreakTiles;
        personalBests.Tiles = model.PersonalBestTiles;
        recommendations.Recommendations = model.Recommendations;

        // Child is set on every completed pass, which also restores the layout after a loading
        // pass replaced it.
        Child = layout;
    }

    /// <inheritdoc />
    protected override void PageDidAppear() => model.PageDidAppear();

    /// <inheritdoc />
    protected override void PageDidDisappear() => model.PageDidDisappear();

    /// <summary>One chart section's interactive controls plus the canvas updates needed on each pass.</summary>
    private sealed class ChartControls
    {
        private readonly RangePicker picker;
        private readonly PeriodNavigator navigator;
        /// <summary>
        /// Make sets only one of bars and lines; the other stays null.
        /// </summary>
        private readonly StackedBarChart? bars;
        private readonly LineChart? lines;

        public ChartControls(ChartSection section, RangePicker picker, PeriodNavigator navigator, StackedBarChart? bars, LineChart? lines)
        {
            this.picker = picker;
            this.navigator = navigator;
            this.bars = bars;
            this.lines = lines;
            Section = section;
        }

        /// <summary>The assembled section, whose order stays fixed while the content inside changes.</summary>
        public ChartSection Section { get; }

        /// <summary>Builds the controls for <paramref name="chart"/> wired to <paramref name="model"/>.</summary>
        public static ChartControls Make(TrendChart chart, TrendsPageModel model)
        {
            var state = model.State(chart);

            // Unlike the Stats page, this passes null for ranges.
            var picker = new RangePicker(state.Range, ranges: null);
            // The captured chart sends this picker's selection to the right chart's state in the
            // model.
            picker.SelectionChanged += (_, range) => model.SetRange(range, chart);
            var navigator = new PeriodNavigator(state.PeriodLabel, state.CanGoForward,
                () => model.GoBack(chart), () => model.GoForward(chart));

            StackedBarChart? bars = null;
            LineChart? lines = null;

            UIElement canvas;
            // The canvas type is fixed here from the content present at creation, and it cannot
            // change on later updates.
            if (state.Content is TrendChartContent.Lines)
            {
                // The chart starts with no series and with a fixed vertical range from
                // Meters.MinimumScore to Meters.MaximumScore; the Update call below fills in the
                // data.
                lines = new LineChart([], state.Period, state.Range, new ClosedRange<double>(Meters.MinimumScore, Meters.MaximumScore), state.IsLoading);
                canvas = lines;
            }
            else
            {
                bars = new StackedBarChart([], state.Period, state.Range, state.IsLoading);
                canvas = bars;
            }

            var section = new ChartSection(chart.Title(), picker, navigator, canvas);
            var controls = new ChartControls(section, picker, navigator, bars, lines);
            // Calling Update here fills the canvas with the current data right away, instead of
            // leaving the empty series passed to its constructor.
            controls.Update(state);
            return controls;
        }

        /// <summary>Applies <paramref name="state"/> to the controls and canvas.</summary>
        public void Update(TrendChartState state)
        {
            picker.Selection = state.Range;
            navigator.Label = state.PeriodLabel;
            navigator.CanGoForward = state.CanGoForward;

            switch (state.Content)
            {
                // The when guards mean that if the content kind no longer matches the canvas that
                // was built, neither case runs, and only the picker and navigator change while the
                // chart keeps its old data.
                case TrendChartContent.Bars chartContent when bars is not null:
                    bars.Buckets = chartContent.Buckets;
                    bars.Period = state.Period;
                    bars.Range = state.Range;
                    bars.IsLoading = state.IsLoading;
                    break;

                case TrendChartContent.Lines chartContent when lines is not null:
                    lines.Series = chartContent.Series;
                    lines.Period = state.Period;
                    lines.Range = state.Range;
                    lines.IsLoading = state.IsLoading;
                    break;
            }
        }
    }
}

/// <summary>The update-available banner: the new version's plain-language message with an install button.</summary>
public sealed class UpdateBanner : PageView
{
    private readonly UpdateBannerModel model;
    private readonly Banner banner;

    /// <summary>Creates the banner bound to <paramref name="model"/>.</summary>
    public UpdateBanner(UpdateBannerModel model)
        : base(model)
    {
        this.model = model;
        // The install and dismiss buttons call straight into the model; Update below refreshes the
        // message after that.
        banner = new Banner(model.Message, "Restart to Update", model.Install, dismiss: model.Dismiss)
        {
            Symbol = "arrow.down.circle",
        };
        Child = banner;
        Update();
    }

    /// <inheritdoc />
    protected override void Update()
    {
        banner.Message = model.Message;
        // Collapsed removes the banner from layout entirely, so it takes up no space while hidden.
        Visibility = model.IsShowing ? Visibility.Visible : Visibility.Collapsed;
    }
}
