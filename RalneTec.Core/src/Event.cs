/*
 * An immutable record of one logged event, with a converter that reads and writes it as a JSON
 * object of camelCase fields. The constructor fills a missing id with a new GUID and a missing
 * date with the current UTC time, swaps the current-zone marker for the current zone identifier,
 * and passes text fields through Text.NonEmpty. The converter's Read passes the required fields
 * through that constructor and sets the optional ones through init.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace RalneTec.Core;
[JsonConverter(typeof(EventJsonConverter))]
public sealed record Event
{
	public Event(
		EventKind kind,
		Guid? id = null,
		DateTimeOffset? date = null,
		string? timezone = TimeZoneIdentifiers.CurrentMarker,
		string? app = null,
		string? title = null,
		string? urlHost = null,
		string? documentPath = null,
		Guid? sessionIdentifier = null,
		SessionStartReason? startReason = null,
		SessionEndReason? endReason = null,
		bool isBlocked = false)
	{
		Id = id ?? Guid.NewGuid();
		Date = date ?? DateTimeOffset.UtcNow;
		// Leaving the argument out gives the current zone, but passing null explicitly keeps the
		// value null.
		Timezone = timezone == TimeZoneIdentifiers.CurrentMarker ? TimeZoneIdentifiers.Current : timezone;
		Kind = kind;
		App = Text.NonEmpty(app);
		Title = Text.NonEmpty(title);
		UrlHost = Text.NonEmpty(urlHost);
		DocumentPath = Text.NonEmpty(documentPath);
		SessionIdentifier = sessionIdentifier;
		StartReason = startReason;
		EndReason = endReason;
		IsBlocked = isBlocked;
	}

	public Guid Id { get; init; }
	public DateTimeOffset Date { get; init; }
	public string? Timezone { get; init; }
	public EventKind Kind { get; init; }
	public string? App { get; init; }
	public string? Title { get; init; }
	public string? UrlHost { get; init; }
	public string? DocumentPath { get; init; }
	public Guid? SessionIdentifier { get; init; }
	public SessionStartReason? StartReason { get; init; }
	public SessionEndReason? EndReason { get; init; }
	public bool IsBlocked { get; init; }

	/// <summary>
	/// Derived on each access from Kind; it throws for any kind the mapping in EventKindExtensions
	/// does not list.
	/// </summary>
	public EventType EventType => Kind.EventType();

	/// <summary>
	/// The FocusFields constructor passes the four values through Text.NonEmpty again.
	/// </summary>
	public FocusFields FocusFields => new FocusFields(
		app: App,
		title: Title,
		urlHost: UrlHost,
		documentPath: DocumentPath);
}
internal sealed class EventJsonConverter : JsonConverter<Event>
{
	public override Event Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		// The whole value is parsed into a document first, so fields can be looked up by name in
		// any order.
		using var document = JsonDocument.ParseValue(ref reader);
		var row = new JsonRow(document.RootElement);
		return new Event(
			kind: row.RequiredEnum<EventKind>("kind"),
			id: row.RequiredUUID("id"),
			date: row.RequiredDate("date"),
			timezone: row.StringValue("timezone"))
		{
			App = row.StringValue("app"),
			Title = row.StringValue("title"),
			UrlHost = row.StringValue("urlHost"),
			DocumentPath = row.StringValue("documentPath"),
			SessionIdentifier = row.UUIDValue("sessionIdentifier"),
			StartReason = row.EnumValue<SessionStartReason>("startReason"),
			EndReason = row.EnumValue<SessionEndReason>("endReason"),
			IsBlocked = row.BoolValue("isBlocked") == true
		};
	}

    /// <summary>
    /// Fields are written in a fixed order. isBlocked is written only when true, and Read maps its
    /// absence back to false, so the value survives a round trip.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, Event value, JsonSerializerOptions options)
    {
		writer.WriteStartObject();
		JsonRow.WriteUUID(writer, "id", value.Id);
		JsonRow.WriteDate(writer, "date", value.Date, options);
		JsonRow.WriteString(writer, "timezone", value.Timezone);
		JsonRow.WriteEnum(writer, "kind", value.Kind);
		JsonRow.WriteString(writer, "app", value.App);
		JsonRow.WriteString(writer, "title", value.Title);
		JsonRow.WriteString(writer, "urlHost", value.UrlHost);
		JsonRow.WriteString(writer, "documentPath", value.DocumentPath);
		JsonRow.WriteUUID(writer, "sessionIdentifier", value.SessionIdentifier);
		JsonRow.WriteOptionalEnum(writer, "startReason", value.StartReason);
		JsonRow.WriteOptionalEnum(writer, "endReason", value.EndReason);
		if (value.IsBlocked) writer.WriteBoolean("isBlocked", true);
		writer.WriteEndObject();
    }
}
