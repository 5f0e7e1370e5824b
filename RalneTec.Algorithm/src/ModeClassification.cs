using RalneTec.Core;

namespace RalneTec.Algorithm;

/// <summary>A minute's mode and its intensity.</summary>
internal readonly record struct ModeClassification(Mode Mode, double Intensity);
