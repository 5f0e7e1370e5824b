namespace RalneTec.ComponentModels;

/// <summary>
/// Describes one row's static content.
/// </summary>
public sealed record TableRow
{
    /// <summary>
    /// Optional lists default to empty, so callers may pass null and the row never holds a null
    /// list.
    /// </summary>
    public TableRow(
        string id,
        DateTimeOffset timestamp,
        string title,
        TableRowType rowType,
        string? subtitle = null,
        string? duration = null,
        IReadOnlyList<MinuteActivity>? activity = null,
        string? totals = null,
        IReadOnlyList<TableRowDetail>? details = null,
        IReadOnlyList<RowAction>? actions = null)
    {
        Id = id;
        Timestamp = timestamp;
        Title = title;
        Subtitle = subtitle;
        Duration = duration;
        RowType = rowType;
        // HasActivityLine and HasSubtitleLine read Count, which relies on these lists never being
        // null.
        Activity = activity ?? [];
        Totals = totals;
        Details = details ?? [];
        // A row with no actions gets an empty list rather than null.
        Actions = actions ?? [];
    }

    public string Id { get; }

    public DateTimeOffset Timestamp { get; }

    public string Title { get; }

    public string? Subtitle { get; }

    public string? Duration { get; }

    public TableRowType RowType { get; }

    public IReadOnlyList<MinuteActivity> Activity { get; }

    public string? Totals { get; }

    public IReadOnlyList<TableRowDetail> Details { get; }

    public IReadOnlyList<RowAction> Actions { get; }

    /// <summary>Subtitles and expanded details share one secondary line.</summary>
    public bool HasSubtitleLine => Subtitle is not null || Details.Count > 0;

    /// <summary>The right aligned summary rides with its per minute bar, or alone when there are no minutes.</summary>
    public bool HasActivityLine => Activity.Count > 0 || Totals is not null;
}
