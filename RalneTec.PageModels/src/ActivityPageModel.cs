using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using RalneTec.Core;
using RalneTec.Storage;
using RalneTec.CollectionInfra;
using RalneTec.Algorithm;
using RalneTec.ComponentModels;

namespace RalneTec.PageModels;

// The Activity page's model: one chronological table of every activity
// row — focus sessions with their minute buckets, media play sessions and
// system events — newest first, together with the meter dials. Past
// minutes come from the minute store; today's buckets are the
// coordinator's. Meters come from DerivationCoordinator.
public sealed class ActivityPageModel : INotifyPropertyChanged
{
    // One page of the event log: the initial window and every "load more"
    // step.
    public const int PageSize = 100;

    /// <summary>
    /// Handlers below post all their work through this, so every field here is touched only from
    /// the queue it posts to.
    /// </summary>
    private readonly MainThread mainThread = new MainThread();
    private readonly EventStore eventStore;
    private readonly SessionMinuteStore minuteStore;
    private readonly DerivationCoordinator coordinator;
    private readonly SettingsController settings;
    private readonly ToastCenter toasts;
    private readonly Func<DateTimeOffset> now;
    private List<Event> liveEvents = new();
    private List<Event> olderEvents = new();
    private HashSet<Guid> knownEventIdentifiers = new();
    private bool reachedStoreEnd = false;
    private DateInterval? storedMinutesRange = null;
    private IReadOnlyList<SessionMinute> storedMinutes = Array.Empty<SessionMinute>();
    private IReadOnlyList<SessionMinute> todayBuckets;
    private IReadOnlyList<string> lastBlocklist;
    private ActivityFilters filters = ActivityFilters.Standard;

    public IReadOnlyList<MeterDialModel> MeterDials { get; private set; } = Array.Empty<MeterDialModel>();
    public IReadOnlyList<TableRow> Rows { get; private set; } = Array.Empty<TableRow>();
    public int TotalRowCount { get; private set; } = 0;
    public bool HasMoreEvents { get; private set; } = false;

    // The row-type / short-session affordance above the list: the
    // free-form search text, which row types are switched off, and the
    // short-session threshold.
    public ActivityFilters Filters
    {
        get { return filters; }
        set
        {
            // An equal value neither notifies nor rebuilds, so re-assigning the same filters costs
            // nothing.
            if (filters.Equals(value)) { return; }
            filters = value;
            OnPropertyChanged(nameof(Filters));
            RebuildRows();
        }
    }

    // The "Load more" button's action; null when no more pages.
    public Action? LoadMoreAction
    {
        get
        {
            if (!HasMoreEvents) {
                return null;
            }
            // A new delegate is built on every read, so listeners should not compare instances to
            // spot a change.
            return new Action(LoadMore);
        }
    }

    public ActivityPageModel(
        EventRecorder recorder,
        EventStore eventStore,
        SessionMinuteStore minuteStore,
        DerivationCoordinator coordinator,
        SettingsController settings,
        ToastCenter toasts,
        Func<DateTimeOffset>? now = null
    )
    {
        this.eventStore = eventStore;
        this.minuteStore = minuteStore;
        this.coordinator = coordinator;
        this.settings = settings;
        this.toasts = toasts;
        this.now = now ?? (() => DateTimeOffset.UtcNow);
        todayBuckets = coordinator.TodayBuckets;
        lastBlocklist = settings.Settings.Blocklist.Patterns;
        // Must run before RebuildRows so the first table already holds one page of stored events.
        LoadOlderEvents(limit: PageSize);
        UpdateMeterDials(meters: coordinator.Meters);
        RebuildRows();

        // Publisher callbacks can arrive on any thread; the row work is posted so list mutation
        // stays on the main queue.
        recorder.EventPublisher += (@event) => mainThread.Post(() => { this.NoteLiveEvent(@event); });
        coordinator.PropertyChanged += (_, arguments) =>
        {
            switch (arguments.PropertyName)
            {
                case nameof(DerivationCoordinator.TodayBuckets):
                    // Read the value here and hand it to the posted closure, so the closure
                    // applies the value current when the notification fired.
                    var buckets = coordinator.TodayBuckets;
                    mainThread.Post(() =>
                    {
                        this.todayBuckets = buckets;
                        this.RebuildRows();
                    });
                    break;
                case nameof(DerivationCoordinator.Meters):
                    var meters = coordinator.Meters;
                    mainThread.Post(() => { this.UpdateMeterDials(meters: meters); });
                    break;
            }
        };
        // Any settings change lands here; BlocklistMightHaveChanged filters out the ones that
        // leave the patterns alone.
        settings.PropertyChanged += (_, _) =>
        {
            mainThread.Post(() => { this.BlocklistMightHaveChanged(); });
        };
    }

