/*
 * Gives settings metadata for each event group: its identifier, whether the user may turn it off,
 * its display label, and the event kinds in it.
 */
namespace RalneTec.Core;
public static class EventTypeExtensions
{
    public static string Id(this EventType eventType) => eventType.RawValue();

    /// <summary>
    /// Lifecycle, sessions, screen lock and sleep can never be turned off; any other value,
    /// including an unnamed one, gives true.
    /// </summary>
    public static bool CanBeDisabled(this EventType eventType) => eventType switch
        {
        EventType.Lifecycle or EventType.Sessions or EventType.ScreenLock or EventType.Sleep => false,
        _ => true
    };

    public static string DisplayName(this EventType eventType) => eventType switch
        {
        EventType.Lifecycle => "Logging start and stop",
        EventType.Sessions => "App sessions",
        EventType.WindowSwitches => "Window switches start sessions",
        EventType.TitleChanges => "Title changes start sessions",
        EventType.ScreenLock => "Screen lock",
        EventType.Sleep => "Sleep and wake",
        EventType.DisplaySleep => "Display sleep",
        EventType.Screensaver => "Screensaver",
        EventType.AudioOutput => "Audio playback",
        EventType.AudioInput => "Microphone",
        EventType.Video => "Video playback",
        _ => throw new ArgumentOutOfRangeException(nameof(eventType), eventType, null)
    };

    /// <summary>
    /// Scans every EventKind through EventKind.EventType, so it throws if any kind lacks a mapping.
    /// WindowSwitches and TitleChanges get empty lists because no kind maps to them; AudioOutput
    /// gets its start and stop kinds in enum order.
    /// </summary>
    public static IReadOnlyList<EventKind> Kinds(this EventType eventType) =>
        Enum.GetValues<EventKind>().Where(kind => kind.EventType() == eventType).ToList();
}
