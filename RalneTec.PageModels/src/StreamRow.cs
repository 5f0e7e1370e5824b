/*
 * Represents a stream row as exactly one of three kinds: a focus session with its minute buckets,
 * a media session, or an event.
 */
namespace RalneTec.PageModels;

using RalneTec.Core;

internal abstract record StreamRow
{
    /// <summary>
    /// A private constructor means only the nested records can derive, so switches over these three
    /// cases are closed.
    /// </summary>
    private StreamRow()
    {
    }

    public sealed record Session(FocusSession Value, IReadOnlyList<SessionMinute> Buckets) : StreamRow;
    public sealed record Media(MediaSession Value) : StreamRow;
    public sealed record Event(RalneTec.Core.Event Value) : StreamRow;
}
