using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

/// <summary>
/// Reads and writes one minute's sample as a flat JSON object.
/// </summary>
internal sealed class SampleJsonConverter : JsonConverter<Sample>
{
    public override Sample Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        var row = new JsonRow(document.RootElement);
        // Absent or null counters read as zero and an absent role as none, so older rows missing
        // newer fields still load; only the minute start is required.
        int Count(string key) => row.IntValue(key) ?? 0;
        return new Sample(
            row.RequiredDate("minuteStart"),
            row.StringValue("deviceIdentifier") ?? "",
            row.StringValue("timezone"),
            Count("keyPresses"),
            Count("modifierPresses"),
            Count("clicks"),
            Count("drags"),
            Count("scrollTicks"),
            row.DoubleValue("mouseDistance") ?? 0,
            Count("pasteboardChanges"),
            Count("inputActiveSeconds"),
            Count("keyPressSeconds"),
            Count("pointerSeconds"),
            Count("scrollSeconds"),
            Count("focusSwitches"),
            Count("switchSeconds"),
            row.StringValue("focusedApp"),
            row.EnumValue<FocusedRole>("focusedRole") ?? FocusedRole.None,
            Count("charactersAdded"),
            Count("focusedAppOutputSeconds"),
            Count("focusedAppVideoSeconds"),
            Count("microphoneSeconds"),
            Count("idleMinutes")
        );
    }

    /// <summary>
    /// Property names must match those read above for a row to round-trip.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, Sample value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        JsonRow.WriteDate(writer, "minuteStart", value.MinuteStart, options);
        JsonRow.WriteString(writer, "timezone", value.Timezone);
        writer.WriteString("deviceIdentifier", value.DeviceIdentifier);
        writer.WriteNumber("keyPresses", value.KeyPresses);
        writer.WriteNumber("modifierPresses", value.ModifierPresses);
        writer.WriteNumber("clicks", value.Clicks);
        writer.WriteNumber("drags", value.Drags);
        writer.WriteNumber("scrollTicks", value.ScrollTicks);
        writer.WriteNumber("mouseDistance", value.MouseDistance);
        writer.WriteNumber("pasteboardChanges", value.PasteboardChanges);
        writer.WriteNumber("inputActiveSeconds", value.InputActiveSeconds);
        writer.WriteNumber("keyPressSeconds", value.KeyPressSeconds);
        writer.WriteNumber("pointerSeconds", value.PointerSeconds);
        writer.WriteNumber("scrollSeconds", value.ScrollSeconds);
        writer.WriteNumber("focusSwitches", value.FocusSwitches);
        writer.WriteNumber("switchSeconds", value.SwitchSeconds);
        JsonRow.WriteString(writer, "focusedApp", value.FocusedApp);
        JsonRow.WriteEnum(writer, "focusedRole", value.FocusedRole);
        writer.WriteNumber("charactersAdded", value.CharactersAdded);
        writer.WriteNumber("focusedAppOutputSeconds", value.FocusedAppOutputSeconds);
        writer.WriteNumber("focusedAppVideoSeconds", value.FocusedAppVideoSeconds);
        writer.WriteNumber("microphoneSeconds", value.MicrophoneSeconds);
        writer.WriteNumber("idleMinutes", value.IdleMinutes);
        writer.WriteEndObject();
    }
}
