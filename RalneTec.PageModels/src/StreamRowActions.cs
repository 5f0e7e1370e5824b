/*
 * Turns a stream row into the list of actions a user can take on it, each naming the target plus
 * title and toast text. Plan dispatches on the row kind. Session rows get event-type, term and
 * metric actions in a fixed order. Media rows get one event-type action, event rows get one only
 * when that type can be disabled, and anything else gets none.
 */
using RalneTec.Core;

namespace RalneTec.PageModels;

internal static class StreamRowActions
{
    public static IReadOnlyList<RowActionPlan> Plan(StreamRow row) => row switch
    {
        StreamRow.Session { Value: var session, Buckets: var buckets } => Plan(session, buckets),
        StreamRow.Media { Value.Stream: var stream } => [DisableEventType(stream.StartKind().EventType())],
        StreamRow.Event { Value.EventType: var eventType } when eventType.CanBeDisabled() => [DisableEventType(eventType)],
        _ => Array.Empty<RowActionPlan>(),
    };

    private static IReadOnlyList<RowActionPlan> Plan(FocusSession session, IReadOnlyList<SessionMinute> buckets)
    {
        // A blocked session offers no actions at all.
        if (session.IsBlocked)
        {
            return [];
        }

        var actions = new List<RowActionPlan>();
        // Only window-switch and title-change start reasons add an action; any other reason adds
        // nothing here.
        switch (session.StartReason)
        {
            case SessionStartReason.WindowSwitch:
                actions.Add(new RowActionPlan.DisableEventType(EventType.WindowSwitches, "All window switch boundaries", "Window switches no longer start sessions"));
                break;
            case SessionStartReason.TitleChange:
                actions.Add(new RowActionPlan.DisableEventType(EventType.TitleChanges, "All window title change boundaries", "Title changes no longer start sessions"));
                break;
        }

        var fields = session.Fields;
        // The title is skipped when it equals the app name, so a title "Editor" with app "Editor"
        // yields a single block action.
        if (fields.Title is { } title && title != fields.App)
        {
            actions.Add(BlockTerm(title));
        }

        if (fields.App is { } app)
        {
            actions.Add(BlockTerm(app));
        }

        // The host gets its own unclipped title wording, but its toast is still clipped.
        if (fields.UrlHost is { } host)
        {
            actions.Add(new RowActionPlan.BlockTerm(host, $"Anything on \"{host}\"", BlocklistToast(host)));
        }

        // Adds one disable action for each total item whose metric can be disabled, in the order
        // the totals are returned.
        actions.AddRange(StreamRowText.TotalItems(buckets)
            .Where(item => item.Metric.CanBeDisabled())
            .Select(item => new RowActionPlan.DisableMetric(item.Metric, $"Stop collecting {item.Metric.DisplayName()}", $"No longer collecting {item.Metric.DisplayName()}")));

        return actions;
    }

    private static RowActionPlan DisableEventType(EventType eventType)
        => new RowActionPlan.DisableEventType(eventType, $"All {eventType.DisplayName()} events", $"No longer logging {eventType.DisplayName().ToLowerInvariant()} events");

    /// <summary>
    /// Only the displayed text is clipped; the stored term stays whole.
    /// </summary>
    private static RowActionPlan BlockTerm(string term)
        => new RowActionPlan.BlockTerm(term, $"Anything named \"{StreamRowText.Clipped(term)}\"", BlocklistToast(term));

    private static string BlocklistToast(string term) => $"Added \"{StreamRowText.Clipped(term)}\" to blocklist";
}
