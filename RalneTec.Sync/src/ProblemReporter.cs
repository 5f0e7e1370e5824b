using System.Runtime;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using RalneTec.Core;
using RalneTec.OAuth;

namespace RalneTec.Sync;

/// <summary>
/// Sends a short problem report to the API: a free-text message, an optional contact email, the app
/// and OS versions, and optionally diagnostics. Also exposes the plain-text diagnostics block the user
/// can copy manually.
/// </summary>
public sealed partial class ProblemReporter : System.ComponentModel.INotifyPropertyChanged
{
	// Tests substitute the transport through the internal constructor. Production keeps the default,
	// which posts through `APIClient`.
	private readonly RalneTec.OAuth.RalneTecConnection connection;
	private readonly SyncManager sync;
	private readonly AppUpdateControl.UpdateControl updateControl;
	private readonly Transport transport;

	public ProblemReporter(RalneTec.OAuth.RalneTecConnection connection, SyncManager sync, AppUpdateControl.UpdateControl updateControl)
		: this(connection, sync, updateControl, Transport.Backend)
	{
	}

	internal ProblemReporter(RalneTec.OAuth.RalneTecConnection connection, SyncManager sync, AppUpdateControl.UpdateControl updateControl, Transport transport)
	{
		this.connection = connection;
		this.sync = sync;
		this.updateControl = updateControl;
		this.transport = transport;
	}

	/// <summary>
	/// The request body.
	///
	/// <para>
	/// <paramref name="Token"/> is handed to the API client to authenticate the request, so it is
	/// excluded from the body.
	/// </para>
	/// </summary>
	internal sealed record Report(
		[property: JsonIgnore] string? Token,
		[property: JsonPropertyName("message")] string Message,
		[property: JsonPropertyName("email")] string? Email,
		[property: JsonPropertyName("app_version")] string AppVersion,
		[property: JsonPropertyName("os_version")] string OperatingSystemVersion,
		[property: JsonPropertyName("diagnostics")] string? Diagnostics
	);

	/// <summary>
	/// Posts a report to the API. <see cref="Post"/> is the seam tests substitute; production keeps
	/// <see cref="Backend"/>.
	/// </summary>
	internal sealed record Transport(
		Func<Report, Task> Post
	)
	{
		/// <summary>The production transport: posts through `APIClient` to the report endpoint.</summary>
		internal static Transport Backend { get; } = new(report =>
		{
			var client = APIClient.FromEnvironment();
			client.Token = report.Token;
			return client.Post(EndpointPath, report);
		});
	}

	public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

	private ProblemReporterState state = new ProblemReporterState.Idle();

	/// <summary>The status of the most recent or in-flight report.</summary>
	public ProblemReporterState State
	{
		get => state;
		private set
		{
			// Records compare by value, so assigning an equal state such as a second Idle raises
			// no PropertyChanged.
			if (state == value)
			{
				return;
			}
			state = value;
			PropertyChanged?.Invoke(this, new(nameof(State)));
		}
	}

	/// <summary>
	/// The plain-text diagnostics block — also what the toggle adds to the report body. One item per
	/// line.
	/// </summary>
	public string Diagnostics
	{
		get
		{
			var lines = new List<string>
			{
				$"Signed in: {(connection.IsSignedIn ? "yes" : "no")}",
				$"Last sync: {(sync.LastSyncDate is { } date ? JSONCoding.FormatDate(date) : "never")}",
				$"Events in last sync: {sync.LastSyncedCount}",
				$"Minutes in last sync: {sync.LastSyncedMinuteCount}",
			};
			if (sync.LastError is { } syncError)
			{
				lines.Add($"Last sync error: {syncError}");
			}
			if (connection.LastError is { } signInError)
			{
				lines.Add($"Last sign-in error: {signInError}");
			}
			if (updateControl.UpdateRequired)
			{
				lines.Add($"Update required: minimum version {updateControl.MinimumAppVersion ?? "unknown"}");
			}

			return string.Join("\n", lines);
		}
	}

	/// <summary>A common email shape: text, <c>@</c>, and a dot after it.</summary>
	[GeneratedRegex(@"\A[^@]+@[^@]+\.[^@]+\z")]
	private static partial Regex EmailPattern();

