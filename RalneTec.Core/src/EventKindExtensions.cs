/*
 * Classifies event kinds. Each kind maps to its EventType group, and that mapping also decides
 * which kinds count as presence changes. Media kinds map to their stream and are marked as a start
 * or a stop. EventTypeExtensions.Kinds inverts the group mapping by scanning every kind through
 * it.
 */
namespace RalneTec.Core;
public static class EventKindExtensions
{
    /// <summary>
    /// Throws ArgumentOutOfRangeException for any kind not listed, and callers such as IsPresence
    /// and Event.EventType let it propagate.
    /// </summary>
    public static EventType EventType(this EventKind kind) =>
        kind switch
        {
            EventKind.Started or EventKind.Stopped => RalneTec.Core.EventType.Lifecycle,
            EventKind.ScreenLocked or EventKind.ScreenUnlocked => RalneTec.Core.EventType.ScreenLock,
            EventKind.Slept or EventKind.Woke => RalneTec.Core.EventType.Sleep,
            EventKind.DisplaySlept or EventKind.DisplayWoke => RalneTec.Core.EventType.DisplaySleep,
            EventKind.ScreensaverStarted or EventKind.ScreensaverStopped => RalneTec.Core.EventType.Screensaver,
            EventKind.SessionStart or EventKind.SessionEnd => RalneTec.Core.EventType.Sessions,
            EventKind.AudioOutputStart or EventKind.AudioOutputStop => RalneTec.Core.EventType.AudioOutput,
            EventKind.AudioInputStart or EventKind.AudioInputStop => RalneTec.Core.EventType.AudioInput,
            EventKind.VideoStart or EventKind.VideoStop => RalneTec.Core.EventType.Video,
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
        };

    /// <summary>
    /// Only the screen lock, sleep, display sleep and screensaver groups count as presence;
    /// lifecycle, sessions and media give false.
    /// </summary>
    public static bool IsPresence(this EventKind kind) => kind.EventType() switch
        {
            RalneTec.Core.EventType.ScreenLock or RalneTec.Core.EventType.Sleep or RalneTec.Core.EventType.DisplaySleep or RalneTec.Core.EventType.Screensaver => true,
            _ => false
        };

    /// <summary>
    /// Returns null instead of throwing for kinds that are not media, so it can be called on any
    /// kind.
    /// </summary>
    public static MediaStream? MediaStream(this EventKind kind) =>
        kind switch
        {
            EventKind.AudioOutputStart or EventKind.AudioOutputStop => RalneTec.Core.MediaStream.AudioOutput,
            EventKind.AudioInputStart or EventKind.AudioInputStop => RalneTec.Core.MediaStream.AudioInput,
            EventKind.VideoStart or EventKind.VideoStop => RalneTec.Core.MediaStream.Video,
            _ => null
        };

    /// <summary>
    /// Matches the kinds that MediaStreamExtensions.StartKind returns; IsMediaStop matches those
    /// from StopKind.
    /// </summary>
    public static bool IsMediaStart(this EventKind kind) =>
        kind is EventKind.AudioOutputStart or EventKind.AudioInputStart or EventKind.VideoStart;

    public static bool IsMediaStop(this EventKind kind) =>
        kind is EventKind.AudioOutputStop or EventKind.AudioInputStop or EventKind.VideoStop;
}
