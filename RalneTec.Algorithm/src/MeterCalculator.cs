using RalneTec.Core;

namespace RalneTec.Algorithm;

/// <summary>Computes the meters from the analysis stream.</summary>
public static class MeterCalculator
{
    /// <summary>
    /// Attaches meters to a minute span's analysis. <paramref name="minutes"/> is the stream in
    /// <c>start</c> order; <paramref name="samples"/> runs parallel to it.
    /// </summary>
    internal static IReadOnlyList<DerivedMinute> ApplyMeters(
        IReadOnlyList<DerivedMinute> minutes, IReadOnlyList<Sample?> samples)
    {
        // Raw per-minute values are computed for every minute first, because smoothing reads up to
        // four earlier raw values and needs them all in place.
        var raw1 = new double[minutes.Count];
        var raw2 = new double[minutes.Count];
        var raw3 = new double[minutes.Count];

        for (var index = 0; index < minutes.Count; index++)
        {
            raw1[index] = LockedIn(minutes[index], samples[index]);
            raw2[index] = Productivity(minutes[index]);
            // Unlike the other two raw values, this one looks at neighbouring minutes up to ten
            // before and ten after.
            raw3[index] = DeepInThought(index, minutes, samples[index]);
        }

        var result = new List<DerivedMinute>(minutes.Count);
        for (var index = 0; index < minutes.Count; index++)
        {
            var minute = minutes[index];
            // Chaos is not smoothed: it already averages over its own 20-minute window.
            var meters = new MinuteMeters(
                Smoothed(raw1, index, minutes),
                Smoothed(raw2, index, minutes),
                Smoothed(raw3, index, minutes),
                Chaos(index, minutes));
            result.Add(minute with { Meters = meters });
        }

        return result;
    }

    /// <summary>
    /// Five-minute trailing average, newest weighted highest, weights <c>1, 0.25, 0.0625, ...</c>.
    /// An away minute keeps its raw value; the average stops at the nearest away minute before it.
    /// </summary>
    internal static double Smoothed(IReadOnlyList<double> raw, int at, IReadOnlyList<DerivedMinute> minutes)
    {
        // Away minutes are never blended, so the value reported while away is that minute's own
        // raw value.
        if (minutes[at].Mode.IsAway()) return raw[at];

        double weighted = 0, total = 0, weight = 1;
        // At most five minutes, this one and four before. Example: at = 2 gives first = 0, so only
        // three minutes are averaged.
        var first = Math.Max(0, at + 1 - Weights.MeterSmoothingWindowMinutes);
        for (var position = at; position >= first; position--)
        {
            // A break here also leaves total above zero, because the current minute was added
            // first with weight 1.
            if (minutes[position].Mode.IsAway()) break;
            weighted += weight * raw[position];
            total += weight;
            weight *= Weights.MeterSmoothingDecay;
        }

        // Dividing by the summed weights keeps a shortened window on the same scale. Example: raw
        // 1 now and 0 one minute before gives 1 / 1.25 = 0.8.
        return weighted / total;
    }

    /// <summary>Minutes spent giving a single task full attention on purpose.</summary>
    internal static double LockedIn(DerivedMinute minute, Sample? sample)
    {
        if (!minute.Mode.IsActive() || Weights.BreakPurposes.Contains(minute.Purpose)) return 0;
        // 120 presses give tanh(1), about 0.76; the value only approaches 1 as presses grow.
        var presses = Saturated((sample?.KeyPresses ?? 0) / Weights.ReferenceLockedInKeyPresses);
        // Even with no typing, an attentive minute keeps 30% credit.
        var typing = Weights.LockedInKeyFloor
                     + 0.7 * presses;
        return Attention(minute) * typing;
    }

