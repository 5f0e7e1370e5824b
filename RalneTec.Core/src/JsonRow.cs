using System.Text.Json;

namespace RalneTec.Core;

/// <summary>
/// One JSON object read field by field, for the hand-written converters: a missing or null field
/// reads as null, a field of the wrong kind fails with <see cref="JsonException"/>, and enums are
/// spelled by <see cref="RawValues"/>. The static writers leave out null values.
/// </summary>
internal sealed class JsonRow
{
    private readonly JsonElement element;

    public JsonRow(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.Object) throw new JsonException("Expected an object");
        this.element = element;
    }

    public bool TryGetValue(string key, out JsonElement value) => element.TryGetProperty(key, out value);

    public bool? BoolValue(string key) => Value(key) switch
    {
        null => null,
        { ValueKind: JsonValueKind.True } => true,
        { ValueKind: JsonValueKind.False } => false,
        _ => throw Mismatch(key, "a boolean"),
    };

    public int? IntValue(string key) => Value(key) is not { } value ? null
        : value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number) ? number
        : throw Mismatch(key, "an integer");

    public double? DoubleValue(string key) => Value(key) is not { } value ? null
        : value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out var number) ? number
        : throw Mismatch(key, "a number");

    public string? StringValue(string key) => Value(key) is not { } value ? null
        : value.ValueKind == JsonValueKind.String ? value.GetString()
        : throw Mismatch(key, "a string");

    public Guid? UUIDValue(string key) => StringValue(key) is not { } text ? null
        : Guid.TryParse(text, out var uuid) ? uuid
        : throw Mismatch(key, "a UUID");

    /// <summary>An ISO 8601 date with its offset, as <see cref="JSONCoding"/> writes it.</summary>
    public DateTimeOffset? DateValue(string key) => Value(key) is not { } value ? null
        : value.ValueKind == JsonValueKind.String && value.TryGetDateTimeOffset(out var date) ? date
        : throw Mismatch(key, "an ISO 8601 date");

    /// <summary>An unknown raw value fails, as it does through <see cref="RawValueEnumConverter{T}"/>.</summary>
    public T? EnumValue<T>(string key) where T : struct, Enum => StringValue(key) is not { } rawValue ? null
        : RawValues.Parse<T>(rawValue) ?? throw Mismatch(key, "a " + typeof(T).Name + " raw value");

    public IReadOnlyList<string>? StringArray(string key)
    {
        if (Value(key) is not { } value) return null;
        if (value.ValueKind != JsonValueKind.Array) throw Mismatch(key, "an array of strings");
        return value.EnumerateArray()
            .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString()! : throw Mismatch(key, "an array of strings"))
            .ToList();
    }

    /// <summary>A nested value read through the serializer, so its own converter applies.</summary>
    public T? ObjectValue<T>(string key, JsonSerializerOptions options) =>
        Value(key) is { } value ? value.Deserialize<T>(options) : default;

    public int RequiredInt(string key) => IntValue(key) ?? throw Missing(key);
    public double RequiredDouble(string key) => DoubleValue(key) ?? throw Missing(key);
    public Guid RequiredUUID(string key) => UUIDValue(key) ?? throw Missing(key);
    public DateTimeOffset RequiredDate(string key) => DateValue(key) ?? throw Missing(key);
    public T RequiredEnum<T>(string key) where T : struct, Enum => EnumValue<T>(key) ?? throw Missing(key);

    public static void WriteNumber(Utf8JsonWriter writer, string key, double? value)
    {
        if (value is { } number) writer.WriteNumber(key, number);
    }

    public static void WriteString(Utf8JsonWriter writer, string key, string? value)
    {
        if (value is not null) writer.WriteString(key, value);
    }

    public static void WriteUUID(Utf8JsonWriter writer, string key, Guid? value)
    {
        if (value is { } uuid) writer.WriteString(key, uuid);
    }

    /// <summary>Written through <paramref name="options"/>, so the encoder's date format and time zone apply.</summary>
    public static void WriteDate(Utf8JsonWriter writer, string key, DateTimeOffset? value, JsonSerializerOptions options)
    {
        if (value is not { } date) return;
        writer.WritePropertyName(key);
        JsonSerializer.Serialize(writer, date, options);
    }

    public static void WriteEnum<T>(Utf8JsonWriter writer, string key, T value) where T : struct, Enum =>
        writer.WriteString(key, value.RawValue());

    public static void WriteOptionalEnum<T>(Utf8JsonWriter writer, string key, T? value) where T : struct, Enum
    {
        if (value is { } caseValue) WriteEnum(writer, key, caseValue);
    }

    public static void WriteObject<T>(Utf8JsonWriter writer, string key, T value, JsonSerializerOptions options)
    {
        writer.WritePropertyName(key);
        JsonSerializer.Serialize(writer, value, options);
    }

    /// <summary>The field's value, or null when it is missing or JSON null.</summary>
    private JsonElement? Value(string key) =>
        element.TryGetProperty(key, out var value) && value.ValueKind != JsonValueKind.Null ? value : null;

    private static JsonException Missing(string key) => new($"Missing \"{key}\"");

    private static JsonException Mismatch(string key, string expected) => new($"Expected \"{key}\" to be {expected}");
}
