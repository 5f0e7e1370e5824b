/*
 * Formats a minute count as hours and minutes text, where zero or negative gives 0m.
 */
namespace RalneTec.ComponentModels;

public static class ChartModels
{
    public static string FormatMinutes(int minutes)
    {
        if (minutes <= 0)
        {
            return "0m";
        }

        var hours = minutes / 60;
        var mins = minutes % 60;
        if (hours == 0)
        {
            return $"{mins}m";
        }

        // For example, 125 gives 2h 5m and 120 gives 2h.
        return mins == 0 ? $"{hours}h" : $"{hours}h {mins}m";
    }
}