    /// <summary>Minutes spent doing real work, credited at the intensity it actually looked like.</summary>
    internal static double Productivity(DerivedMinute minute)
    {
        if (minute.Mode.Family() != ModeFamily.Producing || Weights.BreakPurposes.Contains(minute.Purpose)) return 0;
        // Intensity 0.23 maps to tanh(1), about 0.76.
        var work = Saturated(minute.Intensity / Weights.ReferenceProductiveIntensity);
        // At full relevance and zero efficiency the credit drops by at most 15%. A missing
        // efficiency counts as 1, so there is no penalty.
        var efficiency = 1 - (minute.Signals.EfficiencyRelevance
                              * Weights.EfficiencyWeightInProductivity
                              * (1 - (minute.Signals.Efficiency ?? 1)));
        return work * efficiency;
    }

    /// <summary>Quiet minutes surrounded by intense work, decaying over a run of idle minutes.</summary>
    internal static double DeepInThought(int at, IReadOnlyList<DerivedMinute> minutes, Sample? sample)
    {
        var minute = minutes[at];
        if (sample is null || minute.Mode == Mode.Absent
            || Weights.BreakPurposes.Contains(minute.Purpose)) return 0;

        // Quiet falls with the square of input seconds. 30 active seconds give 1 - tanh(1), about
        // 0.24, and zero input gives 1.
        var quiet = 1 - Saturated(Math.Pow(sample.InputActiveSeconds / Weights.ReferenceDeepInputSeconds, 2));

        var neighbours = new List<double>();
        // The window covers ten minutes on both sides, so it also looks at minutes after this one.
        // Only producing minutes contribute.
        var last = Math.Min(minutes.Count, at + 1 + Weights.DeepInThoughtWindowMinutes);
        var first = Math.Max(0, at - Weights.DeepInThoughtWindowMinutes);
        for (var position = first; position < last; position++)
        {
            if (position == at) continue;
            var family = minutes[position].Mode.Family();
            if (family == ModeFamily.Producing)
                neighbours.Add(minutes[position].Intensity);
        }
        // With no producing neighbours the mean is null, which gives zero concentration and so
        // zero for the meter.
        var concentration = Saturated((Mean(neighbours) ?? 0) / Weights.ReferenceDeepIntensity);

        return quiet * concentration * IdleDecay(at, minutes);
    }

    /// <summary>
    /// <c>0.8</c> to the power of the number of consecutive idle minutes ending on this one, counting
    /// backwards; <c>1</c> outside idle.
    /// </summary>
    internal static double IdleDecay(int at, IReadOnlyList<DerivedMinute> minutes)
    {
        var run = 0;
        // Counting starts at this minute, so a non-idle minute gets 0.8^0 = 1. Three idle minutes
        // in a row give 0.512.
        for (var position = at; position >= 0 && minutes[position].Mode == Mode.Idle; position--)
        {
            run += 1;
        }
        return Math.Pow(Weights.DeepIdleDecayFactor, run);
    }

    /// <summary>
    /// How scattered attention was across the last 20 minutes, breaks left out.
    /// <c>null</c> on a break or where fewer than 10 of those minutes are not breaks.
    /// </summary>
    internal static double? Chaos(int at, IReadOnlyList<DerivedMinute> minutes)
    {
        if (minutes[at].Mode == Mode.Absent) return null;

        var window = Weights.ChaosWindowMinutes;
        var active = new List<int>();
        for (var position = Math.Max(0, (at + 1) - window); position <= at; position++)
        {
            if (minutes[position].Mode != Mode.Absent) active.Add(position);
        }
        // With fewer than 10 non-break minutes in the window, too little remains to judge, so null
        // is returned.
        if (active.Count < Weights.ChaosMinimumPresentMinutes) return null;

        // Weight is 1 for this minute and falls by 0.05 per minute back.
        double Recency(int position) => 1.0 - (double)(at - position) / window;
        // Purpose changes are counted only among minutes whose purpose is known.
        var known = active.Where(position => minutes[position].Purpose != Purpose.Unknown).ToList();
        double recencyWeightedChanges = 0;
        for (var index = 1; index < known.Count; index++)
        {
            if (minutes[known[index - 1]].Purpose != minutes[known[index]].Purpose)
                recencyWeightedChanges += Recency(known[index]);
        }

        var weightByApplication = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var position in active)
        {
            var application = minutes[position].FocusedApp;
            if (application is null) continue;
            weightByApplication[application] = weightByApplication.GetValueOrDefault(application) + Recency(position);
        }
        var effectiveApps = weightByApplication.Count == 0
            ? 0
            : EffectiveCount(weightByApplication.Values.Order().ToList()) - 1;

