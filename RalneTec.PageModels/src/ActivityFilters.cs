/*
 * Filter state for the Activity stream is an immutable record, so value equality lets IsStandard
 * compare it with the default instance. Includes applies its checks in order: first the hidden
 * kind, then closed rows shorter than the threshold, then a trimmed, case-insensitive substring
 * search under the current culture over each row's searchable text.
 */
using System;
using System.Collections.Generic;
using RalneTec.Core;

namespace RalneTec.PageModels;

// Search, hidden-type and short-session filters for the Activity page's stream.
public sealed record ActivityFilters
{
    public static ActivityFilters Standard { get; } = new ActivityFilters();

    public string SearchText { get; init; } = "";
    public EquatableSet<ActivityRowKind> HiddenKinds { get; init; } = EquatableSet<ActivityRowKind>.Empty;
    public ShortSessionThreshold ShortSessionThreshold { get; init; } = ShortSessionThreshold.TenSeconds;
    public bool IsStandard => Equals(Standard);

    internal bool Includes(StreamRow row, DateTimeOffset now)
    {
        if (HiddenKinds.Contains(Kind(row))) return false;
        // Open rows have no End, so they get no duration and are never dropped here. For closed
        // rows, the enum's integer value is compared directly with the elapsed interval.
        if (ClosedDuration(row) is { } duration && duration < (int)ShortSessionThreshold) return false;

        // An empty or whitespace-only query matches every row that passed the checks above.
        var query = SearchText.Trim();
        if (query.Length == 0) return true;
        foreach (var text in SearchableText(row))
        {
            if (text.Contains(query, StringComparison.CurrentCultureIgnoreCase)) return true;
        }

        return false;
    }

    internal static ActivityRowKind Kind(StreamRow of)
    {
        // Sessions started by a window switch or a resume are Windows rows, and all other sessions
        // are Apps. Any row that is neither a session nor media is System.
        return of switch
        {
            StreamRow.Session session => session.Value.StartReason switch
            {
                SessionStartReason.WindowSwitch or SessionStartReason.Resumed => ActivityRowKind.Windows,
                _ => ActivityRowKind.Apps,
            },
            StreamRow.Media => ActivityRowKind.Media,
            _ => ActivityRowKind.System,
        };
    }

    private static double? ClosedDuration(StreamRow of)
    {
        return of switch
        {
            StreamRow.Session { Value: var value } => value.End is { } end ? end.TimeIntervalSince(value.Start) : null,
            StreamRow.Media { Value: var value } => value.End is { } end ? end.TimeIntervalSince(value.Start) : null,
            _ => null,
        };
    }

    /// <summary>
    /// Event rows are searchable only by their content title, and only when StreamRowText yields
    /// content. Rows of other types have no text, so they never match a non-empty query.
    /// </summary>
    private static IReadOnlyList<string> SearchableText(StreamRow of)
    {
        return of switch
        {
            StreamRow.Session { Value: var value } => value.Fields.SearchableValues,
            StreamRow.Media { Value: var value } => new[] { value.App },
            StreamRow.Event { Value: var value } => StreamRowText.Content(value) is { } content ? new[] { content.Title } : Array.Empty<string>(),
            _ => Array.Empty<string>(),
        };
    }
}