	/// <summary>
	/// Whether an email has a common email shape (nonempty, <c>@</c>, and a dot after it). An empty
	/// text does not match.
	/// </summary>
	/// <param name="email">The email field's current text.</param>
	public static bool IsValidEmail(string email) => EmailPattern().IsMatch(email);

	/// <summary>
	/// Sends a report. No-op while one is already <see cref="ProblemReporterState.Sending"/>.
	///
	/// <para>The email is sent trimmed, and as null when it is empty or blank.</para>
	/// </summary>
	/// <param name="message">The free text; sent trimmed.</param>
	/// <param name="email">The optional contact email; anonymous when empty or blank.</param>
	/// <param name="includeDiagnostics">Whether <see cref="Diagnostics"/> is attached to the report body.</param>
	public async Task Send(string message, string email, bool includeDiagnostics)
	{
		// The guard and the switch to Sending both run before the first await, so a second call
		// made while a post is in flight returns here instead of posting twice.
		if (State is ProblemReporterState.Sending)
		{
			return;
		}
		State = new ProblemReporterState.Sending();

		// The report is built after the state change, so the diagnostics it carries reflect the
		// sync and sign-in state at the moment of sending.
		var report = new Report(
			Token: connection.Token,
			Message: message.Trim(),
			Email: Text.NonEmpty(email.Trim()),
			AppVersion: AppConfig.AppVersion,
			OperatingSystemVersion: System.Runtime.InteropServices.RuntimeInformation.OSDescription,
			Diagnostics: includeDiagnostics ? Diagnostics : null
		);

		// Every exception from the transport ends in Failed with a user-facing message, so the
		// state never stays at Sending.
		try
		{
			await transport.Post(report);
			State = new ProblemReporterState.Sent();
		}
		catch (Exception error)
		{
			State = new ProblemReporterState.Failed(FailureMessage(error));
		}
	}

	/// <summary>Returns the state to idle, so the next report starts fresh.</summary>
	public void Reset() => State = new ProblemReporterState.Idle();

	/// <summary>
	/// Maps a send failure to the message shown to the user.
	///
	/// <para>For a 400 response, the first field error message in the body wins over the generic
	/// message. Everything else, including a 400 body that does not decode or carries no message, is
	/// reported and falls back to the generic line.</para>
	/// </summary>
	internal static string FailureMessage(Exception error)
	{
		// Only a 400 whose body decodes to sub_errors with at least one non-null base_error
		// returns the server text; the order of fields follows the dictionary's enumeration order.
		if (error is APIClientError.HttpError { StatusCode: 400 } httpError &&
			DecodedFieldErrors(httpError.Body)?.SubErrors?.Values
				.Select(fieldError => fieldError.BaseError)
				.OfType<string>()
				.FirstOrDefault() is { } message)
		{
			return message;
		}

		// Server-supplied field messages are not reported, since they describe user input rather
		// than a fault.
		ErrorReporter.Shared.Report(error, "problem report");
		return GenericFailureMessage;
	}

	/// <summary>
	/// Returns null for a body that is not valid JSON, so the caller falls back to the generic
	/// message instead of throwing from inside error handling.
	/// </summary>
	private static FieldErrors? DecodedFieldErrors(string body)
	{
		try
		{
			return JsonSerializer.Deserialize<FieldErrors>(body, JSONCoding.Options);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	/// <summary>
	/// The server's field-validation error body: per-field errors keyed by field name. The first
	/// non-null message wins.
	/// </summary>
	private sealed record FieldErrors(
		[property: JsonPropertyName("sub_errors")] Dictionary<string, FieldError>? SubErrors
	);

	private sealed record FieldError(
		[property: JsonPropertyName("base_error")] string? BaseError
	);

	/// <summary>
	/// Relative path handed to the API client's Post in the production transport.
	/// </summary>
	internal const string EndpointPath = "api/report_desktop_problem/";

	/// <summary>The user-facing text for any send failure the server did not put a message on.</summary>
	internal const string GenericFailureMessage = "Couldn't send your report. Check your connection and try again.";

	/// <summary>The longest message a report may carry.</summary>
	public const int MaximumMessageLength = 10_000;
}
