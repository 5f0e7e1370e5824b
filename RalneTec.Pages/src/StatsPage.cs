/*
 * Builds the Stats tab: a range picker, a period navigator and seven content controls, all created
 * once and bound to a StatsPageModel. On every pass, Update first copies the range and period
 * state into the picker and the navigator. It then does one of two things. While the model reports
 * loading, it switches the layout to a list of skeleton sections made in advance. Otherwise it
 * fills the content controls from model.Sections and model.Rhythm and switches the layout to the
 * real sections. The layout's list is compared by reference, so it is reassigned only when the
 * page changes between the two modes.
 */
using System.Windows;
using RalneTec.Components;
using RalneTec.Core;
using RalneTec.Layout;
using RalneTec.PageModels;

namespace RalneTec.Pages;

/// <summary>
/// The Stats tab: a range picker, period navigation and seven themed sections of tiles, charts and shares.
/// While the bundle is being built the sections are shown with loading tiles instead.
/// </summary>
public sealed class StatsPage : PageView
{
    private readonly StatsPageModel model;
    private readonly RangePicker picker;
    private readonly PeriodNavigator navigator;
    private readonly StatTileGrid time;
    private readonly StatTileGrid focus;
    private readonly StatTileGrid habits;
    private readonly RhythmChart rhythm;
    private readonly ShareBarList modes;
    private readonly ShareBarList purposes;
    private readonly ShareBarList apps;
    private readonly IReadOnlyList<UIElement> sections;
    private readonly IReadOnlyList<UIElement> loadingSections;
    private readonly StatsPageLayout layout;

    /// <summary>Creates the Stats tab bound to <paramref name="model"/>.</summary>
    public StatsPage(StatsPageModel model)
        : base(model)
    {
        this.model = model;

        picker = new RangePicker(model.Range, StatsPageModel.Ranges);
        // A selection made by the user goes to the model through SetRange, and Update later writes
        // model.Range back into the picker.
        picker.SelectionChanged += (_, range) => model.SetRange(range);

        // The navigator gets the model's GoBack and GoForward methods as its button actions.
        navigator = new PeriodNavigator(model.PeriodLabel, model.CanGoForward, model.GoBack, model.GoForward);

        time = new StatTileGrid();
        focus = new StatTileGrid();
        habits = new StatTileGrid();
        rhythm = new RhythmChart();
        modes = new ShareBarList();
        purposes = new ShareBarList();
        apps = new ShareBarList();

        // This list is built once, and Update reuses these same section instances each time it
        // shows real content.
        sections =
        [
            new PageSection("Time", time),
            new PageSection("Focus", focus),
            new PageSection("Habits", habits),
            new PageSection("Daily rhythm", rhythm),
            new PageSection("Modes", modes),
            new PageSection("Purposes", purposes),
            new PageSection("Top apps", apps),
        ];

        // Loading mode: skeleton tiles in every section; the range picker and navigator stay live.
        loadingSections = StatsPageModel.SectionTitles.Select(title =>
            (UIElement)new PageSection(title, new StatTileGrid(model.LoadingTiles))).ToArray();

        // The layout starts with the skeleton sections, and the Update call that follows replaces
        // them at once if the model is not loading.
        layout = new StatsPageLayout(picker, navigator, loadingSections);
        Child = layout;

        Update();
    }

    /// <inheritdoc />
    protected override void Update()
    {
        picker.Selection = model.Range;

        navigator.Label = model.PeriodLabel;
        navigator.CanGoForward = model.CanGoForward;

        // While the model is loading, the content controls are left alone and keep their previous
        // data until loading ends.
        if (model.IsLoading)
        {
            // ReferenceEquals checks identity, so Sections is assigned only when the layout does
            // not already hold this exact list.
            if (!ReferenceEquals(layout.Sections, loadingSections))
            {
                layout.Sections = loadingSections;
            }

            return;
        }

        time.Tiles = model.Sections.Time;
        focus.Tiles = model.Sections.Focus;
        habits.Tiles = model.Sections.Habits;
        rhythm.Points = model.Rhythm;
        modes.Bars = model.Sections.Modes;
        purposes.Bars = model.Sections.Purposes;
        apps.Bars = model.Sections.Apps;

        if (!ReferenceEquals(layout.Sections, sections))
        {
            layout.Sections = sections;
        }
    }

    /// <inheritdoc />
    protected override void PageDidAppear() => model.PageDidAppear();

    /// <inheritdoc />
    protected override void PageDidDisappear() => model.PageDidDisappear();
}