    // How many rows the type/length filters (Filters) are hiding right
    // now: every derived row minus the rows shown.
    public int HiddenRowCount => TotalRowCount - Rows.Count;

    // The filter footer text: null — every row shown with the standard
    // filters — "Showing everything", or "Hiding 2 short sessions".
    public string? FilterSummary
    {
        get
        {
            // Nothing hidden and standard filters: the footer disappears entirely.
            if (HiddenRowCount == 0 && Filters.IsStandard) {
                return null;
            }
            if (HiddenRowCount == 0) {
                return "Showing everything";
            }
            // With standard filters only the short-session threshold can hide rows, hence the
            // narrower noun. For example, 2 hidden rows give "Hiding 2 short sessions" and 1 gives
            // "Hiding 1 short session".
            string noun = Filters.IsStandard ? "short session" : "row";
            return $"Hiding {HiddenRowCount} {(HiddenRowCount == 1 ? noun : noun + "s")}";
        }
    }

    public void LoadMore()
    {
        LoadOlderEvents(limit: PageSize);
        RebuildRows();
    }

    // False for the row kinds the filters hide.
    public bool IsKindShown(ActivityRowKind kind)
    {
        return !Filters.HiddenKinds.Contains(kind);
    }

    public void SetKindShown(ActivityRowKind kind, bool shows)
    {
        // Copy first: Filters must receive a new set, or the Equals check in its setter would see
        // no change.
        HashSet<ActivityRowKind> newValue = Filters.HiddenKinds.ToHashSet();
        if (shows) { newValue.Remove(kind); } else { newValue.Add(kind); }
        Filters = Filters with { HiddenKinds = newValue };
    }

    public void ResetFilters()
    {
        Filters = ActivityFilters.Standard;
    }

    // A live event (recorder publisher, main queue): add the row(s).

    private void NoteLiveEvent(Event @event)
    {
        // The id may already be loaded from a store page; a duplicate is dropped without a
        // rebuild.
        if (!knownEventIdentifiers.Add(@event.Id)) { return; }
        // Index 0 keeps liveEvents newest first, which LoadOlderEvents relies on when it takes the
        // last one as its anchor.
        liveEvents.Insert(0, @event);
        RebuildRows();
    }

    // A blocklist edit changes the minute store's filtered contents and
    // the live activity alike — reload so the table reflects them at once.
    private void BlocklistMightHaveChanged()
    {
        EquatableList<string> patterns = settings.Settings.Blocklist.Patterns;
        // Compared by content, because unrelated settings changes also reach this method.
        if (patterns.SequenceEqual(lastBlocklist)) { return; }
        lastBlocklist = patterns;
        ReloadFromStore();
    }

    // Appends the next page of events older than the oldest loaded one
    // (the whole log, not just today's).

    private void LoadOlderEvents(int limit)
    {
        // Once a short page has been seen, later "load more" calls never touch the store.
        if (reachedStoreEnd) { return; }
        // The oldest loaded event: from the older list if any, else from the live ones. With
        // nothing loaded the anchor is null.
        Event? anchor = olderEvents.LastOrDefault() ?? liveEvents.LastOrDefault();
        IReadOnlyList<Event> events = eventStore.Events(anchor, limit);
        // A page shorter than the limit marks the end. A page of exactly the limit does not, so
        // one more fetch may come back empty.
        if (events.Count < limit) { reachedStoreEnd = true; }
        // Add both drops ids that are already known and registers the new ones; AddRange runs this
        // lazy filter exactly once.
        olderEvents.AddRange(events.Where((@event) => knownEventIdentifiers.Add(@event.Id)));
    }

    // Re-reads the events from the store, keeping the count of
    // currently-loaded events (or one page) so "Load more" position isn't
    // lost.

