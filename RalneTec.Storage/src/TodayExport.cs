using System.IO;
using System.Text.Json;
using RalneTec.Core;

namespace RalneTec.Storage;

/// <summary>
/// The user-facing local export: a timestamped JSON-lines file of everything measured
/// today, requested by the user through an explicit save action and otherwise unrelated to sync.
/// </summary>
public static class TodayExport
{
    /// <summary>
    /// Today's events and session minutes through <paramref name="calendar"/>'s time zone, one JSON value
    /// per line in the format the local logs already use (<see cref="JSONCoding"/>). A row that will not
    /// encode is left out rather than failing the whole export, so only rows that are unexpectedly
    /// corrupt are skipped.
    /// </summary>
    public static byte[] Data(EventStore events, SessionMinuteStore minutes, DateTimeOffset day, Calendar calendar)
    {
        // If the calendar cannot give a day interval for this moment, the export is empty rather
        // than an error.
        if (calendar.DateInterval(Calendar.Component.Day, day) is not { } today)
        {
            return [];
        }

        // The encoder uses the calendar's time zone, so exported timestamps match the day
        // boundaries chosen above.
        var encoder = JSONCoding.Encoder(calendar.TimeZone);
        using var result = new MemoryStream();
        // All events come first and then all minutes, so lines are grouped by kind, not merged in
        // time order.
        foreach (var eventValue in events.Events(today))
        {
            AppendLine(eventValue, encoder, result);
        }
        foreach (var minute in minutes.Minutes(today))
        {
            AppendLine(minute, encoder, result);
        }
        return result.ToArray();
    }

    private static void AppendLine<Value>(Value value, JSONEncoder encoder, MemoryStream result)
    {
        byte[] encoded;
        try
        {
            encoded = encoder.Encode(value);
        }
        catch (Exception exception) when (exception is JsonException or NotSupportedException)
        {
            return;
        }
        // The newline is written only after a successful encode, so a skipped row leaves no empty
        // line behind.
        result.Write(encoded);
        result.WriteByte(JSONLines.Newline);
    }
}
