using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using RalneTec.Algorithm;
using RalneTec.CollectionInfra;
using RalneTec.Core;
using RalneTec.Storage;

namespace RalneTec.PageModels;

/// <summary>
/// Receives every recorded minute, keeps today's row snapshots, and re-derives only when the day can have changed — merges, tail changes, settings.
/// </summary>
/// <remarks>
/// All state changes happen on the main thread, so the domain needs no locks; the collection thread only hands minutes over. Re-derivation is
/// bounded to minute merges, debounced settings changes, and a periodic day-change check, never per tick; <see cref="Today"/> requests
/// still detect a rollover the moment they run. <see cref="Record"/> runs inline on the main thread and posts from any other thread.
/// </remarks>
public sealed class DerivationCoordinator : INotifyPropertyChanged, SessionMinuteSink, IDisposable
{
    /// <summary>How long a settings change waits before one quiet re-derive, in seconds.</summary>
    public const double SettingsRederiveDelay = 1.0;

    /// <summary>The cadence of the periodic day-change check, in seconds.</summary>
    public const double DayChangeCheckInterval = 60.0;

    private readonly Func<DateTimeOffset> now;

    private readonly MainThread mainThread = new();

    private readonly Debouncer settingsRederive;

    private readonly System.Threading.Timer? dayChangeTimer;

    private readonly SettingsController settings;

    private readonly EventRecorder? eventPublisher;

    private AppSettings lastSettings;

    private bool isLoadingToday;

    private int loadGeneration;

    private List<Event> todayEvents = [];

    private List<Event> eventsSinceLoadStarted = [];

    private List<SessionMinute> minutesSinceLoadStarted = [];

    /// <summary>The derived minutes of today, current as of the latest derivation.</summary>
    public IReadOnlyList<DerivedMinute> TodayMinutes { get; private set; } = [];

    /// <summary>Today's focus spans, current as of the latest fold.</summary>
    public IReadOnlyList<FocusSession> TodaySessions { get; private set; } = [];

    /// <summary>Today's media spans, current as of the latest fold.</summary>
    public IReadOnlyList<MediaSession> TodayMediaSessions { get; private set; } = [];

    /// <summary>Today's raw minute buckets, current as of <see cref="Record"/> merges, loads, and resets.</summary>
    public IReadOnlyList<SessionMinute> TodayBuckets { get; private set; } = [];

    /// <summary>The meters of today, current as of the latest derivation.</summary>
    public Meters Meters { get; private set; } = Meters.Floor;

    /// <summary>Raised for Today* property changes, always on the main thread.</summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Today's local-day interval, which rolls over once midnight passes.</summary>
    public DateInterval Today { get; private set; }

    /// <summary>The single-day query engine behind the history views, over this coordinator's stores and calendar.</summary>
    /// <remarks>
    /// Sharing the coordinator's calendar keeps the open view and the history views agreeing on day boundaries. The engine reads the settings
    /// through the controller, so a derivation after a settings change uses them.
    /// </remarks>
    internal DayDerivation History { get; }

    private DayRows TodayRows => new([.. todayEvents], TodayBuckets);

    /// <summary>Creates the coordinator, seeded with <paramref name="settings"/>'s settings and the current moment.</summary>
    /// <param name="calendar">Null uses <see cref="Calendar.Current"/>.</param>
    /// <param name="now">Null uses <see cref="DateTimeOffset.UtcNow"/>.</param>
    public DerivationCoordinator(EventStore eventStore, SessionMinuteStore minuteStore, DerivedMinuteStore derivedStore, SettingsController settings, PurposeOverrideStore purposeOverrides, EventRecorder eventPublisher, Calendar? calendar = null, Func<DateTimeOffset>? now = null)
    {
        var resolvedCalendar = calendar ?? Calendar.Current;
        this.History = new(eventStore, minuteStore, derivedStore, purposeOverrides, settings.SettingsProvider, resolvedCalendar);
        this.settings = settings;
        this.eventPublisher = eventPublisher;
        this.now = now ?? (() => DateTimeOffset.UtcNow);
        this.Today = DayBoundaries.Day(this.now(), resolvedCalendar);
        this.lastSettings = settings.Settings;
        this.settingsRederive = new(mainThread, TimeSpan.FromSeconds(SettingsRederiveDelay), DeriveToday);
        // Events are handed to the main thread, keeping all state changes on one thread.
        if (eventPublisher != null)
            eventPublisher.EventPublisher += EventWasPublished;
        settings.PropertyChanged += SettingsWereChanged;
        // Fires every 60 seconds; Today requests and recorded minutes also check for rollover on
        // their own.
        this.dayChangeTimer = mainThread.RepeatingTimer(TimeSpan.FromSeconds(DayChangeCheckInterval), RolloverIfNeeded);
    }

