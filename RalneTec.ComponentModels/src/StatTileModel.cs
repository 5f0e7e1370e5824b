/*
 * Immutable text for one stat tile: an id, title, value and caption, plus an optional highlight
 * that stays null when not given.
 */
namespace RalneTec.ComponentModels;

public sealed record StatTileModel
{
    public StatTileModel(string id, string title, string value, string caption, string? highlight = null)
    {
        Id = id;
        Title = title;
        Value = value;
        Caption = caption;
        Highlight = highlight;
    }

    public string Id { get; }

    public string Title { get; }

    public string Value { get; }

    public string Caption { get; }

    public string? Highlight { get; }
}
