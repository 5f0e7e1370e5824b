/*
 * Builds the activity dials, the filter bar and the row table once, then keeps them in step with
 * the model both ways. Controls write user edits into the model: search text and threshold replace
 * Filters with a modified copy, and kind toggles call SetKindShown. Update runs at construction
 * and on every model change. It pushes the model's state back into the controls and chooses
 * whether the layout shows the table or one of the two empty states.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RalneTec.Components;
using RalneTec.Layout;
using RalneTec.PageModels;

namespace RalneTec.Pages;

/// <summary>
/// Activity: the meter dials, the search-and-filter strip, and the three-state
/// content area (data table / nothing-matches / no-activity).
/// </summary>
public sealed class ActivityPage : PageView
{
    readonly ActivityPageModel model;
    readonly MeterDialRow dials;
    readonly SearchField search;
    /// <summary>
    /// Holds one toggle per ActivityRowKind value, so Update can set each toggle's on state again
    /// later.
    /// </summary>
    readonly Dictionary<ActivityRowKind, FilterToggle> kindToggles = new();
    readonly MenuPicker<ShortSessionThreshold> thresholdPicker;
    readonly FilterSummary summary = new();
    readonly FilterBar filterBar;
    readonly DataTable table;
    readonly EmptyState noActivity = new(
        "tray", "No activity yet",
        "Sessions and system events appear here as they are logged.");
    readonly EmptyState nothingMatches = new(
        "line.3.horizontal.decrease.circle", "Nothing matches",
        "Every loaded row is hidden by the current filters.");
    readonly ActivityPageLayout layout;

    public ActivityPage(ActivityPageModel model) : base(model)
    {
        this.model = model;
        dials = new MeterDialRow(model.MeterDials);

        search = new SearchField(model.Filters.SearchText, "Search apps, titles, hosts");
        // Copies the filter record with only SearchText changed and assigns it back, so the other
        // filter settings are kept.
        search.TextChanged += (_, text) => model.Filters = model.Filters with { SearchText = text };

        var controls = new List<UIElement>();
        foreach (ActivityRowKind kind in Enum.GetValues<ActivityRowKind>())
        {
            var toggle = new FilterToggle(kind.Title(), model.IsKindShown(kind));
            // Each foreach iteration captures its own kind, so a toggle only ever changes the
            // visibility of its own row kind.
            toggle.IsOnChanged += (_, isOn) => model.SetKindShown(kind, isOn);
            kindToggles[kind] = toggle;
            controls.Add(toggle);
        }

        thresholdPicker = new MenuPicker<ShortSessionThreshold>(
            "Hide under",
            Enum.GetValues<ShortSessionThreshold>(),
            model.Filters.ShortSessionThreshold,
            threshold => threshold.Title());
        thresholdPicker.SelectionChanged += (_, threshold) =>
            model.Filters = model.Filters with { ShortSessionThreshold = threshold };
        controls.Add(thresholdPicker);

        // The summary slot starts null, and Update installs the summary only when the model
        // reports summary text.
        filterBar = new FilterBar(search, controls, null);

        table = new DataTable(model.Rows, model.LoadMoreAction);
        layout = new ActivityPageLayout(dials, filterBar, table);
        Child = layout;
        Update();
    }

    protected override void Update()
    {
        dials.Dials = model.MeterDials;

        ActivityFilters filters = model.Filters;
        // Text is written back only when it differs, so the edit that raised this update isn't fed
        // back into the search field.
        if (search.Text != filters.SearchText)
        {
            search.Text = filters.SearchText;
        }
        foreach ((ActivityRowKind kind, FilterToggle toggle) in kindToggles)
        {
            toggle.IsOn = model.IsKindShown(kind);
        }
        thresholdPicker.Selection = filters.ShortSessionThreshold;

        if (model.FilterSummary is { } summaryText)
        {
            summary.Text = summaryText;
            // Reset is offered only when the filters differ from the standard set; with standard
            // filters the summary shows without a reset action.
            summary.OnReset = filters.IsStandard ? null : model.ResetFilters;
            filterBar.Summary = summary;
        }
        else
        {
            filterBar.Summary = null;
        }

        table.Rows = model.Rows;
        table.OnLoadMore = model.LoadMoreAction;

        // Zero total rows shows the no-activity state. Rows that exist but are all filtered out
        // show nothing-matches. Otherwise the table is shown. For example, TotalRowCount 40 with
        // Rows.Count 0 gives nothingMatches.
        layout.Stream = model.TotalRowCount switch
        {
            0 => noActivity,
            _ when model.Rows.Count == 0 => nothingMatches,
            _ => table
        };
    }
}
