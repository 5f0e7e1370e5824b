/*
 * Looks up purpose weights for an app and a host in a PurposeTable, and picks a purpose for the
 * current mode. PurposeWeights holds positive per-purpose weights, a separate "any" weight and a
 * music flag, and compares by value. Lookup merges the host and app entries when both exist, else
 * uses whichever exists, else falls back to empty weights. Resolve finds a leader (Known, Any or
 * Unknown). For a mode with a family it may narrow to that family's likeliest purpose. For a mode
 * without a family it may keep the previous purpose. ShippedPurposeTable builds the built-in table
 * from group lists.
 */
using RalneTec.Core;

namespace RalneTec.Algorithm;

internal sealed class PurposeWeights : IEquatable<PurposeWeights>
{
    public PurposeWeights(PurposeEntry entry)
        : this(WithUnknown(entry), entry.AnyPercentage, entry.IsMusic) {}

    public PurposeWeights(IReadOnlyDictionary<Purpose, int> weights, int anyWeight, bool isMusic)
    {
        // Non-positive weights are dropped, so Count, equality and PossibleKnownPurposes only see
        // positive entries.
        Weights = weights
            .Where(pair => pair.Value > 0)
            .ToDictionary(pair => pair.Key, pair => pair.Value);
        AnyWeight = anyWeight;
        IsMusic = isMusic;
    }

    public IReadOnlyDictionary<Purpose, int> Weights { get; }
    public int AnyWeight { get; }
    public bool IsMusic { get; }

    public int Weight(Purpose of) => Weights.GetValueOrDefault(of, 0);
    /// <summary>
    /// Since zero weights are dropped, two sets that differ only by zero entries are equal.
    /// </summary>
    public bool Equals(PurposeWeights? other) =>
        other is not null
        && AnyWeight == other.AnyWeight
        && IsMusic == other.IsMusic
        && Weights.Count == other.Weights.Count
        && Weights.All(pair => other.Weights.TryGetValue(pair.Key, out var value) && value == pair.Value);

    public override bool Equals(object? obj) => Equals(obj as PurposeWeights);

    public override int GetHashCode()
    {
        // The hash walks AllPurposes in enum order, not dictionary order. Absent purposes count as
        // 0, so equal sets hash alike.
        var hash = HashCode.Combine(AnyWeight, IsMusic);
        foreach (var purpose in PurposeResolver.AllPurposes)
            hash = HashCode.Combine(hash, Weight(purpose));
        return hash;
    }

    public static bool operator ==(PurposeWeights? left, PurposeWeights? right) =>
        left is not null ? left.Equals(right) : right is null;

    public static bool operator !=(PurposeWeights? left, PurposeWeights? right) => !(left == right);

    private static Dictionary<Purpose, int> WithUnknown(PurposeEntry entry)
    {
        var weights = entry.Percentages.ToDictionary(pair => pair.Key, pair => pair.Value);
        weights[Purpose.Unknown] = entry.UnknownPercentage;
        return weights;
    }
}

internal abstract record PurposeLeader
{
    public sealed record Known(Purpose Value) : PurposeLeader;
    public sealed record Any : PurposeLeader;
    public sealed record Unknown : PurposeLeader;

    /// <summary>
    /// Any and Unknown leaders both map to Purpose.Unknown.
    /// </summary>
    public Purpose Purpose => this is Known known ? known.Value : Purpose.Unknown;
}

internal static class PurposeResolver
{
    /// <summary>
    /// Enum declaration order; MostLikely resolves weight ties by this order.
    /// </summary>
    public static readonly IReadOnlyList<Purpose> AllPurposes = Enum.GetValues<Purpose>();

    /// <summary>
    /// Purposes not listed here, such as Unknown, belong to no family, so IsInFamily is false for
    /// them.
    /// </summary>
    public static readonly IReadOnlyDictionary<Purpose, ModeFamily> PurposeFamilies = new Dictionary<Purpose, ModeFamily>
    {
        [Purpose.Entertainment] = ModeFamily.Consuming,
        [Purpose.Learn] = ModeFamily.Consuming,
        [Purpose.Build] = ModeFamily.Producing,
        [Purpose.Review] = ModeFamily.Producing,
        [Purpose.Communicate] = ModeFamily.Producing,
        [Purpose.Analyze] = ModeFamily.Producing,
        [Purpose.Design] = ModeFamily.Producing,
        [Purpose.Write] = ModeFamily.Producing,
        [Purpose.Meet] = ModeFamily.Producing,
        [Purpose.Plan] = ModeFamily.Producing,
        [Purpose.Research] = ModeFamily.Producing,
        [Purpose.Admin] = ModeFamily.Producing,
    };

    /// <summary>
    /// Empty weights with an any weight of 0, for which Leader always gives Unknown.
    /// </summary>
    public static readonly PurposeWeights UnknownWeights = new(new PurposeEntry(new Dictionary<Purpose, int>(), 0, false, false));

    public static PurposeWeights Lookup(string? app, string? host, PurposeTable table)
    {
        var hostEntry = table.HostEntry(host);
        var appEntry = table.AppEntry(app);
        if (hostEntry is not null && appEntry is not null)
            return Combined(new PurposeWeights(hostEntry), new PurposeWeights(appEntry));
        if (hostEntry is not null) return new PurposeWeights(hostEntry);
        return appEntry is not null ? new PurposeWeights(appEntry) : UnknownWeights;
    }

