using System.Text;
using System.Text.Json;
using RalneTec.Core;

namespace RalneTec.Tests;

public class CoreJsonTests
{
    [Fact]
    public void EventAndSessionMinuteSurviveAJsonLineRoundTrip()
    {
        var date = new DateTimeOffset(2024, 5, 1, 10, 15, 30, 123, TimeSpan.FromHours(2));
        var @event = new Event(EventKind.SessionEnd, date: date, timezone: "Europe/Berlin", app: "Code", title: "main.cs",
            urlHost: "example.com", documentPath: "/tmp/a.txt", sessionIdentifier: Guid.NewGuid(),
            startReason: SessionStartReason.WindowSwitch, endReason: SessionEndReason.ScreenLocked, isBlocked: true);
        var minute = new SessionMinute(Guid.NewGuid(), new DateTimeOffset(2024, 5, 1, 8, 15, 0, TimeSpan.Zero), "device", null,
            60, 40, 20, 10, 5, 120, 7, 9, 2, 30, 1234.5, 3, 60, 30, 20, 10, 200, 60, 45, 15);

        var eventLine = JSONCoding.Iso8601Encoder.Encode(@event);
        var minuteLine = JSONCoding.Iso8601Encoder.Encode(minute);

        Assert.DoesNotContain((byte)'\n', eventLine);
        Assert.Contains("\"date\":\"2024-05-01T08:15:30.123Z\"", Encoding.UTF8.GetString(eventLine));
        Assert.Contains("\"kind\":\"session_end\"", Encoding.UTF8.GetString(eventLine));
        Assert.Equal(@event, JSONCoding.Iso8601Decoder.Decode<Event>(eventLine));
        Assert.Equal(minute, JSONCoding.Iso8601Decoder.Decode<SessionMinute>(minuteLine));
    }

    [Fact]
    public void OldRowsMissingNewerFieldsStillLoadAndBrokenRowsFail()
    {
        var id = Guid.NewGuid();
        var oldEvent = JSONCoding.Iso8601Decoder.Decode<Event>(Encoding.UTF8.GetBytes(
            $"{{\"id\":\"{id}\",\"date\":\"2024-05-01T08:00:00Z\",\"kind\":\"started\"}}"));
        var oldMinute = JSONCoding.Iso8601Decoder.Decode<SessionMinute>(Encoding.UTF8.GetBytes(
            $"{{\"sessionIdentifier\":\"{id}\",\"minuteStart\":\"2024-05-01T08:00:00Z\",\"interactionSampleCount\":42}}"));

        Assert.Equal((id, EventKind.Started, false, null), (oldEvent.Id, oldEvent.Kind, oldEvent.IsBlocked, oldEvent.StartReason));
        Assert.Equal(new DateTimeOffset(2024, 5, 1, 8, 0, 0, TimeSpan.Zero), oldEvent.Date);
        Assert.Equal((42, 0, 0.0, ""), (oldMinute.InteractionSampleCount, oldMinute.SamplesWithForegroundVideo,
            oldMinute.MouseDistance, oldMinute.DeviceIdentifier));

        // JSON-lines readers skip a row by catching JsonException, so every broken row must raise it.
        foreach (var line in new[]
                 {
                     "{\"date\":\"2024-05-01T08:00:00Z\",\"kind\":\"started\"}",
                     $"{{\"id\":\"{id}\",\"date\":\"yesterday\",\"kind\":\"started\"}}",
                     $"{{\"id\":\"{id}\",\"date\":\"2024-05-01T08:00:00Z\",\"kind\":\"nonsense\"}}",
                     "[1,2]",
                     "null",
                 })
        {
            Assert.Throws<JsonException>(() => JSONCoding.Iso8601Decoder.Decode<Event>(Encoding.UTF8.GetBytes(line)));
        }
    }

    [Fact]
    public void PurposeTableRoundTripsWithItsEntries()
    {
        var table = new PurposeTable(
            new Dictionary<string, PurposeEntry>
            {
                ["Code"] = new(new Dictionary<Purpose, int> { [Purpose.Build] = 80, [Purpose.Write] = 10 }),
                ["Caffeine"] = new(new Dictionary<Purpose, int> { [Purpose.Utility] = 100 }, isKeepAwake: true),
                ["Chrome"] = PurposeEntry.Any,
            },
            new Dictionary<string, PurposeEntry> { ["music.example.com"] = PurposeEntry.Only(Purpose.Entertainment, isMusic: true) });

        var decoded = JSONCoding.Iso8601Decoder.Decode<PurposeTable>(JSONCoding.PrettyPrintedEncoder.Encode(table));

        Assert.Equal(table, decoded);
        Assert.True(decoded.IsKeepAwake("caffeine"));
        Assert.True(decoded.IsMusic(null, "m.music.example.com"));
    }
}
