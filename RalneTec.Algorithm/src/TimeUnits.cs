/*
 * Holds time-conversion constants plus a one-half fraction used as a midpoint.
 */
namespace RalneTec.Algorithm;

internal static class TimeUnits
{
    public const double SecondsPerMinute = 60;
    public const int MinutesPerHour = 60;
    public const int HoursPerDay = 24;
    public const double MidpointFraction = 0.5;
}
