using System.Text.Json;
using System.Text.Json.Serialization;
using RalneTec.Core;

namespace RalneTec.Sync;

/// <summary>An event as the backend receives it: the same fields as its line in the local log.</summary>
[JsonConverter(typeof(WireEventConverter))]
internal sealed record WireEvent(RalneTec.Core.Event Event);

/// <summary>A session minute as the backend receives it: the same fields as its line in the local log.</summary>
[JsonConverter(typeof(WireMinuteConverter))]
internal sealed record WireMinute(SessionMinute Minute);

/// <summary>Reads and writes a <see cref="WireEvent"/> as the event it carries.</summary>
internal sealed class WireEventConverter : JsonConverter<WireEvent>
{
    public override WireEvent Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        new(JsonSerializer.Deserialize<RalneTec.Core.Event>(ref reader, options)!);

    public override void Write(Utf8JsonWriter writer, WireEvent value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value.Event, options);
}

/// <summary>Reads and writes a <see cref="WireMinute"/> as the minute it carries.</summary>
internal sealed class WireMinuteConverter : JsonConverter<WireMinute>
{
    public override WireMinute Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        new(JsonSerializer.Deserialize<SessionMinute>(ref reader, options)!);

    public override void Write(Utf8JsonWriter writer, WireMinute value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value.Minute, options);
}
