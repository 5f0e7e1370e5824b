/*
 * Builds the Settings tab from a SettingsPageModel and keeps it in step with that model in both
 * directions. The constructor creates a blocklist editor, one toggle row for each event type and
 * each context metric, and an idle-minutes stepper. Each control's change event calls a setter on
 * the model. The toggle rows are also kept in dictionaries keyed by their enum value, so Update
 * can find each row again and copy the model's current values back into the controls. Update runs
 * once at the end of the constructor, so every control starts out matching the model.
 */
using System.Windows;
using RalneTec.Components;
using RalneTec.Core;
using RalneTec.Layout;
using RalneTec.PageModels;

namespace RalneTec.Pages;

/// <summary>
/// The Settings tab: trackable event types, context metric capture, idle threshold, blocklist, diagnostics.
/// </summary>
public sealed class SettingsPage : PageView
{
    private readonly SettingsPageModel model;
    private readonly BlocklistEditor blocklist;
    private readonly Dictionary<EventType, SettingToggleRow> eventTypeRows;
    private readonly Dictionary<ContextMetric, SettingToggleRow> contextMetricRows;
    private readonly SettingStepperRow idleMinutes;

    /// <summary>Creates the settings page bound to <paramref name="model"/>.</summary>
    /// <param name="reportProblem">Opens the contact form; the page model stays free of window management.</param>
    public SettingsPage(SettingsPageModel model, Action reportProblem)
        : base(model)
    {
        this.model = model;

        // The editor gets the model's add and remove methods as callbacks, so a term the user adds
        // or removes goes straight to the model rather than being kept only in the editor.
        blocklist = new BlocklistEditor(model.BlocklistTerms, model.AddBlocklistTerm, model.RemoveBlocklistTerm);

        eventTypeRows = [];
        foreach (var eventType in SettingsPageModel.EventTypes)
        {
            // A type for which CanBeDisabled returns false gets a locked row, but the row still
            // shows whatever IsEnabled currently reports for that type.
            var row = new SettingToggleRow(eventType.DisplayName(), model.IsEnabled(eventType), isLocked: !eventType.CanBeDisabled());
            // The lambda captures the foreach variable, which is a fresh variable on each
            // iteration, so each row calls SetEnabled with its own event type.
            row.IsOnChanged += (_, isOn) => model.SetEnabled(eventType, isOn);
            // If EventTypes listed the same type twice, this indexer assignment would replace the
            // first row, and only the second row would reach the layout and Update.
            eventTypeRows[eventType] = row;
        }

        contextMetricRows = [];
        foreach (var metric in SettingsPageModel.ContextMetrics)
        {
            var row = new SettingToggleRow(metric.DisplayName(), model.IsEnabled(metric), isLocked: !metric.CanBeDisabled());
            row.IsOnChanged += (_, isOn) => model.SetEnabled(metric, isOn);
            contextMetricRows[metric] = row;
        }

        // The stepper is handed AppSettings.IdleMinutesRange as its allowed range, along with the
        // model's current value.
        idleMinutes = new SettingStepperRow(
            "Count as idle after",
            model.IdleMinutes,
            AppSettings.IdleMinutesRange,
            unit: "minutes");
        idleMinutes.ValueChanged += (_, minutes) => model.IdleMinutes = minutes;

        // The sections hold the same row instances stored in the dictionaries and fields, so
        // changes Update makes to those rows show up in this layout.
        Child = new SettingsPageLayout(
        [
            new SettingsSection(
                "Blocklist",
                group: "Your data",
                footer: "Any terms here are fully blocked and purged. Case insensitive, sub-string match.",
                children: [blocklist]),
            new SettingsSection("Event types", children: [.. eventTypeRows.Values]),
            new SettingsSection("Session context", children: [.. contextMetricRows.Values]),
            new SettingsSection(
                "Idle threshold",
                footer: "Minutes without input before time counts as idle. "
                      + "Idle is derived from the session minutes when the day is computed, so changing this also recomputes today.",
                children: [idleMinutes]),
            new SettingsSection(
                "General",
                group: "Other settings",
                children:
                [
                    LeftAligned(new SecondaryButton("Download today's data", model.DownloadTodayData)),
                    LeftAligned(new SecondaryButton("Show data folder in File Explorer", model.ShowDataFolder)),
                    LeftAligned(new SecondaryButton("Report a problem…", reportProblem)),
                    TextStyles.Text(model.VersionLine, TextStyle.Caption).SecondaryCaptionStyle(),
                    LeftAligned(new DestructiveButton("Quit RalneTec", model.Quit)),
                ]),
        ]);

        Update();
    }

    /// <inheritdoc />
    protected override void Update()
    {
        // SequenceEqual compares the terms one by one in order, so Terms is reassigned only when
        // the content or order differs from what the editor already holds, not merely because the
        // model returned a different list instance.
        if (!model.BlocklistTerms.SequenceEqual(blocklist.Terms))
        {
            blocklist.Terms = model.BlocklistTerms;
        }

        // The rows are refreshed on every pass, including locked rows, whose value still comes
        // from the model.
        foreach (var (eventType, row) in eventTypeRows)
        {
            row.IsOn = model.IsEnabled(eventType);
        }

        foreach (var (metric, row) in contextMetricRows)
        {
            row.IsOn = model.IsEnabled(metric);
        }

        idleMinutes.Value = model.IdleMinutes;
    }

    /// <summary>Stretches are the default inside a centred layout; buttons hug their content instead.</summary>
    private static UIElement LeftAligned(FrameworkElement element)
    {
        // The element is changed in place and then returned, so the call can be written inline
        // inside a collection expression.
        element.HorizontalAlignment = HorizontalAlignment.Left;
        return element;
    }
}
