using RalneTec.Core;

namespace RalneTec.Algorithm;

/// <summary>The day a derivation owns: its calendar interval and the rows whose minute
/// start falls inside it, plus the settings that shape it.</summary>
/// <param name="Day">The local day; carries the half-open UTC bounds and zone the
/// derivation works in.</param>
/// <param name="Sessions">Every focus session overlapping <paramref name="Day"/>.</param>
/// <param name="Minutes">Every minute whose start falls inside <paramref name="Day"/>.</param>
/// <param name="MediaSessions">Every media session overlapping <paramref name="Day"/>.</param>
/// <param name="Events">Every event whose timestamp falls inside <paramref name="Day"/>.</param>
/// <param name="PurposeTable">The app-that-you-are-inside-right-now table.</param>
/// <param name="IdleMinutes">The configurable idle threshold, in whole minutes.</param>
/// <param name="DisabledMetrics">Collection-turned-off metrics, if any; an empty set
/// when none is given.</param>
public sealed record DerivationInput(
    DateInterval Day,
    IReadOnlyList<FocusSession> Sessions,
    IReadOnlyList<SessionMinute> Minutes,
    IReadOnlyList<MediaSession> MediaSessions,
    IReadOnlyList<Event> Events,
    PurposeTable PurposeTable,
    int IdleMinutes,
    IReadOnlySet<ContextMetric> DisabledMetrics = null!)
{
    /// <summary>
    /// Redeclared so that an omitted or null argument becomes a new empty set for each instance.
    /// The fallback covers only the constructor argument; a with-expression assigns its value as
    /// given.
    /// </summary>
    public IReadOnlySet<ContextMetric> DisabledMetrics { get; init; } = DisabledMetrics ?? new HashSet<ContextMetric>();
}

/// <summary>
/// Per-minute view used by the derivation. As a record, it compares by value across all five
/// fields.
/// </summary>
internal sealed record MinuteInput(
    DateTimeOffset MinuteStart,
    Sample? Sample,
    bool IsAbsent,
    bool IsIdle,
    PurposeWeights PurposeWeights);
