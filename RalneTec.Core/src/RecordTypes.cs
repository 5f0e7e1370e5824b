/*
 * Defines three immutable records describing one minute: signals, meters, and a DerivedMinute that
 * contains both. Each record is bound by a JsonConverter attribute to a hand-written converter. On
 * read, a converter parses the whole value into a JsonDocument and pulls named fields through
 * JsonRow, using the Required getters for non-nullable members and the plain getters for nullable
 * ones. On write, it emits the same camelCase names and uses JsonRow helpers for nullable numbers,
 * enums, dates, strings and nested objects. The DerivedMinute converter passes the serializer
 * options to those object helpers for its two nested records.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

[JsonConverter(typeof(MinuteSignalsJsonConverter))]
public sealed record MinuteSignals
{
    public MinuteSignals(
        double? efficiency,
        double efficiencyRelevance,
        double? distractedness
    )
    {
        Efficiency = efficiency;
        EfficiencyRelevance = efficiencyRelevance;
        Distractedness = distractedness;
    }

    public double? Efficiency { get; init; }
    public double EfficiencyRelevance { get; init; }
    public double? Distractedness { get; init; }

    /// <summary>
    /// Shared empty value with no efficiency, zero relevance and no distractedness; the
    /// DerivedMinute constructor substitutes it when no signals are given.
    /// </summary>
    public static MinuteSignals None { get; } = new(null, 0, null);
}

internal sealed class MinuteSignalsJsonConverter : JsonConverter<MinuteSignals>
{
    public override MinuteSignals Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options
    )
    {
        // ParseValue consumes the entire current JSON value from the reader, which a converter's
        // Read must do. The document is disposed when Read returns, so the fields are extracted
        // into the record before that.
        using var doc = JsonDocument.ParseValue(ref reader);
        var row = new JsonRow(doc.RootElement);
        // Arguments follow constructor order; only efficiencyRelevance, which is non-nullable,
        // uses the required getter.
        return new MinuteSignals(
            row.DoubleValue("efficiency"),
            row.RequiredDouble("efficiencyRelevance"),
            row.DoubleValue("distractedness")
        );
    }

    public override void Write(
        Utf8JsonWriter writer,
        MinuteSignals value,
        JsonSerializerOptions options
    )
    {
        writer.WriteStartObject();
        // The nullable members go through JsonRow.WriteNumber, while the non-nullable relevance is
        // written directly with the writer.
        JsonRow.WriteNumber(writer, "efficiency", value.Efficiency);
        writer.WriteNumber("efficiencyRelevance", value.EfficiencyRelevance);
        JsonRow.WriteNumber(writer, "distractedness", value.Distractedness);
        writer.WriteEndObject();
    }
}

[JsonConverter(typeof(MinuteMetersJsonConverter))]
public sealed record MinuteMeters
{
    public MinuteMeters(
        double lockedIn,
        double productivity,
        double deepInThought,
        double? chaos
    )
    {
        LockedIn = lockedIn;
        Productivity = productivity;
        DeepInThought = deepInThought;
        Chaos = chaos;
    }

    public double LockedIn { get; init; }
    public double Productivity { get; init; }
    public double DeepInThought { get; init; }
    public double? Chaos { get; init; }

    /// <summary>
    /// Shared empty value with all three required meters at zero and chaos unset; DerivedMinute
    /// substitutes it when no meters are given.
    /// </summary>
    public static MinuteMeters None { get; } = new(0, 0, 0, null);
}

internal sealed class MinuteMetersJsonConverter : JsonConverter<MinuteMeters>
{
    public override MinuteMeters Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options
    )
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        var row = new JsonRow(doc.RootElement);
        // Chaos is the only meter read with the nullable getter, matching its double? property.
        return new MinuteMeters(
            row.RequiredDouble("lockedIn"),
            row.RequiredDouble("productivity"),
            row.RequiredDouble("deepInThought"),
            row.DoubleValue("chaos")
        );
    }

    public override void Write(
        Utf8JsonWriter writer,
        MinuteMeters value,
        JsonSerializerOptions options
    )
    {
        writer.WriteStartObject();
        writer.WriteNumber("lockedIn", value.LockedIn);
        writer.WriteNumber("productivity", value.Productivity);
        writer.WriteNumber("deepInThought", value.DeepInThought);
        JsonRow.WriteNumber(writer, "chaos", value.Chaos);
        writer.WriteEndObject();
    }
}

[JsonConverter(typeof(DerivedMinuteJsonConverter))]
public sealed record DerivedMinute
{
    public DerivedMinute(
        DateTimeOffset minuteStart,
        Mode mode,
        double intensity,
        Purpose purpose,
        string? focusedApp,
        int algorithmVersion,
        int charactersAdded = 0,
        MinuteSignals? signals = null,
        MinuteMeters? meters = null
    )
    {
        MinuteStart = minuteStart;
        Mode = mode;
        Intensity = intensity;
        Purpose = purpose;
        FocusedApp = Text.NonEmpty(focusedApp);
        CharactersAdded = charactersAdded;
        // A null signals or meters argument is replaced by the shared None instance, so after this
        // constructor neither property is null.
        Signals = signals ?? MinuteSignals.None;
        Meters = meters ?? MinuteMeters.None;
        AlgorithmVersion = algorithmVersion;
    }

    /// <summary>
    /// Id is computed from MinuteStart rather than stored, and the converter never writes it, so it
    /// cannot drift from the start time.
    /// </summary>
    public DateTimeOffset Id => MinuteStart;
    public DateTimeOffset MinuteStart { get; init; }
    public Mode Mode { get; init; }
    public double Intensity { get; init; }
    public Purpose Purpose { get; init; }
    public string? FocusedApp { get; init; }
    public int CharactersAdded { get; init; }
    public MinuteSignals Signals { get; init; }
    public MinuteMeters Meters { get; init; }
    public int AlgorithmVersion { get; init; }

    /// <summary>
    /// Unlike a with-expression, this rebuilds through the constructor, so a null argument keeps
    /// the current Signals or Meters instead of clearing them. FocusedApp also passes through
    /// Text.NonEmpty again. Calling With() with no arguments yields a copy with the same values.
    /// </summary>
    public DerivedMinute With(MinuteSignals? signals = null, MinuteMeters? meters = null) =>
        new(
            MinuteStart,
            Mode,
            Intensity,
            Purpose,
            FocusedApp,
            AlgorithmVersion,
            CharactersAdded,
            signals ?? Signals,
            meters ?? Meters
        );
}

internal sealed class DerivedMinuteJsonConverter : JsonConverter<DerivedMinute>
{
    public override DerivedMinute Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options
    )
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        var row = new JsonRow(doc.RootElement);
        // A null charactersAdded becomes 0. If ObjectValue yields null for signals or meters, the
        // constructor falls back to the None instances.
        return new DerivedMinute(
            row.RequiredDate("minuteStart"),
            row.RequiredEnum<Mode>("mode"),
            row.RequiredDouble("intensity"),
            row.RequiredEnum<Purpose>("purpose"),
            row.StringValue("focusedApp"),
            row.RequiredInt("algorithmVersion"),
            row.IntValue("charactersAdded") ?? 0,
            row.ObjectValue<MinuteSignals>("signals", options),
            row.ObjectValue<MinuteMeters>("meters", options)
        );
    }

    public override void Write(
        Utf8JsonWriter writer,
        DerivedMinute value,
        JsonSerializerOptions options
    )
    {
        writer.WriteStartObject();
        // algorithmVersion is written last, unlike the read order; that is harmless because Read
        // looks every field up by name.
        JsonRow.WriteDate(writer, "minuteStart", value.MinuteStart, options);
        JsonRow.WriteEnum(writer, "mode", value.Mode);
        writer.WriteNumber("intensity", value.Intensity);
        JsonRow.WriteEnum(writer, "purpose", value.Purpose);
        JsonRow.WriteString(writer, "focusedApp", value.FocusedApp);
        writer.WriteNumber("charactersAdded", value.CharactersAdded);
        JsonRow.WriteObject(writer, "signals", value.Signals, options);
        JsonRow.WriteObject(writer, "meters", value.Meters, options);
        writer.WriteNumber("algorithmVersion", value.AlgorithmVersion);
        writer.WriteEndObject();
    }
}
