using System.ComponentModel;
using System.Runtime.Versioning;
using RalneTec.CollectionInfra;
using RalneTec.Core;

namespace RalneTec.Collection;

/// <summary>
/// Records what the user does while logging runs: a logging start and stop, one focus session per
/// foreground app, window or title, presence changes and media use as events through the recorder,
/// and the input of each session, per minute, as <see cref="SessionMinute"/> buckets for the
/// coordinator. Samples once a second; only <see cref="Start()"/> touches the Windows readers.
/// </summary>
public sealed class ActivityLogger : INotifyPropertyChanged
{
    /// <summary>
    /// Each away kind with the kind that ends it and the reason it ends the focus session.
    /// </summary>
    private static readonly (EventKind Away, EventKind Back, SessionEndReason Reason)[] presenceKinds =
    [
        (EventKind.ScreenLocked, EventKind.ScreenUnlocked, SessionEndReason.ScreenLocked),
        (EventKind.Slept, EventKind.Woke, SessionEndReason.Slept),
        (EventKind.DisplaySlept, EventKind.DisplayWoke, SessionEndReason.DisplaySlept),
        (EventKind.ScreensaverStarted, EventKind.ScreensaverStopped, SessionEndReason.ScreensaverStarted),
    ];

    private readonly EventRecorder recorder;
    private readonly SessionMinuteSink coordinator;
    private readonly Func<AppSettings> settings;
    private readonly Func<PurposeTable> purposeTable;
    private readonly string deviceIdentifier;
    // Steps come from the timer and from presence notifications; one at a time, in reading order.
    private readonly object gate = new();
    // The away kinds in force; the focus session resumes once the last of them ends.
    private readonly HashSet<EventKind> away = [];
    // The start event identifier of each open media session, by stream and app; null for a
    // keep-awake app, which is remembered so the purpose table is not loaded again each second.
    private readonly Dictionary<(MediaStream Stream, string App), Guid?> media = [];
    private WindowsReaders? readers;
    private Timer? timer;
    // The foreground as last seen, which the next reading is compared with.
    private ActivityReading foreground = new();
    private (Guid Id, bool IsBlocked)? session;
    private SessionMinute? bucket;

    public ActivityLogger(EventRecorder recorder, SessionMinuteSink coordinator, Func<AppSettings> settings, Func<PurposeTable> purposeTable, string deviceIdentifier)
    {
        this.recorder = recorder;
        this.coordinator = coordinator;
        this.settings = settings;
        this.purposeTable = purposeTable;
        this.deviceIdentifier = deviceIdentifier;
    }

    /// <summary>
    /// Raised for <see cref="IsRunning"/>, on the thread that started or stopped logging.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsRunning { get; private set; }

