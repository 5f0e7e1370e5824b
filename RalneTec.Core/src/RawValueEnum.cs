using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

/// Overrides the string each enum case is serialized as, for cases whose name camelCases to the wrong word.
[AttributeUsage(AttributeTargets.Field)]
public sealed class RawValueAttribute : Attribute
{
    public RawValueAttribute(string value) => Value = value;

    public string Value { get; }
}

/// String raw values in both directions; a case without [RawValue] uses its name with the first letter lowered.
public static class RawValues
{
    public static string RawValue<T>(this T value) where T : struct, Enum
    {
        // Throws for values that are not declared cases, such as casts of undeclared integers or
        // combined flags.
        if (!Table<T>.RawValueByCase.TryGetValue(value, out var rawValue)) throw new ArgumentOutOfRangeException(nameof(value), value, null);
        return rawValue;
    }

    public static T? Parse<T>(string? rawValue) where T : struct, Enum =>
        rawValue is not null && Table<T>.CaseByRawValue.TryGetValue(rawValue, out var caseValue) ? caseValue : null;

    /// The per-type tables, built from reflection once per enum.
    private static class Table<T> where T : struct, Enum
    {
        public static readonly Dictionary<T, string> RawValueByCase = new();
        public static readonly Dictionary<string, T> CaseByRawValue = new(StringComparer.Ordinal);

        static Table()
        {
            // Only public static fields are the enum's cases; the instance field holding the
            // underlying value is skipped.
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var caseValue = (T)field.GetValue(null)!;
                var rawValue = field.GetCustomAttribute<RawValueAttribute>()?.Value
                    ?? char.ToLowerInvariant(field.Name[0]) + field.Name[1..];
                // Cases sharing a numeric value, or raw values that collide, overwrite earlier
                // entries, so the last field read wins in each direction.
                RawValueByCase[caseValue] = rawValue;
                CaseByRawValue[rawValue] = caseValue;
            }
        }
    }
}

/// Writes and reads an enum case as its raw value.
public sealed class RawValueEnumConverter<T> : JsonConverter<T> where T : struct, Enum
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.String) throw new JsonException("Expected a " + typeof(T).Name + " string");
        // A null string cannot arrive here since the token is checked to be a string; an unknown
        // value surfaces as JsonException.
        return Parse(reader.GetString());
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value.RawValue());

    /// <summary>
    /// Lets the enum serve as a dictionary key in JSON, using the same raw values as for values.
    /// </summary>
    public override T ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        Parse(reader.GetString());

    public override void WriteAsPropertyName(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
        writer.WritePropertyName(value.RawValue());

    private static T Parse(string? rawValue) =>
        RawValues.Parse<T>(rawValue) ?? throw new JsonException("Unknown " + typeof(T).Name + " raw value: " + rawValue);
}
