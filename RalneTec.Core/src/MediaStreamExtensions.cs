/*
 * Maps each media stream to its start and stop event kinds, the inverse of
 * EventKindExtensions.MediaStream; a value not listed throws ArgumentOutOfRangeException.
 */
namespace RalneTec.Core;
public static class MediaStreamExtensions
{
    public static EventKind StartKind(this MediaStream stream) => stream switch
        {
        MediaStream.AudioOutput => EventKind.AudioOutputStart,
        MediaStream.AudioInput => EventKind.AudioInputStart,
        MediaStream.Video => EventKind.VideoStart,
        _ => throw new ArgumentOutOfRangeException(nameof(stream), stream, null)
    };

    public static EventKind StopKind(this MediaStream stream) => stream switch
        {
        MediaStream.AudioOutput => EventKind.AudioOutputStop,
        MediaStream.AudioInput => EventKind.AudioInputStop,
        MediaStream.Video => EventKind.VideoStop,
        _ => throw new ArgumentOutOfRangeException(nameof(stream), stream, null)
    };
}
