namespace RalneTec.Algorithm;

using RalneTec.Core;

/// <summary>Wire/storage raw value of an <see cref="ActivityLevel"/>.</summary>
public static class ActivityLevelExtensions
{
    /// <summary>
    /// Any value other than low or medium maps to "high".
    /// </summary>
    public static string RawValue(this ActivityLevel level) => level switch
    {
        ActivityLevel.Low => "low",
        ActivityLevel.Medium => "medium",
        _ => "high",
    };
}

/// <summary>
/// Input activity and its intensity levels.
/// Keyboard is judged by key presses alone;
/// intensity choices are labelled and isolated so they can be tuned
/// without re-architecting detection.
/// </summary>
public static class InputActivity
{
    /// <summary>
    /// With 200 presses as full scale, 30 presses give 0.15 (medium) and 100 give 0.5 (high).
    /// </summary>
    public static ActivityLevel KeyboardLevel(Sample of) => Level(of.KeyPresses / Weights.ReferenceKeyPressesPerMinute);

    /// <summary>
    /// The strongest channel decides, each scaled to its own full value: 20 clicks alone give 0.5,
    /// which is high.
    /// </summary>
    public static ActivityLevel MouseLevel(Sample of) => Level(
        new[] { of.Clicks / Weights.ReferenceClicksPerMinute, of.Drags / Weights.ReferenceDragsPerMinute, of.ScrollTicks / Weights.ReferenceScrollTicksPerMinute, of.MouseDistance / Weights.ReferenceMouseDistancePerMinute }.Max());

    /// <summary>A minute counts as active when it holds more than five one-second samples with input.</summary>
    public static bool IsActive(SessionMinute minute) => minute.SamplesWithInput > 5;

    /// <summary>
    /// Counts minutes with six or more input seconds.
    /// </summary>
    public static int ActiveMinuteCount(IReadOnlyList<SessionMinute> of) => of.Count(IsActive);

    /// <summary>The shared activity thresholds.</summary>
    internal static ActivityLevel Level(double forShare) =>
        forShare >= Weights.HighActivityShare ? ActivityLevel.High :
        forShare >= Weights.MediumActivityShare ? ActivityLevel.Medium : ActivityLevel.Low;
}
