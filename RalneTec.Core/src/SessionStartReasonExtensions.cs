/*
 * Maps a session start reason to the event-type setting that governs it; reasons other than a
 * window switch or a title change give null.
 */
namespace RalneTec.Core;
public static class SessionStartReasonExtensions
{
    public static EventType? EventType(this SessionStartReason reason) => reason switch
        {
        SessionStartReason.WindowSwitch => RalneTec.Core.EventType.WindowSwitches,
        SessionStartReason.TitleChange => RalneTec.Core.EventType.TitleChanges,
        _ => null
    };
}
