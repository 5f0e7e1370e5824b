/*
 * Holds per-app and per-host purpose entries under trimmed lower-case keys, answers music and
 * keep-awake questions from them, and reads and writes them as a JSON object with "apps" and
 * "hosts" maps. Lookups put their input through the same Key normalization as the stored names, so
 * callers may pass names in any case or padding. Overlaid builds its result through the
 * constructor, so merged keys are normalized again. The converter reads an absent map as empty and
 * writes each map sorted by key.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

/// A coarse "what is this app or site" map: apps and hosts, each flagged as music, keeping the display awake, or
/// neither. Matching is case-insensitive; a host matches the longest stored name it ends with, down to two labels.
[JsonConverter(typeof(PurposeTableJsonConverter))]
public sealed record PurposeTable
{
    public PurposeTable(
        IReadOnlyDictionary<string, PurposeEntry>? apps = null,
        IReadOnlyDictionary<string, PurposeEntry>? hosts = null)
    {
        // Both maps are rebuilt through Key, so " Foo " and "foo" land on the same key "foo".
        Apps = Normalized(apps);
        Hosts = Normalized(hosts);
    }

    public static PurposeTable Empty { get; } = new();

    public EquatableDictionary<string, PurposeEntry> Apps { get; init; }
    public EquatableDictionary<string, PurposeEntry> Hosts { get; init; }

    /// <summary>
    /// For example, "  Music.App " becomes "music.app"; this is the one key form used for both
    /// storage and lookup.
    /// </summary>
    public static string Key(string name) => name.Trim().ToLowerInvariant();

    public PurposeEntry? AppEntry(string? app) => app is not null && Apps.TryGetValue(Key(app), out var entry) ? entry : null;

    public PurposeEntry? HostEntry(string? host)
    {
        if (host is null) return null;
        var labels = Key(host).Split('.', StringSplitOptions.RemoveEmptyEntries).ToList();
        // A null, empty or one-label host makes no lookup and yields null.
        while (labels.Count >= 2)
        {
            if (Hosts.TryGetValue(string.Join(".", labels), out var entry)) return entry;
            labels.RemoveAt(0);
        }
        return null;
    }

    /// This table's entries with those of the given table laid over them.
    public PurposeTable Overlaid(PurposeTable with) => new(Merged(Apps, with.Apps), Merged(Hosts, with.Hosts));

    /// The host's flag decides when it matches a site; otherwise the app's.
    public bool IsMusic(string? app, string? host) => HostEntry(host)?.IsMusic ?? AppEntry(app)?.IsMusic ?? false;

    /// Only the app's flag decides whether to keep awake.
    public bool IsKeepAwake(string? app) => AppEntry(app)?.IsKeepAwake ?? false;

    private static EquatableDictionary<string, PurposeEntry> Normalized(IReadOnlyDictionary<string, PurposeEntry>? entries) =>
        (entries ?? EquatableDictionary<string, PurposeEntry>.Empty)
            .Select(entry => KeyValuePair.Create(Key(entry.Key), entry.Value))
            .ToEquatableDictionary();

    private static Dictionary<string, PurposeEntry> Merged(
        EquatableDictionary<string, PurposeEntry> entries, EquatableDictionary<string, PurposeEntry> overrides)
    {
        // The base entries are copied first, so neither input table changes; override keys then
        // replace equal keys, since both sides already hold normalized keys.
        var merged = new Dictionary<string, PurposeEntry>(entries);
        foreach (var (name, entry) in overrides) merged[name] = entry;
        return merged;
    }
}

internal sealed class PurposeTableJsonConverter : JsonConverter<PurposeTable>
{
    public override PurposeTable Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        var row = new JsonRow(document.RootElement);
        // An absent "apps" or "hosts" key yields null, which the constructor turns into an empty
        // map.
        return new PurposeTable(Entries(row, "apps", options), Entries(row, "hosts", options));
    }

    public override void Write(Utf8JsonWriter writer, PurposeTable value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        WriteEntries(writer, "apps", value.Apps, options);
        WriteEntries(writer, "hosts", value.Hosts, options);
        writer.WriteEndObject();
    }

    private static Dictionary<string, PurposeEntry>? Entries(JsonRow row, string key, JsonSerializerOptions options)
    {
        if (!row.TryGetValue(key, out JsonElement element)) return null;
        // A key that is present but not an object, including a JSON null, is rejected rather than
        // read as empty.
        if (element.ValueKind != JsonValueKind.Object) throw new JsonException($"Expected \"{key}\" to be an object");

        var entries = new Dictionary<string, PurposeEntry>();
        foreach (var property in element.EnumerateObject())
        {
            // A repeated property name keeps the last entry read, and an entry that deserializes
            // to null throws.
            entries[property.Name] = JsonSerializer.Deserialize<PurposeEntry>(property.Value, options)
                ?? throw new JsonException($"Expected a purpose entry for {property.Name}");
        }
        return entries;
    }

    private static void WriteEntries(
        Utf8JsonWriter writer, string key, EquatableDictionary<string, PurposeEntry> entries, JsonSerializerOptions options)
    {
        writer.WriteStartObject(key);
        // Ordinal key order makes the output independent of the dictionary's own enumeration
        // order.
        foreach (var (name, entry) in entries.OrderBy(entry => entry.Key, StringComparer.Ordinal))
        {
            JsonRow.WriteObject(writer, name, entry, options);
        }
        writer.WriteEndObject();
    }
}
