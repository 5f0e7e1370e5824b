using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

/// <summary>
/// The app's JSON settings in one place: dates are ISO 8601 strings (UTC with a "Z" unless a time
/// zone is given, fractional seconds only when present), and every type's own converter applies.
/// </summary>
public static class JSONCoding
{
    /// <summary>Serializer options with UTC ISO 8601 dates, for code that calls the serializer itself.</summary>
    public static JsonSerializerOptions Options { get; } = OptionsFor(TimeZoneInfo.Utc, writeIndented: false);

    /// <summary>Compact, one value per line: the log files and the backend's requests.</summary>
    public static JSONEncoder Iso8601Encoder { get; } = new(Options);

    /// <summary>Indented, for files a person may open: settings and purpose overrides.</summary>
    public static JSONEncoder PrettyPrintedEncoder { get; } = new(OptionsFor(TimeZoneInfo.Utc, writeIndented: true));

    /// <summary>Reads any ISO 8601 date with an offset or "Z".</summary>
    public static JSONDecoder Iso8601Decoder { get; } = new(Options);

    /// <summary>A compact encoder that writes dates as wall-clock times in <paramref name="timeZone"/>, with its offset.</summary>
    public static JSONEncoder Encoder(TimeZoneInfo timeZone) => new(OptionsFor(timeZone, writeIndented: false));

    /// <summary>A date as the encoder writes it, e.g. <c>2024-05-01T08:30:00Z</c>.</summary>
    public static string FormatDate(DateTimeOffset date) => Iso8601DateConverter.Format(date, TimeZoneInfo.Utc);

    private static JsonSerializerOptions OptionsFor(TimeZoneInfo timeZone, bool writeIndented)
    {
        var options = new JsonSerializerOptions { WriteIndented = writeIndented };
        options.Converters.Add(new Iso8601DateConverter(timeZone));
        options.MakeReadOnly(populateMissingResolver: true);
        return options;
    }
}

/// <summary>Turns values into UTF-8 JSON with one set of <see cref="JSONCoding"/> options.</summary>
public sealed class JSONEncoder
{
    internal JSONEncoder(JsonSerializerOptions options) => Options = options;

    private JsonSerializerOptions Options { get; }

    public byte[] Encode<T>(T value) => JsonSerializer.SerializeToUtf8Bytes(value, Options);
}

/// <summary>Reads UTF-8 JSON with one set of <see cref="JSONCoding"/> options.</summary>
public sealed class JSONDecoder
{
    internal JSONDecoder(JsonSerializerOptions options) => Options = options;

    private JsonSerializerOptions Options { get; }

    /// <summary>A JSON null where a value is expected fails like any other mismatch.</summary>
    public T Decode<T>(ReadOnlySpan<byte> data) =>
        JsonSerializer.Deserialize<T>(data, Options) ?? throw new JsonException("Expected a " + typeof(T).Name + ", found null");
}

/// <summary>
/// Writes a date as ISO 8601 in one time zone and reads any ISO 8601 date; equal instants stay
/// equal whatever offset they were written with.
/// </summary>
internal sealed class Iso8601DateConverter(TimeZoneInfo timeZone) : JsonConverter<DateTimeOffset>
{
    public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType == JsonTokenType.String && reader.TryGetDateTimeOffset(out var date)
            ? date
            : throw new JsonException("Expected an ISO 8601 date");

    public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options) =>
        writer.WriteStringValue(Format(value, timeZone));

    public static string Format(DateTimeOffset date, TimeZoneInfo timeZone)
    {
        // The "F" digits and their decimal point are left out when the fraction is zero.
        const string Wall = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFF";
        if (timeZone == TimeZoneInfo.Utc) return date.UtcDateTime.ToString(Wall, CultureInfo.InvariantCulture) + "Z";
        return TimeZoneInfo.ConvertTime(date, timeZone).ToString(Wall + "zzz", CultureInfo.InvariantCulture);
    }
}
