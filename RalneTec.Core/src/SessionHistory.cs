/*
 * Converts SessionMinute records to and from JSON objects and defines the focus and media session
 * records built from logged events. Read parses one JSON object and fills a SessionMinute, so a
 * missing count becomes zero and a missing device identifier becomes an empty string. Write emits
 * the same keys in a fixed order. Both session records treat a null End as a session still
 * running, measured up to a caller-supplied "now".
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalneTec.Core;

internal sealed class SessionMinuteJsonConverter : JsonConverter<SessionMinute>
{
    public override SessionMinute Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The whole object is buffered into a JsonDocument so fields can be looked up by key in
        // any order, not just the order they appear in the stream.
        using var document = JsonDocument.ParseValue(ref reader);
        // Only the session identifier and minute start go through the Required helpers; every
        // other field has a fallback or may stay null.
        var row = new JsonRow(document.RootElement);
        // A missing or null count reads as 0, so older rows that lack newer counters still load.
        int Count(string key) => row.IntValue(key) ?? 0;
        return new SessionMinute(
            row.RequiredUUID("sessionIdentifier"),
            row.RequiredDate("minuteStart"),
            row.StringValue("deviceIdentifier") ?? "",
            row.StringValue("timezone"),
            Count("interactionSampleCount"),
            Count("samplesWithInput"),
            Count("samplesWithKeyPresses"),
            Count("samplesWithPointerActions"),
            Count("samplesWithScrollTicks"),
            Count("keyPresses"),
            Count("modifierPresses"),
            Count("clicks"),
            Count("drags"),
            Count("scrollTicks"),
            row.DoubleValue("mouseDistance") ?? 0,
            Count("pasteboardChanges"),
            Count("focusSampleCount"),
            Count("samplesWithTextFocus"),
            Count("samplesWithContentFocus"),
            Count("samplesWithControlFocus"),
            Count("charactersAdded"),
            Count("mediaSampleCount"),
            Count("samplesWithForegroundAudio"),
            Count("samplesWithForegroundVideo")
        );
    }

    public override void Write(Utf8JsonWriter writer, SessionMinute value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        JsonRow.WriteUUID(writer, "sessionIdentifier", value.SessionIdentifier);
        JsonRow.WriteDate(writer, "minuteStart", value.MinuteStart, options);
        // A null Timezone is written as a JSON null, which Read turns back into null.
        writer.WriteString("timezone", value.Timezone);
        writer.WriteString("deviceIdentifier", value.DeviceIdentifier);
        writer.WriteNumber("interactionSampleCount", value.InteractionSampleCount);
        writer.WriteNumber("samplesWithInput", value.SamplesWithInput);
        writer.WriteNumber("samplesWithKeyPresses", value.SamplesWithKeyPresses);
        writer.WriteNumber("samplesWithPointerActions", value.SamplesWithPointerActions);
        writer.WriteNumber("samplesWithScrollTicks", value.SamplesWithScrollTicks);
        writer.WriteNumber("keyPresses", value.KeyPresses);
        writer.WriteNumber("modifierPresses", value.ModifierPresses);
        writer.WriteNumber("clicks", value.Clicks);
        writer.WriteNumber("drags", value.Drags);
        writer.WriteNumber("scrollTicks", value.ScrollTicks);
        writer.WriteNumber("mouseDistance", value.MouseDistance);
        writer.WriteNumber("pasteboardChanges", value.PasteboardChanges);
        writer.WriteNumber("focusSampleCount", value.FocusSampleCount);
        writer.WriteNumber("samplesWithTextFocus", value.SamplesWithTextFocus);
        writer.WriteNumber("samplesWithContentFocus", value.SamplesWithContentFocus);
        writer.WriteNumber("samplesWithControlFocus", value.SamplesWithControlFocus);
        writer.WriteNumber("charactersAdded", value.CharactersAdded);
        writer.WriteNumber("mediaSampleCount", value.MediaSampleCount);
        writer.WriteNumber("samplesWithForegroundAudio", value.SamplesWithForegroundAudio);
        writer.WriteNumber("samplesWithForegroundVideo", value.SamplesWithForegroundVideo);
        writer.WriteEndObject();
    }
}

/// <summary>
/// FocusSession.
/// </summary>
public sealed record FocusSession(Guid Id, DateTimeOffset Start, DateTimeOffset? End, FocusFields Fields, bool IsBlocked, SessionStartReason StartReason, SessionEndReason? EndReason)
{
    public bool IsOpen => End is null;
    public string? App => Fields.App;
    /// <summary>
    /// An open session ends at "now", clamped so it is never before Start: with Start at 10:00 and
    /// now at 09:59, the end is 10:00.
    /// </summary>
    public DateTimeOffset EndAssumingNow(DateTimeOffset now) => End ?? (now > Start ? now : Start);
    /// <summary>
    /// Measured from Start to the clamped end, so an open session whose Start is later than now
    /// gets no negative span.
    /// </summary>
    public double Duration(DateTimeOffset now) => EndAssumingNow(now).TimeIntervalSince(Start);
}

public sealed record MediaSession(Guid Id, MediaStream Stream, string App, DateTimeOffset Start, DateTimeOffset? End)
{
    public bool IsOpen => End is null;

    public DateTimeOffset EndAssumingNow(DateTimeOffset now) => End ?? (now > Start ? now : Start);

    /// <summary>
    /// Half-open interval: Start is covered and the end instant is not. An open session with now at
    /// or before Start covers no date.
    /// </summary>
    public bool Covers(DateTimeOffset date, DateTimeOffset now) => Start <= date && date < EndAssumingNow(now);
}
