/*
 * Rebuilds focus and media sessions from a stream of logged events. Both builders first sort
 * events by date. Each start is then paired with the first end or stop event that carries the same
 * session identifier. A session with no matching end is closed by other evidence. For focus
 * sessions this is the activity recorded in per-minute buckets. For media sessions it is the next
 * logging restart. Otherwise the session is left open.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalneTec.Core;

public static class SessionLedger
{
    public static IReadOnlyList<FocusSession> FocusSessions(IEnumerable<Event> from, IEnumerable<SessionMinute> minutes, DateTimeOffset now)
    {
        var ordered = Ordered(from);
        var endsByIdentifier = FirstBySessionIdentifier(ordered.Where(@event => @event.Kind == EventKind.SessionEnd));
        var latestBucketEnd = new Dictionary<Guid, DateTimeOffset>();
        foreach (var minute in minutes)
        {
            // Each sample is counted as one second of activity, capped at a full minute. A minute
            // at 10:05:00 with 42 samples ends at 10:05:42, and one with 90 samples ends at
            // 10:06:00.
            var bucketEnd = minute.MinuteStart.AddSeconds(Math.Min(minute.InteractionSampleCount, 60));
            // Keeps the latest bucket end seen per session, whatever order the minutes arrive in.
            latestBucketEnd[minute.SessionIdentifier] = latestBucketEnd.TryGetValue(minute.SessionIdentifier, out var currentEnd) && currentEnd > bucketEnd ? currentEnd : bucketEnd;
        }

        var starts = ordered.Where(@event => @event.Kind == EventKind.SessionStart).ToList();
        var loggingRestartDates = ordered.Where(@event => @event.Kind == EventKind.Started).Select(@event => @event.Date).ToList();
        return starts.Select((start, index) =>
        {
            // Only the latest start by date may stay open. Every earlier unmatched start gets an
            // inferred end.
            var startsNewestSession = index == starts.Count - 1;
            // A logging start after this session began means the session cannot still be
            // running.
            var loggingStoppedAfterSessionStarted = loggingRestartDates.Any(date => date > start.Date);
            DateTimeOffset? end;
            SessionEndReason? endReason;
            if (endsByIdentifier.TryGetValue(start.Id, out var matchingEnd))
            {
                end = matchingEnd.Date;
                endReason = matchingEnd.EndReason;
            }
            else if (startsNewestSession && !loggingStoppedAfterSessionStarted)
            {
                end = null;
                endReason = null;
            }
            else
            {
                // With no recorded minutes, the session ends at its own start and so has zero
                // length. The end reason stays null because nothing recorded why it ended.
                var lastActivity = latestBucketEnd.TryGetValue(start.Id, out var bucketEnd) ? bucketEnd : start.Date;
                end = lastActivity > start.Date ? lastActivity : start.Date;
                endReason = null;
            }

            // A missing start reason becomes the enum's default value.
            return new FocusSession(start.Id, start.Date, end, start.FocusFields, start.IsBlocked, start.StartReason.GetValueOrDefault(), endReason);
        }).ToList();
    }

    public static IReadOnlyList<MediaSession> MediaSessions(IEnumerable<Event> from, DateTimeOffset now)
    {
        var ordered = Ordered(from);
        var stopsByIdentifier = FirstBySessionIdentifier(ordered.Where(@event => @event.Kind.IsMediaStop()));
        var loggingRestartDates = ordered.Where(@event => @event.Kind == EventKind.Started).Select(@event => @event.Date).ToList();
        var sessions = new List<MediaSession>();
        foreach (var start in ordered.Where(@event => @event.Kind.IsMediaStart()))
        {
            // Starts whose kind maps to no stream, or that carry no app, produce no session.
            if (start.Kind.MediaStream() is not { } stream || start.App is not { } app) continue;
            var end = stopsByIdentifier.TryGetValue(start.Id, out var stop)
                ? stop.Date
                : loggingRestartDates.Where(date => date > start.Date).Select(date => (DateTimeOffset?)date).FirstOrDefault();
            sessions.Add(new MediaSession(start.Id, stream, app, start.Date, end));
        }

        return sessions;
    }

    /// <summary>
    /// OrderBy is stable, so events with equal dates keep their input order.
    /// </summary>
    private static List<Event> Ordered(IEnumerable<Event> events) => events.OrderBy(@event => @event.Date).ToList();

    private static Dictionary<Guid, Event> FirstBySessionIdentifier(IEnumerable<Event> events)
    {
        var result = new Dictionary<Guid, Event>();
        foreach (var @event in events)
        {
            // Events without a session identifier are skipped. TryAdd keeps the earliest event per
            // identifier, so later duplicates are ignored.
            if (@event.SessionIdentifier is { } id) result.TryAdd(id, @event);
        }

        return result;
    }
}
