namespace RalneTec.ComponentModels;

/// <summary>One minute's coverage as the input share of that minute.</summary>
public sealed record MinuteActivity(DateTimeOffset MinuteStart, double InputShare)
{
    public DateTimeOffset MinuteStart { get; init; } = MinuteStart;

    /// <summary>
    /// The share is clamped to 0 through 1, so 1.4 is stored as 1 and -0.2 as 0.
    /// </summary>
    public double InputShare { get; init; } = Math.Min(Math.Max(InputShare, 0), 1);

    public DateTimeOffset Id => MinuteStart;
}