    /// <summary>
    /// A purpose scores when both sides name it, or when one side names it and the other has
    /// Unknown or any weight. Disagreeing purposes score nothing. Example: host Build 50, Unknown
    /// 50 with app Build 20, Write 80 and no any or unknown gives Build 50·20 + 50·20 = 2000, Write
    /// 50·80 = 4000, and Unknown 0.
    /// </summary>
    public static PurposeWeights Combined(PurposeWeights host, PurposeWeights app)
    {
        var hostUnknown = host.Weight(Purpose.Unknown);
        var appUnknown = app.Weight(Purpose.Unknown);
        var hostKnown = hostUnknown + host.AnyWeight;
        var appKnown = appUnknown + app.AnyWeight;
        var weights = new Dictionary<Purpose, int>
        {
            [Purpose.Unknown] = hostUnknown * appUnknown + hostUnknown * app.AnyWeight + host.AnyWeight * appUnknown,
        };
        foreach (var purpose in AllPurposes)
        {
            if (purpose == Purpose.Unknown) continue;
            var hostWeight = host.Weight(purpose);
            var appWeight = app.Weight(purpose);
            weights[purpose] = hostWeight * appWeight + hostWeight * appKnown + hostKnown * appWeight;
        }

        // Any survives only as the product of both sides' any weights.
        var combinedAny = host.AnyWeight * app.AnyWeight;
        if (combinedAny <= 0 && weights.Values.All(value => value <= 0))
            return new PurposeWeights(app.Weights, app.AnyWeight, host.IsMusic);
        return new PurposeWeights(weights, combinedAny, host.IsMusic);
    }

    public static Purpose Resolve(PurposeWeights weights, Mode mode, Purpose? previousPurpose)
    {
        var leader = Leader(weights);
        if (mode.Family() is not { } family)
        {
            // For a family-less mode the previous purpose persists while the leader is Any or the
            // weights still give it a positive share.
            if (previousPurpose is { } prior && (leader is PurposeLeader.Any || weights.Weight(prior) > 0))
                return prior;
            return leader.Purpose;
        }

        var familyPurpose = FamilyPurpose(weights, family, leader);
        return familyPurpose ?? leader.Purpose;
    }

    /// <summary>
    /// Returns null unless the leader is Known and the weights span at least one consuming and one
    /// producing purpose. Only then does it pick the highest-weighted purpose in the mode's family;
    /// any family other than Consuming takes the producing side.
    /// </summary>
    public static Purpose? FamilyPurpose(PurposeWeights @in, ModeFamily @for, PurposeLeader leader)
    {
        if (leader is not PurposeLeader.Known)
            return null;

        var purposes = PossibleKnownPurposes(@in);
        var media = purposes.Where(purpose => IsInFamily(purpose, ModeFamily.Consuming)).ToList();
        var focus = purposes.Where(purpose => IsInFamily(purpose, ModeFamily.Producing)).ToList();
        if (media.Count == 0 || focus.Count == 0) return null;
        return MostLikely(@in, @for == ModeFamily.Consuming ? media : focus);
    }

    public static bool IsInFamily(Purpose purpose, ModeFamily family) =>
        PurposeFamilies.TryGetValue(purpose, out var actualFamily) && actualFamily == family;

    public static PurposeLeader Leader(PurposeWeights of)
    {
        var unknown = of.Weight(Purpose.Unknown);
        // Ties favour Known. For example, Build 30 with any 30 and Unknown 30 leads with Build,
        // while Build 20 with the same others does not.
        if (MostLikely(of, PossibleKnownPurposes(of)) is { } purpose
            && of.Weight(purpose) >= Math.Max(of.AnyWeight, unknown))
            return new PurposeLeader.Known(purpose);
        // With no Known leader, a positive any weight wins over an equal unknown weight.
        if (of.AnyWeight <= 0 || of.AnyWeight < unknown)
            return new PurposeLeader.Unknown();
        return new PurposeLeader.Any();
    }

    public static IReadOnlyList<Purpose> PossibleKnownPurposes(PurposeWeights @in) =>
        AllPurposes.Where(purpose => purpose != Purpose.Unknown && @in.Weight(purpose) > 0).ToList();

    public static Purpose? MostLikely(PurposeWeights @in, IReadOnlyList<Purpose> among)
    {
        Purpose? best = null;
        foreach (var purpose in among)
        {
            // Only a strictly higher weight replaces the current best, so the first purpose in the
            // list wins ties. An empty list yields null.
            if (best is { } current && @in.Weight(purpose) <= @in.Weight(current)) continue;
            best = purpose;
        }
        return best;
    }
}

public static class ShippedPurposeTable
{
    /// <summary>
    /// Built once, when the type is first used.
    /// </summary>
    private static readonly PurposeTable shipped = new(
        Entries(ShippedPurposeGroups.Apps, WindowsPurposeTableEntries.Apps),
        Entries(ShippedPurposeGroups.Hosts, WindowsPurposeTableEntries.Hosts));

    public static PurposeTable Shipped => shipped;

    internal static Dictionary<string, PurposeEntry> Entries(
        IReadOnlyList<(IReadOnlyList<string> keys, PurposeEntry value)> groups,
        IReadOnlyList<(IReadOnlyList<string> keys, PurposeEntry value)> additions)
    {
        // Keys are normalised through PurposeTable.Key and then compared ordinally.
        var entries = new Dictionary<string, PurposeEntry>(StringComparer.Ordinal);
        foreach (var (keys, value) in groups)
            foreach (var key in keys)
                entries[PurposeTable.Key(key)] = value;
        foreach (var (keys, value) in additions)
            foreach (var key in keys)
                entries.TryAdd(PurposeTable.Key(key), value);
        return entries;
    }
}
