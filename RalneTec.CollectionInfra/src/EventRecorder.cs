using RalneTec.Core;

namespace RalneTec.CollectionInfra;

/// <summary>
/// The one way events reach the log: each recorded event is appended to the store and then
/// published, from whichever thread recorded it.
/// </summary>
public sealed class EventRecorder : EventSink
{
    private readonly Func<AppSettings> settingsProvider;
    private readonly EventStore store;
    private readonly Lock gate = new();
    // The newest event in the log, so a new one is never dated before it.
    private Event? latest;

    public EventRecorder(Func<AppSettings> settingsProvider, EventStore store)
    {
        this.settingsProvider = settingsProvider;
        this.store = store;
    }

    /// <summary>Raised after each recorded event is appended; may fire on any thread.</summary>
    public event Action<Event>? EventPublisher;

    /// <summary>Continues from <paramref name="latest"/>, the newest stored event, or from nothing.</summary>
    public void Seed(Event? latest)
    {
        using (gate.EnterScope()) this.latest = latest;
    }

    /// <summary>
    /// Appends and publishes the event, unless the user disabled its type. The log is read on the
    /// assumption that it is in date order, so an event dated before the newest one (the clock
    /// moved back) takes that one's date.
    /// </summary>
    public void Record(Event @event)
    {
        if (!settingsProvider().IsEnabled(@event.EventType)) return;
        using (gate.EnterScope())
        {
            if (latest is { } previous && @event.Date < previous.Date) @event = @event with { Date = previous.Date };
            store.Append(@event);
            latest = @event;
            EventPublisher?.Invoke(@event);
        }
    }
}
