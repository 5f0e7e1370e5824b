using RalneTec.ComponentModels;
using RalneTec.Core;
using RalneTec.PageModels;

namespace RalneTec.Tests;

public class PageModelsActivityTests
{
    /// Yesterday's lock and unlock events, then today's sessions and media, and the page over them.
    private static ActivityPageModel Day(PageModelsRig rig, int locks = 0)
    {
        for (int index = 0; index < locks; index++)
            rig.Record(new Event(index % 2 == 0 ? EventKind.ScreenLocked : EventKind.ScreenUnlocked, date: rig.At(8, index, day: -1)));
        rig.LoadToday();
        rig.Session(rig.At(9, 0), "Editor", 3, title: "notes.txt");
        rig.Session(rig.At(9, 10), "Flash", 0);
        var audio = rig.Record(new Event(EventKind.AudioOutputStart, date: rig.At(9, 20), app: "Player"));
        rig.Record(new Event(EventKind.AudioOutputStop, date: rig.At(9, 25), app: "Player", sessionIdentifier: audio.Id));
        rig.Session(rig.At(9, 30), "Browser", 2, reason: SessionStartReason.WindowSwitch, open: true);
        rig.Loop.Settle();
        return new ActivityPageModel(rig.Recorder, rig.EventStore, rig.MinuteStore, rig.Coordinator, rig.Settings, rig.Toasts, () => rig.Now);
    }

    [Fact]
    public void RowsFiltersLiveEventsAndPaging()
    {
        using var rig = new PageModelsRig();
        var model = Day(rig, locks: 104);

        // One page of the log: today's 7 events and the newest 93 of yesterday's.
        Assert.True(model.HasMoreEvents);
        Assert.Equal(4, model.MeterDials.Count);
        Assert.Equal(["Browser", "Player playing audio", "Editor", "Screen unlocked"], model.Rows.Take(4).Select(row => row.Title));
        Assert.Equal(model.Rows.OrderByDescending(row => row.Timestamp).Select(row => row.Id), model.Rows.Select(row => row.Id));
        Assert.Equal(TableRowType.Window, model.Rows[0].RowType);
        Assert.Equal("3m", model.Rows[2].Duration);
        Assert.Equal(3 + 1 + 93, model.TotalRowCount);
        Assert.Equal("Hiding 1 short session", model.FilterSummary);

        rig.Record(new Event(EventKind.ScreenLocked, date: rig.At(11, 0)));
        rig.Loop.Settle();
        Assert.Equal("Screen locked", model.Rows[0].Title);

        model.Filters = model.Filters with { SearchText = " PLAYER " };
        Assert.Equal("Player playing audio", Assert.Single(model.Rows).Title);
        Assert.Equal($"Hiding {model.TotalRowCount - 1} rows", model.FilterSummary);

        model.ResetFilters();
        model.SetKindShown(ActivityRowKind.System, false);
        Assert.False(model.IsKindShown(ActivityRowKind.System));
        Assert.Equal(["Browser", "Player playing audio", "Editor"], model.Rows.Select(row => row.Title));

        model.Filters = ActivityFilters.Standard with { ShortSessionThreshold = ShortSessionThreshold.Off };
        Assert.Contains(model.Rows, row => row.Title == "Flash");
        Assert.Equal("Showing everything", model.FilterSummary);

        int before = model.TotalRowCount;
        model.LoadMoreAction!();
        Assert.Equal(before + 11, model.TotalRowCount);
        Assert.False(model.HasMoreEvents);
        Assert.Null(model.LoadMoreAction);
    }

    [Fact]
    public void RowActionsBlockATermAndDisableEventTypesAndMetrics()
    {
        using var rig = new PageModelsRig();
        var model = Day(rig);
        void Perform(string row, string action) =>
            model.Rows.First(item => item.Title == row).Actions.Single(item => item.Title == action).Perform();

        Perform("Browser", "All window switch boundaries");
        Assert.False(rig.Settings.Settings.IsEnabled(EventType.WindowSwitches));
        Assert.Equal("Window switches no longer start sessions", rig.Toasts.Message);

        Perform("Editor", "Stop collecting Key presses");
        Assert.Contains(ContextMetric.KeyPresses, rig.Settings.Settings.DisabledContextMetrics);

        // The recorder no longer logs a disabled type.
        Perform("Player playing audio", "All Audio playback events");
        int stored = rig.EventStore.Events(null, 1000).Count;
        rig.Record(new Event(EventKind.AudioOutputStart, date: rig.At(11, 0), app: "Player"));
        Assert.Equal(stored, rig.EventStore.Events(null, 1000).Count);

        int loads = rig.Count(nameof(DerivationCoordinator.TodayMinutes));
        Perform("Editor", "Anything named \"notes.txt\"");
        rig.Loop.Until(() => rig.Count(nameof(DerivationCoordinator.TodayMinutes)) > loads);
        rig.Loop.Settle();
        Assert.Equal(["notes.txt"], rig.Settings.Settings.BlocklistTerms);
        Assert.DoesNotContain(model.Rows, row => row.Title == "Editor");
        Assert.Equal(StreamRowText.BlockedTitle, model.Rows.Single(row => row.Timestamp == rig.At(9, 0)).Title);
        Assert.True(rig.Coordinator.TodaySessions.Single(session => session.Start == rig.At(9, 0)).IsBlocked);
    }
}