    private void ReloadFromStore()
    {
        // At least one page, so a reload of an empty or short table still fills a full page.
        int loadedCount = Math.Max(PageSize, liveEvents.Count + olderEvents.Count);
        liveEvents = new List<Event>();
        olderEvents = new List<Event>();
        // Cleared with the lists, otherwise every reloaded event would be filtered out as already
        // known.
        knownEventIdentifiers = new HashSet<Guid>();
        reachedStoreEnd = false;
        // Force a minutes reload too: an out-of-band rewrite (a trash
        // restore) can leave the stored minutes unchanged while building
        // the set inside the old buffer window anyway.
        storedMinutesRange = null;
        LoadOlderEvents(loadedCount);
        RebuildRows();
    }

    // The stored minutes from a minute before the oldest loaded event up
    // to the start of today; today's buckets come from the coordinator.
    // Reloaded only when that range changes.
    private void LoadStoredMinutesIfNeeded(IReadOnlyList<Event> events)
    {
        DateInterval? range = null;
        if (events.Count > 0)
        {
            // One minute before the oldest event, so a bucket that started just before it is still
            // read. An oldest event at 09:00:30 gives a start of 08:59:30.
            DateTimeOffset buffered = events.Min((@event) => @event.Date).AddingTimeInterval(-60);
            DateTimeOffset todayStart = coordinator.Today.Start;
            // If the buffered start is not before today, no past minutes are needed and the range
            // stays null.
            range = buffered < todayStart ? new DateInterval(buffered, todayStart) : null;
        }
        // An unchanged range skips the store read; ReloadFromStore sets the range to null to force
        // the next read.
        if (range == storedMinutesRange) { return; }
        storedMinutesRange = range;
        // A null range yields an empty list rather than a store call.
        storedMinutes = range is { } by ? minuteStore.Minutes(by) : Array.Empty<SessionMinute>();
    }

    // Derives the rows from the loaded events: focus sessions with their
    // minute buckets (SessionLedger.FocusSessions), media sessions
    // (SessionLedger.MediaSessions) and system events; keeps those the
    // filters include, newest first.

    private void RebuildRows()
    {
        var allEvents = liveEvents.Concat(olderEvents).ToList();
        HasMoreEvents = !reachedStoreEnd;
        LoadStoredMinutesIfNeeded(events: allEvents);
        DateTimeOffset currentTime = now();
        DateTimeOffset todayStart = coordinator.Today.Start;
        // Stored minutes from today onward are dropped, so today's minutes come only from the
        // coordinator's buckets and are never counted twice.
        var minutes = storedMinutes.Where((minute) => minute.MinuteStart < todayStart).Concat(todayBuckets).ToList();
        IReadOnlyList<FocusSession> sessions = SessionLedger.FocusSessions(allEvents, minutes, currentTime);
        // Minutes grouped by session id; a session with no minutes gets an empty list below.
        Dictionary<Guid, IReadOnlyList<SessionMinute>> bucketsBySession = minutes.GroupBy((minute) => minute.SessionIdentifier).ToDictionary((group) => group.Key, (group) => (IReadOnlyList<SessionMinute>)group.ToList());
        var singleTitledApps = StreamRowText.AppsWithSingleTitle(sessions);
        var appRows = sessions.Select<FocusSession, (StreamRow, TableRow)>((session) =>
        {
            IReadOnlyList<SessionMinute> buckets = bucketsBySession.GetValueOrDefault(session.Id, Array.Empty<SessionMinute>());
            // When an app only ever had one title, the title is left out as adding nothing.
            var hidesTitle = session.Fields.App is { } app && singleTitledApps.Contains(app);

            return (new StreamRow.Session(session, buckets), Row(
                session: session,
                buckets: buckets,
                hidesTitle: hidesTitle,
                now: currentTime
            ));
        });
        var mediaRows = SessionLedger.MediaSessions(allEvents, currentTime).Select<MediaSession, (StreamRow, TableRow)>((media) => (new StreamRow.Media(media), Row(media: media)));
        var systemRows = allEvents.Select<Event, (StreamRow, TableRow)?>((@event) =>
        {
            TableRow? row = Row(@event);
            // Events with no row content are dropped here and are likewise left out of the total.
            if (row is not { } resolved) { return null; }
            return (
                new StreamRow.Event(@event),
                resolved
            );
        }).OfType<(StreamRow, TableRow)>();
        var derivedRows = appRows.Concat(mediaRows).Concat(systemRows).ToList();
        // Counted before filtering, so HiddenRowCount covers only the rows the filters hide.
        TotalRowCount = derivedRows.Count;
        Rows = derivedRows
            .Where((row) => Filters.Includes(row.Item1, currentTime))
            .Select((row) => row.Item2)
            .OrderByDescending((row) => row.Timestamp)
            .ToList();
        // Notified only after every field is set, so a listener reading any property sees a
        // consistent state.
        OnPropertyChanged(nameof(HasMoreEvents));
        OnPropertyChanged(nameof(LoadMoreAction));
        OnPropertyChanged(nameof(TotalRowCount));
        OnPropertyChanged(nameof(Rows));
        OnPropertyChanged(nameof(HiddenRowCount));
        OnPropertyChanged(nameof(FilterSummary));
    }

