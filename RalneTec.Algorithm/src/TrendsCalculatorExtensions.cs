/*
 * Extension helpers: one reads a chosen meter's value from minute meters, the other tests whether
 * a minute starts inside an interval.
 */
namespace RalneTec.Algorithm;

using RalneTec.Core;

internal static class TrendsCalculatorExtensions
{
    /// <summary>
    /// Any Meter value other than the first three, including values with no name, falls through to
    /// Chaos.
    /// </summary>
    public static double? Fill(this MinuteMeters meters, Meter of) =>
        of switch
        {
            Meter.LockedIn => meters.LockedIn,
            Meter.Productivity => meters.Productivity,
            Meter.DeepInThought => meters.DeepInThought,
            _ => meters.Chaos
        };

    /// <summary>
    /// Half-open check: a minute starting exactly at Start is inside, one starting exactly at End
    /// is not.
    /// </summary>
    public static bool ContainsStart(this DateInterval interval, DerivedMinute of) =>
        interval.Start <= of.MinuteStart && of.MinuteStart < interval.End;
}