        // Three recent changes or one extra effective app each give the raw value about 1 before
        // tanh.
        var switching = recencyWeightedChanges / Weights.ReferencePurposeSwitches;
        var apps = effectiveApps / Weights.ReferenceExtraApps;
        return Saturated((Weights.PurposeSwitchWeightInChaos * switching)
                         + (Weights.AppSpreadWeightInChaos * apps));
    }

    /// <summary>
    /// The four meters as scores, read from the last minute that started before <paramref name="now"/>;
    /// the floor when there is none.
    /// </summary>
    public static Meters Meters(IReadOnlyList<DerivedMinute> minutes, DateTimeOffset now)
    {
        DerivedMinute? current = null;
        // Scanned from the end: the first minute found that started before now is the current one.
        for (var index = minutes.Count - 1; index >= 0; index--)
        {
            if (minutes[index].MinuteStart < now)
            {
                current = minutes[index];
                break;
            }
        }
        if (current is null) return RalneTec.Core.Meters.Floor;

        return new Meters(
            Score(current.Meters.LockedIn),
            Score(current.Meters.Productivity),
            Score(current.Meters.DeepInThought),
            Score(current.Meters.Chaos));
    }

    /// <summary>A fraction as the 0..10 score shown to the person.</summary>
    internal static double Score(double? fill) => RalneTec.Core.Meters.MinimumScore + ((RalneTec.Core.Meters.MaximumScore - RalneTec.Core.Meters.MinimumScore) * (fill ?? 0));

    /// <summary>How many of the minutes are active.</summary>
    public static int ActiveMinutes(IReadOnlyList<DerivedMinute> minutes)
        => minutes.Count(minute => minute.Mode.IsActive());

    /// <summary>Hours credited to Productivity.</summary>
    internal static double ProductivityHours(IReadOnlyList<DerivedMinute> minutes)
    {
        double total = 0;
        foreach (var minute in minutes) total += minute.Meters.Productivity;
        // Each minute's meter is at most one credited minute, so dividing by 60 gives hours.
        return total / 60;
    }

    /// <summary>Hours credited to Deep In Thought.</summary>
    internal static double DeepInThoughtHours(IReadOnlyList<DerivedMinute> minutes)
    {
        double total = 0;
        foreach (var minute in minutes) total += minute.Meters.DeepInThought;
        return total / 60;
    }

    /// <summary>The mean Chaos over the Active minutes; <c>null</c> when there are none to mean over.</summary>
    internal static double? MeanChaos(IReadOnlyList<DerivedMinute> minutes)
    {
        var values = minutes
            .Where(minute => minute.Mode.IsActive() && minute.Meters.Chaos is not null)
            .Select(minute => minute.Meters.Chaos!.Value)
            .ToList();
        return Mean(values);
    }

    internal static double Attention(DerivedMinute minute) => 1 - (minute.Signals.Distractedness ?? 0);

    internal static double? Mean(IReadOnlyList<double> values)
        => values.Count == 0 ? null : values.Sum() / values.Count;

    /// <summary>Effective number of equally used items among <paramref name="weights"/>.</summary>
    internal static double EffectiveCount(IReadOnlyList<double> weights)
    {
        var total = 0.0;
        foreach (var weight in weights) total += weight;
        var squares = 0.0;
        foreach (var weight in weights) squares += weight * weight;
        // Gives the sum squared over the sum of squares. Weights 1,1 give 2, and 3,1 give 16/10 =
        // 1.6. An empty list divides by zero, and callers skip the empty case.
        return total * total / squares;
    }

    /// <summary>A raw real-valued meter, saturated with <c>tanh(raw)</c> into <c>(-1, 1)</c>.</summary>
    internal static double Saturated(double raw) => Math.Tanh(raw);
}