    /// <summary>Hands a recorded minute off to the main thread, where the update, persistence, and re-derive all happen.</summary>
    public void Record(SessionMinute minute)
    {
        mainThread.Run(() => RecordOnMainThread(minute));
    }

    /// <summary>
    /// Loads today's raw rows on a pool thread, then folds them (see
    /// <see cref="FinishLoadingToday(DayRows, DateInterval, int)"/>) on the main thread.
    /// </summary>
    /// <remarks>Call after construction whenever a history already exists.</remarks>
    public void LoadToday()
    {
        RolloverIfNeeded();
        var day = Today;
        var history = History;
        // Each load takes a new generation so only the latest one's result is installed.
        var generation = ++loadGeneration;
        // While loading, recorded minutes and events are buffered and DeriveToday does nothing, so
        // a partial snapshot is never published or saved.
        isLoadingToday = true;
        eventsSinceLoadStarted = [];
        minutesSinceLoadStarted = [];
        // The rows are read on a pool thread and the result is posted back to the main thread.
        Task.Run(() => {
            DayRows rows;
            try
            {
                rows = history.Rows(day);
            }
            catch (Exception unexpected)
            {
                ErrorReporter.Shared.Report(unexpected, "load today");
                // A failed read still finishes the load with empty rows, so the loading flag is
                // cleared and buffered rows are merged.
                rows = DayRows.Empty;
            }
            mainThread.Post(() => FinishLoadingToday(rows, day, generation));
        });
    }

    /// <summary>The derived minutes of <paramref name="for"/>'s day: <see cref="TodayMinutes"/> for today (checking for rollover first), else the deriving-once path.</summary>
    public IReadOnlyList<DerivedMinute> Minutes(DateTimeOffset @for)
    {
        RolloverIfNeeded();
        var day = History.Day(@for);
        // Today is served from the live snapshot; any other day goes through the stored-or-derive
        // path at the current moment.
        return day != Today ? History.Minutes(day, now()) : TodayMinutes;
    }

    /// <summary>Checks for day rollover now, re-deriving when the day changed. Main thread only.</summary>
    public void DayDidChange()
    {
        RolloverIfNeeded();
    }

    /// <summary>Detaches from the recorder and the settings, and stops the settings re-derive debounce and the day-change timer so neither fires into a torn-down model.</summary>
    public void Dispose()
    {
        if (eventPublisher != null)
            eventPublisher.EventPublisher -= EventWasPublished;
        settings.PropertyChanged -= SettingsWereChanged;
        settingsRederive.Dispose();
        dayChangeTimer?.Dispose();
    }

    private void EventWasPublished(Event @event) => mainThread.Post(() => NoteEvent(@event));

    private void SettingsWereChanged(object? sender, PropertyChangedEventArgs arguments) => mainThread.Post(SettingsDidChange);

    /// <summary>Folds a published event into today's rows when it is today's. Main thread only.</summary>
    internal void NoteEvent(Event @event)
    {
        // Checked first so an event just past midnight counts toward the new day rather than being
        // dropped against the old one.
        RolloverIfNeeded();
        if (!IsToday(@event.Date))
            return;

        // An event that lands mid-load must survive the load's result, which snapshotted the store before this event existed.
        if (isLoadingToday)
        {
            eventsSinceLoadStarted.Add(@event);
            return;
        }

        todayEvents.Add(@event);
        // An event changes only the spans here; the derived minutes and meters wait for the next
        // minute merge, settings change or rollover.
        FoldToday(now());
    }

    /// <summary>Debounces a settings change into one quiet re-derive, and does nothing when the settings did not change.</summary>
    private void SettingsDidChange()
    {
        var current = settings.Settings;
        // Settings notifications that leave the values equal cause no re-derive.
        if (current.Equals(lastSettings))
            return;

        lastSettings = current;
        settingsRederive.Schedule();
    }

