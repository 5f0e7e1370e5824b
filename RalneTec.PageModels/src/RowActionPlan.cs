/*
 * Describes one action offered for a stream row: what it disables or blocks, plus the title and
 * toast text shown for it.
 */
namespace RalneTec.PageModels;

using RalneTec.Core;

/// <summary>
/// Title labels the action and Toast is the confirmation text shown after it is applied.
/// </summary>
internal abstract record RowActionPlan(string Title, string Toast)
{
    public sealed record DisableEventType(EventType EventType, string Title, string Toast) : RowActionPlan(Title, Toast);
    public sealed record BlockTerm(string Term, string Title, string Toast) : RowActionPlan(Title, Toast);
    public sealed record DisableMetric(ContextMetric Metric, string Title, string Toast) : RowActionPlan(Title, Toast);
}
