using System.Collections.Concurrent;
using RalneTec.CollectionInfra;
using RalneTec.ComponentModels;
using RalneTec.Core;
using RalneTec.PageModels;
using RalneTec.Storage;

namespace RalneTec.Tests;

/// The app's main thread for the page models: work they post waits here until the test runs it.
internal sealed class PageModelsLoop : SynchronizationContext, IDisposable
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly SynchronizationContext? previous = Current;

    public PageModelsLoop() => SetSynchronizationContext(this);

    public override void Post(SendOrPostCallback work, object? state) => queue.Add(() => work(state));

    /// Runs posted work until the condition holds, for up to twenty seconds.
    public void Until(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "the condition never held");
            if (queue.TryTake(out var work, 50)) work();
        }
    }

    /// Runs posted work until none arrives for a moment.
    public void Settle()
    {
        while (queue.TryTake(out var work, 300)) work();
    }

    /// Runs the work already posted.
    public void RunPending()
    {
        while (queue.TryTake(out var work)) work();
    }

    public void Dispose() => SetSynchronizationContext(previous);
}

/// The stores, settings, recorder and coordinator in a temporary directory, joined as AppContainer
/// joins them, on a day fixed at noon.
internal sealed class PageModelsRig : IDisposable
{
    public readonly PageModelsLoop Loop = new();
    public readonly StorageLayout Layout = new(Path.Combine(Path.GetTempPath(), "ralnetec-pm-" + Guid.NewGuid().ToString("N")));
    public readonly EventLogFile EventStore;
    public readonly SessionMinuteLogFile MinuteStore;
    public readonly SettingsController Settings;
    public readonly EventRecorder Recorder;
    public readonly DerivationCoordinator Coordinator;
    public readonly ToastCenter Toasts = new();
    public readonly DateTimeOffset TodayStart = Calendar.Current.StartOfDay(DateTimeOffset.UtcNow);
    public readonly List<string?> Changes = [];

    public PageModelsRig()
    {
        EventStore = new EventLogFile(Layout.Directory);
        MinuteStore = new SessionMinuteLogFile(Layout.Directory);
        Settings = new SettingsController(new SettingsFile(Layout.Directory));
        Recorder = new EventRecorder(Settings.SettingsProvider, EventStore);
        Recorder.Seed(EventStore.Events(null, 1).FirstOrDefault());
        Coordinator = new DerivationCoordinator(EventStore, MinuteStore, new DerivedDayStore(Layout.Directory), Settings,
            new PurposeOverridesFile(Layout.Directory), Recorder, now: () => Now);
        Coordinator.PropertyChanged += (_, arguments) => Changes.Add(arguments.PropertyName);
    }

    public DateTimeOffset Now => TodayStart.AddHours(12);

    /// Today (or <paramref name="day"/> days from it) at the given time.
    public DateTimeOffset At(int hour, int minute, int day = 0, int second = 0) =>
        TodayStart.AddDays(day).AddHours(hour).AddMinutes(minute).AddSeconds(second);

    public int Count(string property) => Changes.Count(name => name == property);

    /// Loads today as AppContainer.Start does and waits for the derivation.
    public void LoadToday()
    {
        int before = Count(nameof(DerivationCoordinator.TodayMinutes));
        Coordinator.LoadToday();
        Loop.Until(() => Count(nameof(DerivationCoordinator.TodayMinutes)) > before);
    }

    /// Records as the logger does, whose events reach the coordinator before its next minute.
    public Event Record(Event @event)
    {
        Recorder.Record(@event);
        Loop.RunPending();
        return @event;
    }

    /// A focus session of <paramref name="minutes"/> typing minutes, ended unless open.
    public Event Session(DateTimeOffset start, string app, int minutes, string? title = null,
        SessionStartReason reason = SessionStartReason.AppSwitch, bool open = false)
    {
        var session = Record(new Event(EventKind.SessionStart, date: start, app: app, title: title, startReason: reason));
        for (int index = 0; index < minutes; index++)
            Coordinator.Record(PageModelsData.Typing(session.Id, start.AddMinutes(index)));
        if (!open)
            Record(new Event(EventKind.SessionEnd, date: start.AddMinutes(Math.Max(minutes, 0.1)), sessionIdentifier: session.Id,
                endReason: SessionEndReason.FocusChange));
        return session;
    }

    public void Dispose()
    {
        Coordinator.Dispose();
        Loop.Dispose();
    }
}

internal static class PageModelsData
{
    /// A minute of steady typing in the session.
    public static SessionMinute Typing(Guid session, DateTimeOffset start) =>
        new(session, start, "device", "UTC", 60, 55, 50, 10, 0, 240, 12, 6, 0, 0, 300, 0, 60, 60, 0, 0, 220, 0, 0, 0);
}
