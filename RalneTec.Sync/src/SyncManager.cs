/*
 * Uploads unsent activity events and session minutes from two local logs to two backend endpoints,
 * in batches, advancing each log's sync cursor as batches are accepted. Start connects network
 * availability, sign-in changes and a repeating timer to SyncNow. SyncNow reads both logs' unsent
 * tails on the calling thread, then uploads on the thread pool, events before minutes. Results,
 * failures and the CurrentSync guard are written back through RunOnMain onto the synchronization
 * context captured at construction. Failures either schedule an exponential backoff or, for a
 * rejected app version, report that an update is required.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using System.Text.Json.Serialization;
using RalneTec.AppUpdateControl;
using RalneTec.Core;
using RalneTec.OAuth;
using RalneTec.Storage;

namespace RalneTec.Sync;

/// <summary>
/// Batched POST of unsent activity to the RalneTec backend. Uploads happen when the account
/// becomes signed in and on a one-minute background timer; failures back off to 15 minutes
/// without dropping unsent rows.
/// </summary>
public sealed class SyncManager : INotifyPropertyChanged
{
    /// <summary>
    /// Passed to RowBatching.Batches as the batch limit used for every upload request.
    /// </summary>
    public const int BatchSize = 500;
    /// <summary>
    /// In seconds; serves both as the timer period and as the base of the failure backoff.
    /// </summary>
    public const double SyncInterval = 60;
    /// <summary>
    /// Backoff ceiling in seconds: with 60 as the base, the fifth straight failure would compute
    /// 960 and is capped here to 900.
    /// </summary>
    public const double MaximumRetryDelay = 900;

    internal const string EventsEndpointPath = "api/sync_desktop_activity/";
    internal const string MinutesEndpointPath = "api/sync_desktop_minutes/";

    private readonly SyncCursorLog events;
    private readonly SyncCursorLog minutes;
    private readonly RalneTecConnection connection;
    private readonly UpdateControl updateControl;
    private readonly Transport transport;
    /// <summary>
    /// Null when constructed without a context; RunOnMain then runs every action inline on whatever
    /// thread calls it.
    /// </summary>
    private readonly SynchronizationContext? mainContext;

    private System.Threading.Timer? timer;
    /// <summary>
    /// Starts true so the first sync is not blocked before any availability change has been
    /// reported.
    /// </summary>
    private bool isNetworkAvailable = true;
    /// <summary>
    /// Null until the first NoteSignedIn, so that first call always differs from the stored value
    /// and records the current state.
    /// </summary>
    private bool? lastSignedIn;
    private int consecutiveFailures;
    /// <summary>
    /// MinValue means no backoff is in force until a failure sets a later time.
    /// </summary>
    private DateTimeOffset retryNotBefore = DateTimeOffset.MinValue;
    private DateTimeOffset? lastSyncDate;
    private int lastSyncedCount;
    private int lastSyncedMinuteCount;
    private string? lastError;

    public SyncManager(
        EventLogFile events,
        SessionMinuteLogFile minutes,
        RalneTecConnection connection,
        UpdateControl updateControl)
        : this(events, minutes, connection, updateControl, Transport.Backend)
    {
    }

    internal SyncManager(
        EventLogFile events,
        SessionMinuteLogFile minutes,
        RalneTecConnection connection,
        UpdateControl updateControl,
        Transport transport)
    {
        // Wraps each log file's methods in closures so the upload code depends only on
        // SyncCursorLog.
        this.events = new CursorLog(events.UnsyncedTail, events.AdvanceSyncCursor);
        this.minutes = new CursorLog(minutes.UnsyncedTail, minutes.AdvanceSyncCursor);
        this.connection = connection;
        this.updateControl = updateControl;
        this.transport = transport;
        mainContext = SynchronizationContext.Current;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public DateTimeOffset? LastSyncDate
    {
        get => lastSyncDate;
        private set => Set(ref lastSyncDate, value);
    }

    public int LastSyncedCount
    {
        get => lastSyncedCount;
        private set => Set(ref lastSyncedCount, value);
    }

    public int LastSyncedMinuteCount
    {
        get => lastSyncedMinuteCount;
        private set => Set(ref lastSyncedMinuteCount, value);
    }

    public string? LastError
    {
        get => lastError;
        private set => Set(ref lastError, value);
    }

    /// <summary>
    /// Non-null while an upload is in flight; SyncNow refuses to start another until the task
    /// clears it on the main context.
    /// </summary>
    internal Task? CurrentSync { get; private set; }

    public void Start()
    {
        // A second Start returns here, before the handlers below could be subscribed twice.
        if (timer != null)
        {
            return;
        }

        NetworkChange.NetworkAvailabilityChanged += (_, arguments) => RunOnMain(() => isNetworkAvailable = arguments.IsAvailable);
        connection.PropertyChanged += (_, arguments) =>
        {
            if (arguments.PropertyName == nameof(RalneTecConnection.IsSignedIn))
            {
                NoteSignedIn();
            }
        };
        // Covers an account that is already signed in, since no property change would arrive for
        // it.
        NoteSignedIn();

        var interval = TimeSpan.FromSeconds(SyncInterval);
        // The first tick comes one interval after Start, not at once; ticks arrive on a pool
        // thread and are marshaled before SyncNow runs.
        timer = new System.Threading.Timer(_ => RunOnMain(SyncNow), state: null, dueTime: interval, period: interval);
    }

    public void SyncNow()
    {
        // Skips the round while an upload runs, while an update is required, while offline, or
        // until the backoff time has passed.
        if (CurrentSync != null || updateControl.UpdateRequired ||
            !isNetworkAvailable || DateTimeOffset.UtcNow < retryNotBefore)
        {
            return;
        }

        string? token = connection.Token;
        if (token == null)
        {
            return;
        }

        // The tails and their generations are read here, before the background task starts, so the
        // cursor advances later apply to exactly these bytes.
        PendingUpload<WireEvent> pendingEvents = PendingUpload<WireEvent>.From<RalneTec.Core.Event>(events, @event => new WireEvent(@event));
        PendingUpload<WireMinute> pendingMinutes = PendingUpload<WireMinute>.From<SessionMinute>(minutes, minute => new WireMinute(minute));

        // With nothing to send, no task is started and the last-sync properties keep their values.
        if (pendingEvents.Batches.Count == 0 && pendingMinutes.Batches.Count == 0)
        {
            return;
        }

        // The task body waits on this gate so CurrentSync is assigned before the body can reach
        // the point that sets it back to null; without it, an inline RunOnMain could clear it
        // first and the assignment would then leave a finished task blocking every later sync.
        TaskCompletionSource started = new(TaskCreationOptions.RunContinuationsAsynchronously);
        CurrentSync = Task.Run(async () =>
        {
            await started.Task;
            try
            {
                // Events are sent first; an exception there skips the minutes upload for this
                // round.
                int eventCount = await Upload(pendingEvents, events, rows => transport.PostEvents(new EventSyncRequest(token, AppConfig.AppVersion, rows)));
                int minuteCount = await Upload(pendingMinutes, minutes, rows => transport.PostMinutes(new MinuteSyncRequest(token, AppConfig.AppVersion, rows)));

                await RunOnMain(() =>
                {
                    // Any success resets the backoff count, so the next failure waits one base
                    // interval again.
                    consecutiveFailures = 0;
                    LastSyncDate = DateTimeOffset.UtcNow;
                    LastSyncedCount = eventCount;
                    LastSyncedMinuteCount = minuteCount;
                    LastError = null;
                    CurrentSync = null;
                });
            }
            catch (Exception error)
            {
                await RunOnMain(() =>
                {
                    HandleFailure(error);
                    CurrentSync = null;
                });
            }
        });
        started.SetResult();
    }

    /// <summary>
    /// Sends each batch and advances the cursor by its byte count the moment the backend accepts
    /// it, so a later batch failing still keeps the ones already confirmed. Stops as soon as the
    /// cursor refuses to advance.
    /// </summary>
    private async Task<int> Upload<Row>(
        PendingUpload<Row> pending,
        SyncCursorLog log,
        Func<EquatableList<Row>, Task<SyncResponse>> post)
    {
        // Sums the backend's accepted counts, which can differ from the number of rows sent.
        int accepted = 0;
        foreach (RowBatch<Row> batch in pending.Batches)
        {
            // A batch with no rows is not posted, but its bytes are still consumed by the cursor
            // advance below.
            if (batch.Rows.Count > 0)
            {
                SyncResponse response = await post(EquatableList.ToEquatableList(batch.Rows));
                accepted += response.Accepted;
                // The minimum version reported with each batch is handed to update control on the
                // main context.
                await RunOnMain(() => updateControl.NoteMinimumAppVersion(response.MinimumAppVersion));
            }

            // The advance is conditional on the generation read with the tail; when it returns
            // false, the remaining batches are left unsent for a later round.
            if (!log.AdvanceSyncCursor(batch.ByteCount, pending.Generation))
            {
                break;
            }
        }

        return accepted;
    }

    private void HandleFailure(Exception error)
    {
        // A 400 response whose body mentions app_version is treated as a version rejection: it is
        // not counted toward the backoff and not sent to the error reporter.
        if (error is APIClientError.HttpError httpError && httpError.StatusCode == 400 &&
            httpError.Body.Contains("app_version"))
        {
            const string message =
                "This version of RalneTec for Windows is no longer supported — update to resume syncing. Activity keeps logging locally.";
            updateControl.NoteUpdateRequired(message);
            LastError = message;
            return;
        }

        consecutiveFailures++;
        // The delay doubles per consecutive failure: failures one to four give 60, 120, 240 and
        // 480 seconds, and from the fifth on it stays at 900.
        double delay = Math.Min(SyncInterval * Math.Pow(2, consecutiveFailures - 1), MaximumRetryDelay);
        retryNotBefore = DateTimeOffset.UtcNow.AddSeconds(delay);
        LastError = error.Message;
        ErrorReporter.Shared.Report(error, "sync");
    }

    private void NoteSignedIn()
    {
        bool signedIn = connection.IsSignedIn;
        // Repeated notifications with an unchanged state are ignored; only a change into the
        // signed-in state starts a sync.
        if (lastSignedIn == signedIn)
        {
            return;
        }

        lastSignedIn = signedIn;
        if (signedIn)
        {
            SyncNow();
        }
    }

    private Task RunOnMain(Action action)
    {
        // Already on the captured context, or with none captured, the action runs at once and an
        // exception from it propagates to the caller directly.
        if (mainContext == null || SynchronizationContext.Current == mainContext)
        {
            action();
            return Task.CompletedTask;
        }

        // Continuations run asynchronously so awaiting code does not resume inside the posted
        // callback on the main context.
        TaskCompletionSource completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
        mainContext.Post(_ =>
        {
            try
            {
                action();
                completion.SetResult();
            }
            catch (Exception error)
            {
                // Passes the action's exception to whoever awaits the returned task, which is how
                // a failing main-context step reaches the sync task's catch.
                completion.SetException(error);
            }
        }, state: null);
        return completion.Task;
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Unchanged values raise no PropertyChanged event.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>How many rows the backend accepted, and the minimum app version it reports.</summary>
    internal sealed record SyncResponse(
        [property: JsonPropertyName("accepted")] int Accepted,
        [property: JsonPropertyName("minimum_app_version")] string? MinimumAppVersion);

    /// <summary>
    /// The token is left out of the JSON body and is instead set on the API client by
    /// Transport.Backend.
    /// </summary>
    internal sealed record EventSyncRequest(
        [property: JsonIgnore] string Token,
        [property: JsonPropertyName("app_version")] string AppVersion,
        [property: JsonPropertyName("events")] EquatableList<WireEvent> Events);

    internal sealed record MinuteSyncRequest(
        [property: JsonIgnore] string Token,
        [property: JsonPropertyName("app_version")] string AppVersion,
        [property: JsonPropertyName("minutes")] EquatableList<WireMinute> Minutes);

    /// <summary>Posts an upload and returns the backend's response.</summary>
    internal sealed record Transport(
        Func<EventSyncRequest, Task<SyncResponse>> PostEvents,
        Func<MinuteSyncRequest, Task<SyncResponse>> PostMinutes)
    {
        /// <summary>
        /// Every post builds a new API client from the environment and sets the request's token on
        /// it.
        /// </summary>
        internal static Transport Backend { get; } = new(
            request => Post(request, EventsEndpointPath, request.Token),
            request => Post(request, MinutesEndpointPath, request.Token));

        private static Task<SyncResponse> Post<Body>(Body body, string path, string? token)
        {
            APIClient client = APIClient.FromEnvironment();
            client.Token = token;
            return client.Post<Body, SyncResponse>(path, body);
        }
    }

    /// <summary>
    /// The unsent records of a log as ordered batches, together with the log generation they were
    /// read from. Sending the batches in order and advancing the cursor by each batch's byte count
    /// lets a failure keep every batch the backend has already accepted.
    /// </summary>
    internal sealed record PendingUpload<Row>(IReadOnlyList<RowBatch<Row>> Batches, int Generation)
    {
        /// <summary>Reads the unsent tail of a log and turns it into ordered wire batches.</summary>
        internal static PendingUpload<Row> From<Stored>(
            SyncCursorLog log, Func<Stored, Row> transform)
            where Stored : class
        {
            (byte[] bytes, int generation) = log.UnsyncedTail();
            // The 0 passed here is the starting offset within the tail bytes, so batching always
            // begins at the first unsent byte.
            return new(RowBatching.Batches<Stored, Row>(bytes, 0, BatchSize, transform), generation);
        }
    }

    /// <summary>Closure-backed <see cref="SyncCursorLog"/>.</summary>
    private sealed class CursorLog : SyncCursorLog
    {
        /// <summary>
        /// The tail supplier returns the unsent bytes together with the log generation they were
        /// read from.
        /// </summary>
        private readonly Func<(byte[] Bytes, int Generation)> unsyncedTail;
        private readonly Func<ulong, int, bool> advanceSyncCursor;

        public CursorLog(Func<(byte[] Bytes, int Generation)> unsyncedTail, Func<ulong, int, bool> advanceSyncCursor)
        {
            this.unsyncedTail = unsyncedTail;
            this.advanceSyncCursor = advanceSyncCursor;
        }

        public (byte[] Bytes, int Generation) UnsyncedTail() => unsyncedTail();
        public bool AdvanceSyncCursor(ulong by, int ifGeneration) => advanceSyncCursor(by, ifGeneration);
    }
}
