using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

/// <summary>
/// What one app or site is used for: a percentage per purpose, a share left open to any purpose,
/// and whether it plays music or keeps the display awake. What the percentages and the open share
/// leave of 100 is unknown.
/// </summary>
[JsonConverter(typeof(PurposeEntryJsonConverter))]
public sealed record PurposeEntry
{
    /// <param name="isKeepAwake">Set for keep-awake tools, which run whether or not anyone is working.</param>
    public PurposeEntry(
        IReadOnlyDictionary<Purpose, int> percentages,
        int anyPercentage = 0,
        bool isMusic = false,
        bool isKeepAwake = false)
    {
        Percentages = percentages.ToEquatableDictionary();
        AnyPercentage = anyPercentage;
        IsMusic = isMusic;
        IsKeepAwake = isKeepAwake;
    }

    /// <summary>
    /// Entirely open: the purpose comes from elsewhere, such as the site a browser shows.
    /// </summary>
    public static PurposeEntry Any { get; } = new(EquatableDictionary<Purpose, int>.Empty, 100);

    /// <summary>
    /// All of the time goes to one purpose.
    /// </summary>
    public static PurposeEntry Only(Purpose purpose, bool isMusic = false) =>
        new(new Dictionary<Purpose, int> { [purpose] = 100 }, isMusic: isMusic);

    public EquatableDictionary<Purpose, int> Percentages { get; init; }
    public int AnyPercentage { get; init; }
    public bool IsMusic { get; init; }
    public bool IsKeepAwake { get; init; }

    /// <summary>
    /// What the percentages and the open share leave of 100, never below zero.
    /// </summary>
    public int UnknownPercentage => Math.Max(0, 100 - Percentages.Values.Sum() - AnyPercentage);
}

/// <summary>
/// Reads and writes one entry as an object; purposes are keyed by their raw values, and absent
/// fields read as zero or false.
/// </summary>
internal sealed class PurposeEntryJsonConverter : JsonConverter<PurposeEntry>
{
    public override PurposeEntry Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        var row = new JsonRow(document.RootElement);
        return new PurposeEntry(
            row.ObjectValue<Dictionary<Purpose, int>>("percentages", options) ?? new Dictionary<Purpose, int>(),
            row.IntValue("anyPercentage") ?? 0,
            row.BoolValue("isMusic") ?? false,
            row.BoolValue("isKeepAwake") ?? false);
    }

    public override void Write(Utf8JsonWriter writer, PurposeEntry value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteStartObject("percentages");
        // Declaration order, so equal entries always serialize to identical text.
        foreach (var (purpose, percentage) in value.Percentages.OrderBy(pair => pair.Key))
            writer.WriteNumber(purpose.RawValue(), percentage);
        writer.WriteEndObject();
        writer.WriteNumber("anyPercentage", value.AnyPercentage);
        writer.WriteBoolean("isMusic", value.IsMusic);
        writer.WriteBoolean("isKeepAwake", value.IsKeepAwake);
        writer.WriteEndObject();
    }
}
