using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

/// <summary>
/// What the settings screens edit, in its canonical form.
///
/// This is a *value*: the configuration worth noticing, and nothing else. Turning it into
/// _effective_ values the collector and the app can act on — an <see cref="IdleMinutes"/> they can
/// trust, a <see cref="Blocklist"/> — is the point of this type.
///
/// <para>
/// <b>Validation lives here.</b> Stored input may be wrong — a hand-edited file, or a value left
/// over from another version. The <c>Valid…</c> members therefore report what the app will act on,
/// not what was read.
/// </para>
///
/// <para>
/// <b>Defaults live here, once</b>, in <see cref="DefaultIdleMinutes"/>, rather than as a
/// <c>?? Default</c> repeated at each consumer.
/// </para>
/// </summary>
[JsonConverter(typeof(AppSettingsJsonConverter))]
public sealed record AppSettings
{
    // The valid range and the default of the idle threshold, in minutes.
    public static ClosedRange<int> IdleMinutesRange { get; } = new(1, 120);
    /// <summary>
    /// Used both when a field is missing from the file and when the stored value lies outside
    /// IdleMinutesRange, so it must itself lie inside that range.
    /// </summary>
    public const int DefaultIdleMinutes = 3;

    /// <summary>
    /// Null collections become empty ones, so a file written before a field existed still yields a
    /// complete value.
    /// </summary>
    public AppSettings(
        int idleMinutes = DefaultIdleMinutes,
        IEnumerable<string>? blocklistTerms = null,
        IEnumerable<EventType>? disabledEventTypes = null,
        IEnumerable<ContextMetric>? disabledContextMetrics = null,
        bool hasSeenAccessibilityExplainer = false,
        DateTimeOffset? accountUpsellDismissedAt = null,
        bool hasOptedOutOfAccountUpsell = false)
    {
        // Stored as given, even out of range, so a round trip keeps what the user wrote; consumers
        // read ValidIdleMinutes instead.
        IdleMinutes = idleMinutes;
        // Order and duplicates are kept here; only Blocklist trims, lower-cases and drops blank
        // terms.
        BlocklistTerms = (blocklistTerms ?? []).ToEquatableList();
        // Sets, so a kind listed twice in the file counts once and record equality ignores order.
        DisabledEventTypes = (disabledEventTypes ?? []).ToEquatableSet();
        DisabledContextMetrics = (disabledContextMetrics ?? []).ToEquatableSet();
        HasSeenAccessibilityExplainer = hasSeenAccessibilityExplainer;
        AccountUpsellDismissedAt = accountUpsellDismissedAt;
        HasOptedOutOfAccountUpsell = hasOptedOutOfAccountUpsell;
    }

    /// <summary>
    /// May be out of range, for example 0 or 500; both read back through ValidIdleMinutes as 3,
    /// which IdleThreshold turns into 180 seconds.
    /// </summary>
    public int IdleMinutes { get; init; }

    /// The terms as the user entered them; <see cref="Blocklist"/> normalizes them.
    public EquatableList<string> BlocklistTerms { get; init; }
    /// The kinds of observation the user has switched off. In the settings file these are two
    /// arrays, <c>"disabledEventTypes"</c> and <c>"disabledContextMetrics"</c>, spelled by
    /// <see cref="RawValues"/>.
    public EquatableSet<EventType> DisabledEventTypes { get; init; }
    public EquatableSet<ContextMetric> DisabledContextMetrics { get; init; }

    // The questions the app would otherwise ask more than once.
    public bool HasSeenAccessibilityExplainer { get; init; }
    public DateTimeOffset? AccountUpsellDismissedAt { get; init; }
    /// The account upsell is permanently silenced.
    public bool HasOptedOutOfAccountUpsell { get; init; }

    // -- Decisions, not data: validation and effective values ----------------------------

    /// IdleMinutes as the app can usefully act on: in range, else the default.
    public int ValidIdleMinutes => IdleMinutesRange.Contains(IdleMinutes) ? IdleMinutes : DefaultIdleMinutes;

