using System.Diagnostics.CodeAnalysis;
using RalneTec.Algorithm;
using RalneTec.Core;

namespace RalneTec.PageModels;

/// <summary>
/// Reads and derives one specific day's minutes for the history views — independent of today's coordinator state.
/// </summary>
/// <remarks>
/// Persisted derived minutes for a day are reused only while every row carries <see cref="DerivedMinute.AlgorithmVersion"/> =
/// <see cref="AlgorithmVersion.Current"/>: a row written before a derivation change is re-derived from the raw stores (from the day before,
/// so day-boundary context matches), saved, and returned like a cache miss.
/// </remarks>
internal sealed class DayDerivation(EventStore eventStore, SessionMinuteStore minuteStore, DerivedMinuteStore derivedStore, PurposeOverrideStore purposeOverrides, Func<AppSettings> settingsProvider, Calendar calendar)
{
    public Calendar Calendar { get; } = calendar;

    /// <summary>The local-day interval containing <paramref name="containing"/>, in this view's calendar.</summary>
    public DateInterval Day(DateTimeOffset containing)
    {
        return DayBoundaries.Day(containing, Calendar);
    }

    /// <summary>Appends one raw minute to the history (the caller updates anything live).</summary>
    public void Append(SessionMinute minute)
    {
        minuteStore.Append(minute);
    }

    /// <summary>The raw inputs of <paramref name="in"/> — its minutes and its events, widened by a day at the start.</summary>
    public DayRows Rows(DateInterval @in)
    {
        return new(eventStore.Events(EventWindow(@in)), minuteStore.Minutes(@in));
    }

    /// <summary>The event-scan window ending with <paramref name="endingWith"/> that also carries the day before it for open-event pairing.</summary>
    public DateInterval EventWindow(DateInterval endingWith)
    {
        // The start moves back a day so events opened the evening before can pair with their ends
        // inside this day.
        return new(DayBefore(endingWith.Start), endingWith.End);
    }

    /// <summary>The start of the civil day before the one starting at <paramref name="dayStart"/> — the DST-aware step back.</summary>
    /// <remarks>
    /// Steps back one calendar day instead of subtracting 24 hours, which drifts an hour across a DST change. An unrepresentable predecessor
    /// falls back to <paramref name="dayStart"/>.
    /// </remarks>
    public DateTimeOffset DayBefore(DateTimeOffset dayStart)
    {
        // Stepping one calendar day back keeps the start at local midnight across a DST change,
        // where subtracting 24 hours would land an hour off.
        return Calendar.Date(Calendar.Component.Day, -1, dayStart) ?? dayStart;
    }

    /// <summary>Derives the minutes of <paramref name="day"/> from <paramref name="rows"/> — pure.</summary>
    public IReadOnlyList<DerivedMinute> Derive(DateInterval day, DayRows rows, DateTimeOffset now)
    {
        var settings = settingsProvider();
        // Disabled context metrics and the idle-minute threshold come from the settings read once
        // at the top, so one derivation never mixes two settings snapshots.
        return DerivationPipeline.Derive(new(day, rows.FocusSessions(now), rows.Minutes, rows.MediaSessions(now), rows.Events, ShippedPurposeTable.Shipped.Overlaid(purposeOverrides.Load()), settings.ValidIdleMinutes, settings.DisabledContextMetrics), now);
    }

    /// <summary>Persists <paramref name="minutes"/> as the derived buckets of <paramref name="day"/>.</summary>
    public void Save(IReadOnlyList<DerivedMinute> minutes, DateInterval day)
    {
        derivedStore.Save(minutes, day.Start);
    }

    /// <summary>The deriving-once answer for <paramref name="for"/>: fresh persisted buckets are reused, otherwise the raw inputs are loaded and derived once.</summary>
    /// <remarks>
    /// A stored read that misses — or finds rows from an older <see cref="DerivedMinute.AlgorithmVersion"/> — falls back to deriving at
    /// <paramref name="now"/> and saving the result.
    /// </remarks>
    public IReadOnlyList<DerivedMinute> Minutes(DateInterval @for, DateTimeOffset now)
    {
        // A miss derives at the given moment and saves, so a repeat call for the same day reuses
        // the stored rows.
        return CurrentStoredMinutes(@for) ?? DeriveAndSave(@for, Rows(@for), now);
    }

