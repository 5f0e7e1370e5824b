using System;
using System.Collections.Generic;
using RalneTec.Core;

namespace RalneTec.Storage;

/// <summary>
/// Reclaims recorded content matched by a blocklist term while the event log and the
/// derived per-session minute files are rewritten together, so the surviving log still
/// rebuilds into the same minute store. A single <see cref="EventStore.Rewrite"/> decides
/// the matched sessions — in the same pass that reduces their matched events to their
/// opening signals — and records them, and <see cref="SessionMinuteStore.Rewrite"/> then
/// reduces those sessions' minutes to their counts.
/// </summary>
public static class BlocklistPurge
{
  public static void Purge(string term, EventStore events, SessionMinuteStore minutes)
  {
    Blocklist blocklist = new Blocklist(new string[] { term });
    if (blocklist.IsEmpty) return;

    HashSet<Guid> blockedSessions = new HashSet<Guid>();
    bool rewritten = events.Rewrite(delegate(Event @event)
    {
      if (!blocklist.Matches(@event)) return @event;

      // Matched events other than a session start are dropped entirely.
      if (@event.Kind != EventKind.SessionStart) return null;

      // The session start survives as a purged marker with its id, date, timezone and start
      // reason, so the session still exists in the log.
      blockedSessions.Add(@event.Id);
      return new Event(
        EventKind.SessionStart,
        @event.Id,
        @event.Date,
        @event.Timezone,
        startReason: @event.StartReason,
        isBlocked: true);
    });
    // Nothing matched, or the log kept its content, so the minute files are left alone.
    if (!rewritten || blockedSessions.Count == 0) return;

    // This must follow the event rewrite, because that pass is what fills blockedSessions.
    minutes.Rewrite(delegate(SessionMinute minute)
    {
      return blockedSessions.Contains(minute.SessionIdentifier)
        ? minute.CountsOnly : minute;
    });
  }
}
