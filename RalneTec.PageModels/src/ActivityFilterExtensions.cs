/*
 * Gives the Activity page's filter options an identifier and a display title. Row kinds use their
 * raw value as the id, and short-session thresholds use their integer value.
 */
namespace RalneTec.PageModels;

public static class ActivityRowKindExtensions
{
    public static string Id(this ActivityRowKind kind) =>
        Core.RawValues.RawValue(kind);

    public static string Title(this ActivityRowKind kind) => kind switch
    {
        ActivityRowKind.Apps => "Apps",
        ActivityRowKind.Windows => "Windows",
        ActivityRowKind.Media => "Media",
        _ => "System",
    };
}

public static class ShortSessionThresholdExtensions
{
    public static int Id(this ShortSessionThreshold threshold) => (int)threshold;

    /// <summary>
    /// Unlisted values fall through to the last arm, so any threshold other than those named
    /// displays as "1 min".
    /// </summary>
    public static string Title(this ShortSessionThreshold threshold) => threshold switch
    {
        ShortSessionThreshold.Off => "Nothing",
        ShortSessionThreshold.FiveSeconds => "5 s",
        ShortSessionThreshold.TenSeconds => "10 s",
        ShortSessionThreshold.ThirtySeconds => "30 s",
        _ => "1 min",
    };
}