    /// The idle threshold: ValidIdleMinutes as seconds.
    public double IdleThreshold => ValidIdleMinutes * 60.0;

    /// The user's terms, made checkable.
    public Blocklist Blocklist => new(BlocklistTerms);

    /// <summary>
    /// A kind that cannot be disabled stays enabled even when the file lists it as disabled.
    /// </summary>
    public bool IsEnabled(EventType eventType) => !eventType.CanBeDisabled() || !DisabledEventTypes.Contains(eventType);
    public bool IsEnabled(ContextMetric metric) => !metric.CanBeDisabled() || !DisabledContextMetrics.Contains(metric);
}

/// Reads and writes the settings file. Enum values are written as their raw values, not by the
/// default naming convention.
internal sealed class AppSettingsJsonConverter : JsonConverter<AppSettings>
{
    /// <summary>
    /// Parsing into a document first lets each key be read independently, in any order, with
    /// missing keys falling back to defaults.
    /// </summary>
    public override AppSettings Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        var from = new JsonRow(document.RootElement);

        // A missing idleMinutes gets the default, but an out-of-range one is kept as read and only
        // corrected through ValidIdleMinutes.
        return new AppSettings(
            from.IntValue("idleMinutes") ?? AppSettings.DefaultIdleMinutes,
            from.StringArray("blocklistTerms"),
            disabledEventTypes: Known<EventType>(from.StringArray("disabledEventTypes")),
            disabledContextMetrics: Known<ContextMetric>(from.StringArray("disabledContextMetrics")),
            hasSeenAccessibilityExplainer: from.BoolValue("hasSeenAccessibilityExplainer") ?? false,
            accountUpsellDismissedAt: from.DateValue("accountUpsellDismissedAt"),
            hasOptedOutOfAccountUpsell: from.BoolValue("hasOptedOutOfAccountUpsell") ?? false);
    }

    // Writes the keys in ASCII order.
    public override void Write(Utf8JsonWriter writer, AppSettings value, JsonSerializerOptions options) {
        // Every key is written on each save, so a file read back restores every field rather than
        // relying on defaults.
        writer.WriteStartObject();

        JsonRow.WriteDate(writer, "accountUpsellDismissedAt", value.AccountUpsellDismissedAt, options);
        writer.WriteStartArray("blocklistTerms");
        foreach (var term in value.BlocklistTerms)
            writer.WriteStringValue(term); // user text, spelled verbatim
        writer.WriteEndArray();
        // NOT the serializer: the elements are raw values, in sorted order.
        writer.WriteStartArray("disabledContextMetrics");
        // Sorting makes the output independent of set iteration order, so equal settings always
        // serialize to identical text.
        foreach (var metric in value.DisabledContextMetrics.OrderBy(m => m))
            writer.WriteStringValue(RawValues.RawValue(metric));
        writer.WriteEndArray();
        writer.WriteStartArray("disabledEventTypes");
        foreach (var kind in value.DisabledEventTypes.OrderBy(k => k))
            writer.WriteStringValue(RawValues.RawValue(kind));
        writer.WriteEndArray();
        writer.WriteBoolean("hasOptedOutOfAccountUpsell", value.HasOptedOutOfAccountUpsell);
        writer.WriteBoolean("hasSeenAccessibilityExplainer", value.HasSeenAccessibilityExplainer);
        // The raw value is written, not ValidIdleMinutes, so an out-of-range entry survives a save
        // unchanged.
        writer.WriteNumber("idleMinutes", value.IdleMinutes);

        writer.WriteEndObject();
    }

    // Unknown raw values are skipped rather than treated as an error; a missing array stays null.
    private static IEnumerable<T>? Known<T>(IReadOnlyList<string>? rawValues) where T : struct, Enum
        => rawValues?.Select(rawValue => RawValues.Parse<T>(rawValue)).OfType<T>().ToList();
}