    private void UpdateMeterDials(Meters meters)
    {
        MeterDials = new[] { Dial(
            Meter.LockedIn,
            score: meters.LockedIn,
            systemImage: "flame.fill"
        ), Dial(Meter.Productivity, score: meters.Productivity, systemImage: "square.stack.3d.up.fill"), Dial(
            Meter.DeepInThought,
            score: meters.DeepInThought,
            systemImage: "brain"
        ), Dial(Meter.Chaos, score: meters.Chaos, systemImage: "shuffle") };
        OnPropertyChanged(nameof(MeterDials));
    }

    private static MeterDialModel Dial(Meter meter, double score, string systemImage)
    {
        return new MeterDialModel(
            Palette.Label(meter),
            score,
            Palette.Color(meter),
            systemImage,
            null
        );
    }

    private TableRow Row(
        FocusSession session,
        IReadOnlyList<SessionMinute> buckets,
        bool hidesTitle,
        DateTimeOffset now
    )
    {
        StreamRowContent content = StreamRowText.Content(session, hidesTitle);
        SessionSummary summary = StreamRowText.Summary(session, buckets, now);
        return new TableRow(
            session.Id.ToString("D").ToUpperInvariant(),
            session.Start,
            content.Title,
            content.RowType,
            content.Subtitle,
            summary.Duration,
            summary.Activity,
            summary.Totals,
            summary.Items.Select(item => new TableRowDetail(item.Metric.DisplayName(), item.Value)).ToList(),
            RowActions(new StreamRow.Session(session, buckets))
        );
    }

    private TableRow Row(MediaSession media)
    {
        StreamRowContent content = StreamRowText.Content(media);
        return new TableRow(
            "media-" + media.Id.ToString("D").ToUpperInvariant(),
            media.Start,
            content.Title,
            content.RowType,
            null,
            media.End is { } end ? StreamRowText.DurationText(end.TimeIntervalSince(media.Start)) : null,
            null,
            null,
            null,
            RowActions(new StreamRow.Media(media))
        );
    }

    private TableRow? Row(Event @event)
    {
        StreamRowContent? content = StreamRowText.Content(@event);
        if (content is not { } resolved) { return null; }
        return new TableRow(
            @event.Id.ToString("D").ToUpperInvariant(),
            @event.Date,
            resolved.Title,
            resolved.RowType,
            resolved.Subtitle,
            null,
            null,
            null,
            null,
            RowActions(new StreamRow.Event(@event))
        );
    }

    // The right-click / more-menu actions for a table row
    // (StreamRowActions → RowActionPlan).
    private IReadOnlyList<RowAction> RowActions(StreamRow row)
    {
        var plans = StreamRowActions.Plan(row);
        return plans.Select((plan, index) => new RowAction(
            $"action-{index}",
            plan.Title,
            () => { Perform(plan); }
        )).ToList();
    }

    private void Perform(RowActionPlan plan)
    {
        if (plan is RowActionPlan.DisableEventType disableEventType) {
            // Settings change notifications later reach BlocklistMightHaveChanged; the patterns
            // are unchanged, so no reload follows.
            settings.SetEventTypeEnabled(disableEventType.EventType, false);
            toasts.Show(disableEventType.Toast);
        } else if (plan is RowActionPlan.BlockTerm blockTerm) {
            // The order matters: record the term, purge stored data, refresh today's buckets, then
            // rebuild the table from the purged store.
            settings.AddBlocklistTerm(blockTerm.Term);
            BlocklistPurge.Purge(blockTerm.Term, eventStore, minuteStore);
            coordinator.LoadToday();
            // Setting lastBlocklist is left to the settings notification; when that arrives the
            // patterns already differ, so a second reload follows.
            ReloadFromStore();
            toasts.Show(blockTerm.Toast);
        } else if (plan is RowActionPlan.DisableMetric disableMetric) {
            settings.SetContextMetricEnabled(disableMetric.Metric, false);
            toasts.Show(disableMetric.Toast);
        }
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
