using System;
using System.Collections.Generic;
using RalneTec.Core;

namespace RalneTec.PageModels;

// A loaded day's raw rows, from which the day's focus and media sessions are derived.
internal sealed record DayRows(IReadOnlyList<Event> Events, IReadOnlyList<SessionMinute> Minutes)
{
    /// <summary>
    /// A shared instance with no events or minutes, for a day that has no loaded rows.
    /// </summary>
    public static DayRows Empty { get; } = new(Array.Empty<Event>(), Array.Empty<SessionMinute>());

    public IReadOnlyList<FocusSession> FocusSessions(DateTimeOffset now)
    {
        // Sessions are rebuilt from the raw rows on every call; now is passed through to the
        // ledger along with both row lists.
        return SessionLedger.FocusSessions(Events, Minutes, now);
    }

    public IReadOnlyList<MediaSession> MediaSessions(DateTimeOffset now)
    {
        // Media sessions come from events alone; the minutes are not passed in.
        return SessionLedger.MediaSessions(Events, now);
    }
}
