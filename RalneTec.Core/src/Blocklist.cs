using System.Collections.Immutable;

namespace RalneTec.Core;

/// <summary>
/// The user's blocklist, normalized once: terms are trimmed and lower-cased, and blank terms are
/// dropped.
///
/// A <b>value type</b>: two blocklists are equal when they hold the same patterns.
/// </summary>
public sealed record Blocklist
{
    public Blocklist(IEnumerable<string> terms)
    {
        // Normalizing here means Matches only has to lower-case the candidates: "  Slack " is
        // stored as "slack".
        Patterns = EquatableList.ToEquatableList(
            from term in terms
            let pattern = term.Trim().ToLowerInvariant()
            where pattern.Length > 0
            select pattern);
    }

    public EquatableList<string> Patterns { get; init; }

    public bool IsEmpty => Patterns.Count == 0;

    public bool Matches(IEnumerable<string> candidates)
    {
        // An empty blocklist matches nothing; null candidates are skipped. Matching is a substring
        // test, so "slack" matches "Slack Huddle".
        return Patterns.Count > 0 && candidates.OfType<string>()
            .Select(candidate => candidate.ToLowerInvariant())
            .Any(candidate => Patterns.Any(pattern => candidate.Contains(pattern, StringComparison.Ordinal)));
    }

    public bool Matches(FocusFields fields) => Matches(fields.SearchableValues);
    public bool Matches(Event @event) => Matches(@event.FocusFields);
}
