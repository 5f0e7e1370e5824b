/*
 * An immutable labeled bar. The constructor clamps its share to 0 to 1, so 1.4 is stored as 1 and
 * -0.2 as 0.
 */
namespace RalneTec.ComponentModels;

public sealed record ShareBar
{
    public ShareBar(string id, string label, string value, double share, PaletteColor color)
    {
        Id = id;
        Label = label;
        Value = value;
        Share = Math.Min(Math.Max(share, 0), 1);
        Color = color;
    }

    public string Id { get; }

    public string Label { get; }

    public string Value { get; }

    public double Share { get; }

    public PaletteColor Color { get; }
}
