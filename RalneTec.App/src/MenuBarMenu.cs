/*
 * Builds the tray's context menu once and keeps the toggle item's caption in step with the logger.
 * The caption is recomputed when the menu opens and on logger change events that may concern
 * IsRunning. Dispose detaches the handler before disposing the strip.
 */
using RalneTec.Collection;
using RalneTec.Core;
using System.Windows.Forms;
using System;
using System.ComponentModel;

namespace RalneTec.App;

/// <summary>
/// The tray icon's one menu, a <see cref="ContextMenuStrip"/> for a
/// <see cref="NotifyIcon"/>. Built once and shared, so the
/// "Resume/Pause logging" title tracks <see cref="ActivityLogger.IsRunning"/>
/// however logging is toggled.
/// </summary>
internal sealed class MenuBarMenu : IDisposable
{
    public MenuBarMenu(ActivityLogger logger, Action openMainWindow, Action toggleLogging, Action reportProblem, Action checkForUpdates, Action quit)
    {
        this.logger = logger;
        // The caption is read from the logger's current state when the item is created. Clicking
        // only invokes the callback; the caption updates through the handlers below.
        toggleLoggingItem = new(ToggleLoggingTitle, null, (_, _) => toggleLogging());
        Strip = new();
        Strip.Items.AddRange(
        [
            new ToolStripMenuItem("Open RalneTec", null, (_, _) => openMainWindow()),
            toggleLoggingItem,
            new ToolStripSeparator(),
            new ToolStripMenuItem("Report a Problem…", null, (_, _) => reportProblem())
        ]);
        // The update item appears only when a callback is supplied; a null callback leaves it out
        // entirely.
        if (checkForUpdates is not null)
            Strip.Items.Add(new ToolStripMenuItem("Check for Updates…", null, (_, _) => checkForUpdates()));
        Strip.Items.AddRange(
        [
            new ToolStripSeparator(),
            new ToolStripMenuItem("Quit", null, (_, _) => quit())
        ]);
        // Refreshing on open keeps the caption correct even if a change event was missed.
        Strip.Opening += (_, _) => UpdateToggleLoggingTitle();
        logger.PropertyChanged += OnLoggerChanged;
    }

    public ContextMenuStrip Strip { get; }

    string ToggleLoggingTitle => logger.IsRunning
        ? "Pause logging"
        : "Resume logging";

    public void Dispose()
    {
        logger.PropertyChanged -= OnLoggerChanged;
        Strip.Dispose();
    }

    void OnLoggerChanged(object sender, PropertyChangedEventArgs arguments)
    {
        // A null property name means several properties may have changed, so it also triggers a
        // refresh.
        if (arguments.PropertyName is null or nameof(ActivityLogger.IsRunning))
            UpdateToggleLoggingTitle();
    }

    void UpdateToggleLoggingTitle()
    {
        toggleLoggingItem.Text = ToggleLoggingTitle;
    }

    readonly ActivityLogger logger;
    readonly ToolStripMenuItem toggleLoggingItem;
}