    /// <summary>The deriving-once answer for every one of <paramref name="forDays"/> — the week's buckets in one pass.</summary>
    /// <remarks>
    /// Every day's stored buckets are read first; only the days with none pay for the raw rows, and those are read together as one window
    /// (<see cref="EventWindow(DateInterval)"/>-widened) before being split back per day. When every day already holds current buckets,
    /// nothing is derived. Each missing day gets only its own events and those of the day before it — the same rows the single-day
    /// <see cref="Minutes(DateInterval, DateTimeOffset)"/> path feeds.
    /// </remarks>
    /// <returns>One entry per input day, in order.</returns>
    public IReadOnlyList<IReadOnlyList<DerivedMinute>> Minutes(IReadOnlyList<DateInterval> forDays, DateTimeOffset now)
    {
        var stored = forDays.Select(CurrentStoredMinutes).ToList();
        var missingDays = forDays.Where((_, index) => stored[index] == null).ToList();
        if (missingDays.Count == 0)
            return stored.Select((IReadOnlyList<DerivedMinute>? minutes) => minutes ?? []).ToList();

        // One window spanning the earliest to the latest missing day, widened back a day by Rows;
        // days in between that are already stored are read too but never used.
        var missingRows = Rows(new(missingDays.Min(day => day.Start), missingDays.Max(day => day.End)));
        // Minutes and events are bucketed by the start of their civil day, so the keys match
        // day.Start and DayBefore(day.Start) exactly under the same calendar.
        var minutesByDay = missingRows.Minutes.GroupBy(minute => Calendar.StartOfDay(minute.MinuteStart)).ToDictionary(group => group.Key, group => group.ToList());
        Dictionary<DateTimeOffset, List<Event>> eventsByDay = missingRows.Events.GroupBy(@event => Calendar.StartOfDay(@event.Date)).ToDictionary(group => group.Key, group => group.ToList());
        return forDays.Select((day, index) => {
            // Days with current stored buckets are returned unchanged, keeping one entry per input
            // day in the input order.
            if (stored[index] is { } minutes)
                return minutes;

            // Each missing day gets the events of the day before it plus its own, matching
            // EventWindow in the single-day path, so both paths derive from the same inputs.
            DayRows dayRows = new([.. eventsByDay.GetValueOrDefault(DayBefore(day.Start), []), .. eventsByDay.GetValueOrDefault(day.Start, [])], minutesByDay.GetValueOrDefault(day.Start, []));
            return DeriveAndSave(day, dayRows, now);
        }).ToList();
    }

    /// <summary>The stored buckets of <paramref name="day"/> when every row is derivation-current, or null when a re-derivation is due.</summary>
    private IReadOnlyList<DerivedMinute>? CurrentStoredMinutes(DateInterval day)
    {
        var minutes = derivedStore.Minutes(day.Start);
        // An empty read counts as a miss, so a day with no stored rows is always derived; one
        // stale row is enough to re-derive the whole day.
        if (minutes.Count == 0 || minutes.Any(minute => minute.AlgorithmVersion != AlgorithmVersion.Current))
            return null;

        return minutes;
    }

    /// <summary>Derives <paramref name="day"/> from <paramref name="rows"/>, saves the buckets, and returns them.</summary>
    /// <remarks>The single-day core both public <see cref="Minutes(DateInterval, DateTimeOffset)">Minutes</see> overloads share.</remarks>
    private IReadOnlyList<DerivedMinute> DeriveAndSave(DateInterval day, DayRows rows, DateTimeOffset now)
    {
        var minutes = Derive(day, rows, now);
        Save(minutes, day);
        return minutes;
    }
}