    /// <summary>The main-thread part of <see cref="Record"/>: update the history, detect rollover, and merge only when the minute is today's.</summary>
    private void RecordOnMainThread(SessionMinute minute)
    {
        // Every minute reaches the store, including ones for other days; only today's minutes feed
        // the live snapshot.
        History.Append(minute);
        // Rollover is checked before IsToday, so a minute past midnight is judged against the new
        // day.
        RolloverIfNeeded();
        if (!IsToday(minute.MinuteStart))
            return;

        if (isLoadingToday)
        {
            // Buffered until the load finishes, which merges it into the loaded rows.
            minutesSinceLoadStarted.Add(minute);
            return;
        }

        SetTodayBuckets([.. TodayBuckets, minute]);
        DeriveToday();
    }

    /// <summary>Installs what <see cref="LoadToday()"/> read off the main thread, merging in anything that arrived while it ran, then folds.</summary>
    private void FinishLoadingToday(DayRows rows, DateInterval day, int generation)
    {
        // A stale load is dropped: a newer LoadToday bumped the generation, a rollover cleared the
        // loading flag, or the day it read is no longer today.
        if (!isLoadingToday || generation != loadGeneration || day != Today)
            return;

        isLoadingToday = false;
        var loadedEventIdentifiers = rows.Events.Select(@event => @event.Id).ToHashSet();
        var loadedMinutes = rows.Minutes.ToHashSet();
        // Events that arrived during the load are kept unless the load already read them, matched
        // by Id to avoid duplicates.
        todayEvents = [.. rows.Events, .. eventsSinceLoadStarted.Where(@event => !loadedEventIdentifiers.Contains(@event.Id))];
        // Minutes are matched by value equality, so a minute both appended during the load and
        // read by it appears once.
        SetTodayBuckets([.. rows.Minutes, .. minutesSinceLoadStarted.Where(minute => !loadedMinutes.Contains(minute))]);
        eventsSinceLoadStarted = [];
        minutesSinceLoadStarted = [];
        DeriveToday();
    }

    /// <summary>Advances today to the current day when the clock has put it in a new one, persisting the outgoing day's derivation first.</summary>
    private void RolloverIfNeeded()
    {
        var currentDay = History.Day(now());
        if (currentDay == Today)
            return;

        // While a load is running today's rows are incomplete, so the outgoing day is not saved
        // from them; its stored rows stay as they were.
        if (!isLoadingToday)
            History.Save(DerivedToday(now()), Today);
        // The rollover abandons any running load; its result is later rejected because the loading
        // flag is false and the day differs.
        isLoadingToday = false;
        eventsSinceLoadStarted = [];
        minutesSinceLoadStarted = [];
        Today = currentDay;
        todayEvents = [];
        SetTodayBuckets([]);
        DeriveToday();
    }

    /// <summary>Whether <paramref name="date"/> falls inside today's interval — half-open, like the boundary pairs.</summary>
    private bool IsToday(DateTimeOffset date)
    {
        return Today.Start <= date && date < Today.End;
    }

    /// <summary>Re-folds today's focus and media spans at <paramref name="currentTime"/>, raising their property changes.</summary>
    private void FoldToday(DateTimeOffset currentTime)
    {
        var rows = TodayRows;
        TodaySessions = rows.FocusSessions(currentTime);
        OnPropertyChanged(nameof(TodaySessions));
        TodayMediaSessions = rows.MediaSessions(currentTime);
        OnPropertyChanged(nameof(TodayMediaSessions));
    }

    /// <summary>Re-derives today: the folds first (so both snapshots describe the same instant), then persistence and the meters.</summary>
    private void DeriveToday()
    {
        if (isLoadingToday)
            return;

        var derivedAt = now();
        // Spans and derived minutes use the same instant, so the published snapshots agree.
        FoldToday(derivedAt);
        IReadOnlyList<DerivedMinute> minutes = DerivedToday(derivedAt);
        History.Save(minutes, Today);
        TodayMinutes = minutes;
        OnPropertyChanged(nameof(TodayMinutes));
        Meters = MeterCalculator.Meters(minutes, derivedAt);
        OnPropertyChanged(nameof(Meters));
    }