    /// <summary>
    /// Installs the Windows readers, records a logging start with a session for the window in front,
    /// and samples once a second. Does nothing while running; after <see cref="Stop()"/> it resumes.
    /// </summary>
    [SupportedOSPlatform("windows10.0.17763.0")]
    public void Start()
    {
        if (IsRunning) return;
        readers = new WindowsReaders(Tick);
        Start(readers.Read(), DateTimeOffset.UtcNow);
        timer = new Timer(_ => Tick(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Stops sampling, removes the Windows readers, ends the open session and records a logging stop.
    /// </summary>
    [SupportedOSPlatform("windows10.0.17763.0")]
    public void Stop()
    {
        timer?.Dispose();
        timer = null;
        readers?.Dispose();
        readers = null;
        Stop(DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// The logging start: records it and opens a session for the reading's window.
    /// </summary>
    internal void Start(ActivityReading reading, DateTimeOffset now)
    {
        lock (gate)
        {
            if (IsRunning) return;
            IsRunning = true;
            away.Clear();
            recorder.Record(new Event(EventKind.Started, date: now));
            Open(reading, SessionStartReason.LoggingStarted, now);
            Media(reading.Media, now);
        }
        PropertyChanged?.Invoke(this, new(nameof(IsRunning)));
    }

    /// <summary>
    /// The logging stop: ends the open session and media sessions, then records it.
    /// </summary>
    internal void Stop(DateTimeOffset now)
    {
        lock (gate)
        {
            if (!IsRunning) return;
            End(SessionEndReason.LoggingStopped, now);
            Media(null, now);
            recorder.Record(new Event(EventKind.Stopped, date: now));
            IsRunning = false;
        }
        PropertyChanged?.Invoke(this, new(nameof(IsRunning)));
    }

    /// <summary>
    /// The per-second step: what the Windows readers saw in that second, at <paramref name="now"/>.
    /// Presence changes come first, then media, then the foreground and its input.
    /// </summary>
    internal void Step(ActivityReading reading, DateTimeOffset now)
    {
        lock (gate)
        {
            if (!IsRunning) return;
            var current = settings();
            foreach (var kind in reading.Presence ?? [])
            {
                if (!current.IsEnabled(kind.EventType())) continue;
                var presence = presenceKinds.First(pair => pair.Away == kind || pair.Back == kind);
                if (presence.Away == kind)
                {
                    End(presence.Reason, now);
                    away.Add(kind);
                    recorder.Record(new Event(kind, date: now));
                }
                else
                {
                    recorder.Record(new Event(kind, date: now));
                    away.Remove(presence.Away);
                    if (away.Count == 0 && session is null) Open(reading, SessionStartReason.Resumed, now);
                }
            }

            Media(reading.Media, now);
            if (session is null) return;
            if (Change(reading, current) is { } reason)
            {
                End(SessionEndReason.FocusChange, now);
                Open(reading, reason, now);
            }
            foreground = reading;
            Fold(reading, current, now);
        }
    }

    [SupportedOSPlatform("windows10.0.17763.0")]
    private void Tick()
    {
        lock (gate)
        {
            if (readers is not { } windows) return;
            try
            {
                Step(windows.Read(), DateTimeOffset.UtcNow);
            }
            catch (Exception error)
            {
                // A failed reading loses that second only; the next tick reads again.
                ErrorReporter.Shared.Report(error, "sample activity");
            }
        }
    }

    /// <summary>
    /// An app change always starts a new session; a window switch or title change only while its
    /// event type is enabled.
    /// </summary>
    private SessionStartReason? Change(ActivityReading reading, AppSettings current) =>
        reading.App != foreground.App ? SessionStartReason.AppSwitch
        : reading.Window != foreground.Window && current.IsEnabled(EventType.WindowSwitches) ? SessionStartReason.WindowSwitch
        : reading.Title != foreground.Title && current.IsEnabled(EventType.TitleChanges) ? SessionStartReason.TitleChange
        : null;

    /// <summary>
    /// Records a session start; one whose fields match the blocklist is blocked and keeps no app, title or host.
    /// </summary>
    private void Open(ActivityReading reading, SessionStartReason reason, DateTimeOffset now)
    {
        var isBlocked = settings().Blocklist.Matches(new FocusFields(reading.App, reading.Title, reading.UrlHost));
        var start = new Event(
            EventKind.SessionStart,
            date: now,
            app: isBlocked ? null : reading.App,
            title: isBlocked ? null : reading.Title,
            urlHost: isBlocked ? null : reading.UrlHost,
            startReason: reason,
            isBlocked: isBlocked);
        recorder.Record(start);
        session = (start.Id, isBlocked);
        foreground = reading;
    }

    /// <summary>
    /// Hands on the session's last bucket and records its end, paired by the start's identifier.
    /// </summary>
    private void End(SessionEndReason reason, DateTimeOffset now)
    {
        if (session is not { } open) return;
        Flush();
        recorder.Record(new Event(EventKind.SessionEnd, date: now, sessionIdentifier: open.Id, endReason: reason));
        session = null;
    }

    /// <summary>
    /// Records a start for each app newly using a stream and a stop for each that no longer does.
    /// Streams whose event type is disabled, and keep-awake apps, get no media session.
    /// </summary>
    private void Media(IReadOnlyCollection<(MediaStream Stream, string App)>? playing, DateTimeOffset now)
    {
        var current = settings();
        var enabled = (playing ?? []).Where(item => current.IsEnabled(item.Stream.StartKind().EventType())).ToHashSet();
        foreach (var (item, identifier) in media.Where(entry => !enabled.Contains(entry.Key)).ToList())
        {
            if (identifier is not null) recorder.Record(new Event(item.Stream.StopKind(), date: now, app: item.App, sessionIdentifier: identifier));
            media.Remove(item);
        }
        var starting = enabled.Where(item => !media.ContainsKey(item)).ToList();
        if (starting.Count == 0) return;
        var table = purposeTable();
        foreach (var item in starting)
        {
            var start = table.IsKeepAwake(item.App) ? null : new Event(item.Stream.StartKind(), date: now, app: item.App);
            if (start is not null) recorder.Record(start);
            media[item] = start?.Id;
        }
    }

    /// <summary>
    /// Adds one second to the session's bucket for the minute of <paramref name="now"/>, handing on
    /// the previous minute's bucket first. Disabled context metrics stay zero.
    /// </summary>
    private void Fold(ActivityReading reading, AppSettings current, DateTimeOffset now)
    {
        int Metric(ContextMetric metric, int value) => current.IsEnabled(metric) ? value : 0;
        int Seen(ContextMetric metric, bool seen) => Metric(metric, seen ? 1 : 0);
        var minuteStart = new DateTimeOffset(now.UtcTicks - now.UtcTicks % TimeSpan.TicksPerMinute, TimeSpan.Zero);
        if (bucket is not null && bucket.MinuteStart != minuteStart) Flush();
        var hasInput = reading.KeyPresses + reading.ModifierPresses + reading.Clicks + reading.Drags + reading.ScrollTicks > 0
            || reading.MouseDistance > 0;
        var playing = reading.Media ?? [];
        var second = new SessionMinute(
            session!.Value.Id,
            minuteStart,
            deviceIdentifier,
            TimeZoneIdentifiers.Current,
            1,
            Seen(ContextMetric.InputActivity, hasInput),
            Seen(ContextMetric.InputActivity, reading.KeyPresses > 0),
            Seen(ContextMetric.InputActivity, reading.Clicks + reading.Drags > 0),
            Seen(ContextMetric.InputActivity, reading.ScrollTicks > 0),
            Metric(ContextMetric.KeyPresses, reading.KeyPresses),
            Metric(ContextMetric.ModifierPresses, reading.ModifierPresses),
            Metric(ContextMetric.Clicks, reading.Clicks),
            Metric(ContextMetric.Drags, reading.Drags),
            Metric(ContextMetric.ScrollTicks, reading.ScrollTicks),
            current.IsEnabled(ContextMetric.MouseDistance) ? reading.MouseDistance : 0,
            Metric(ContextMetric.PasteboardChanges, reading.PasteboardChanges),
            Seen(ContextMetric.FocusedRole, reading.Role is not null),
            Seen(ContextMetric.FocusedRole, reading.Role == FocusedRole.Text),
            Seen(ContextMetric.FocusedRole, reading.Role == FocusedRole.Content),
            Seen(ContextMetric.FocusedRole, reading.Role == FocusedRole.Control),
            Metric(ContextMetric.CharactersAdded, reading.CharactersAdded),
            1,
            Seen(ContextMetric.ForegroundAudio, reading.App is { } app && playing.Contains((MediaStream.AudioOutput, app))),
            Seen(ContextMetric.ForegroundVideo, reading.App is { } shown && playing.Contains((MediaStream.Video, shown))));
        bucket = bucket is null ? second : bucket.Adding(second);
    }

    /// <summary>
    /// Hands the bucket to the coordinator; a blocked session's bucket keeps its counts only.
    /// </summary>
    private void Flush()
    {
        if (bucket is null) return;
        coordinator.Record(session!.Value.IsBlocked ? bucket.CountsOnly : bucket);
        bucket = null;
    }
}

/// <summary>
/// What the Windows readers saw in one second: the foreground window, its app (process name),
/// title, focused role (null when unread) and a browser's host, the input counted since the last reading, the
/// presence changes in the order they came, and each app using a media stream.
/// </summary>
internal sealed record ActivityReading(
    nint Window = 0,
    string? App = null,
    string? Title = null,
    FocusedRole? Role = null,
    string? UrlHost = null,
    int KeyPresses = 0,
    int ModifierPresses = 0,
    int Clicks = 0,
    int Drags = 0,
    int ScrollTicks = 0,
    double MouseDistance = 0,
    int PasteboardChanges = 0,
    int CharactersAdded = 0,
    IReadOnlyList<EventKind>? Presence = null,
    IReadOnlyCollection<(MediaStream Stream, string App)>? Media = null);
