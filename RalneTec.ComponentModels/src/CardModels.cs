using RalneTec.Core;

namespace RalneTec.ComponentModels;

/// <summary>
/// Named, parameterless action row.
/// </summary>
public sealed record RowAction(string Id, string Title, Action Perform);

/// <summary>
/// Label / value detail row.
/// </summary>
public sealed record TableRowDetail(string Label, string Value)
{
    /// <summary>
    /// The label doubles as the id, so labels should be unique within one list of rows.
    /// </summary>
    public string Id => Label;
}