    /// <summary>Today's derivation off a snapshot of the inputs, publishing nothing.</summary>
    private IReadOnlyList<DerivedMinute> DerivedToday(DateTimeOffset currentTime)
    {
        // The engine already carries the settings, the purpose table overlaid with the user's overrides, and the day's boundaries.
        return History.Derive(Today, TodayRows, currentTime);
    }

    /// <summary>Publishes <paramref name="buckets"/> as today's TodayBuckets. Main thread only.</summary>
    private void SetTodayBuckets(IReadOnlyList<SessionMinute> buckets)
    {
        TodayBuckets = buckets;
        OnPropertyChanged(nameof(TodayBuckets));
    }

    /// <summary>Raises the change notification for <paramref name="propertyName"/>.</summary>
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }
}

/// <summary>
/// Marshals work onto one context's thread — the main thread in the app, or runs it directly when there is no
/// context.
/// </summary>
/// <remarks>
/// Captures the synchronization context current at construction.
/// </remarks>
internal sealed class MainThread
{
    private readonly System.Threading.SynchronizationContext? context = System.Threading.SynchronizationContext.Current;

    private readonly int threadIdentifier = Environment.CurrentManagedThreadId;

    /// <summary>Whether the calling thread is this context's thread.</summary>
    public bool IsCurrent => context == null || Environment.CurrentManagedThreadId == threadIdentifier;

    /// <summary>Queues <paramref name="action"/> on the context, running it right away without one.</summary>
    public void Post(Action action)
    {
        // Without a context the action runs synchronously on the caller, so posted work happens
        // immediately.
        if (context == null)
            action();
        else
            context.Post(_ => action(), null);
    }

    /// <summary>Runs <paramref name="action"/> inline when already on the context's thread, otherwise queues it.</summary>
    public void Run(Action action)
    {
        if (IsCurrent)
            action();
        else
            Post(action);
    }

    /// <summary>
    /// A repeating timer whose callback posts <paramref name="action"/> to the context every <paramref name="interval"/>.
    /// </summary>
    public System.Threading.Timer RepeatingTimer(TimeSpan interval, Action action)
    {
        // The timer starts after one interval, not immediately, and its callbacks post to the
        // context rather than running on the pool thread.
        return new(_ => Post(action), null, interval, interval);
    }
}

/// <summary>
/// Coalesces a burst of triggers into one call a fixed delay after the latest.
/// </summary>
internal sealed class Debouncer : IDisposable
{
    private MainThread mainThread;

    private TimeSpan delay;

    private Action action;

    private readonly System.Threading.Lock gate = new();

    private System.Threading.Timer? pending;

    /// <summary>Creates a debouncer that posts <paramref name="action"/> on <paramref name="mainThread"/>, <paramref name="delay"/> after the last scheduled call.</summary>
    public Debouncer(MainThread mainThread, TimeSpan delay, Action action)
    {
        this.mainThread = mainThread;
        this.delay = delay;
        this.action = action;
    }

    /// <summary>Pushes the pending fire back by the full delay, replacing an earlier one — a burst therefore settles once.</summary>
    public void Schedule()
    {
        lock (gate)
        {
            pending?.Dispose();
            System.Threading.Timer? timer = null;
            // The callback gets its own timer so Fire can tell whether a newer Schedule replaced
            // it.
            timer = new(_ => Fire(timer!));
            pending = timer;
            timer.Change(delay, System.Threading.Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>Cancels any pending fire, so it cannot outlive the owner and call into it after teardown.</summary>
    public void Dispose()
    {
        lock (gate)
        {
            pending?.Dispose();
            pending = null;
        }
    }

    /// <summary>
    /// Posts the action unless a newer <see cref="Schedule"/> already replaced and disposed this timer — a
    /// callback already in flight when that happened must not fire.
    /// </summary>
    private void Fire(System.Threading.Timer timer)
    {
        lock (gate)
        {
            // A replaced timer's callback that was already running is ignored here, so a burst
            // posts the action once.
            if (pending != timer)
                return;

            pending.Dispose();
            pending = null;
        }
        // Posted outside the lock, so the action never runs while the gate is held.
        mainThread.Post(action);
    }
}
