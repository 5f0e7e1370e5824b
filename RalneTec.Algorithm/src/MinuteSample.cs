using RalneTec.Core;

namespace RalneTec.Algorithm;

/// <summary>
/// One minute's summed sample, together with the focus session it was mostly spent in and whether
/// a microphone session overlapped it.
/// </summary>
/// <param name="MicrophoneOverlaps">A microphone session covered some of the minute.</param>
internal sealed record MinuteSample(
    Sample Sample, FocusSession? DominantSession, bool MicrophoneOverlaps)
{
    /// <summary>The URL host of the minute's dominant session, if any.</summary>
    public string? Host => DominantSession?.Fields.UrlHost;
}
