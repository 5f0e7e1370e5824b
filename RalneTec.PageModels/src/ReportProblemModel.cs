using System.ComponentModel;
using System.Globalization;
using System.Linq;
using RalneTec.Core;
using RalneTec.OAuth;
using RalneTec.Sync;
namespace RalneTec.PageModels;
/// <summary>The view model for the Report a Problem page. Owns the draft (message, email, the include-diagnostics checkbox), validates it, and turns the reporter's states into what the page shows; sending is the <see cref="ProblemReporter"/>'s job.</summary>
public sealed class ReportProblemModel : INotifyPropertyChanged
{
    /// <summary>The longest message, in Unicode scalars, that can be sent.</summary>
    private const int MaximumScalarCount = ProblemReporter.MaximumMessageLength;
    /// <summary>The line at the top of the page.</summary>
    public const string Introduction = "Tell us what went wrong and we'll get back to you by email.";
    /// <summary>The acknowledgement after a delivered message.</summary>
    public const string Confirmation = "Thanks — we'll get back to you by email.";
    private readonly ProblemReporter reporter;
    private readonly RalneTecConnection connection;
    private readonly MainThread mainThread = new();
    private string message = string.Empty;
    private string email = string.Empty;
    private bool includesDiagnostics = true;

    public ReportProblemModel(ProblemReporter reporter, RalneTecConnection connection)
    {
        this.reporter = reporter;
        this.connection = connection;
        reporter.PropertyChanged += delegate { mainThread.Post(SourcesDidChange); };
        connection.PropertyChanged += delegate { mainThread.Post(SourcesDidChange); };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The writer's draft message; a change notifies so <see cref="MessageLengthWarning"/> and <see cref="CanSend"/> follow.</summary>
    public string Message
    {
        get => message;
        set { if (message == value) return; message = value; SourcesDidChange(); }
    }

    /// <summary>The reply address; only used while the writer is signed out.</summary>
    public string Email
    {
        get => email;
        set { if (email == value) return; email = value; SourcesDidChange(); }
    }

    /// <summary>Whether diagnostics go with the report; on by default.</summary>
    public bool IncludesDiagnostics
    {
        get => includesDiagnostics;
        set { if (includesDiagnostics == value) return; includesDiagnostics = value; SourcesDidChange(); }
    }

    /// <summary>The email field is shown while the writer is signed out.</summary>
    public bool ShowsEmailField => !connection.IsSignedIn;

    /// <summary>The diagnostics that would go with the report (<see cref="ProblemReporter.Diagnostics"/>).</summary>
    public string? Diagnostics => reporter.Diagnostics;

    /// <summary>True while a report is being sent.</summary>
    public bool IsSending => reporter.State is ProblemReporterState.Sending;

    /// <summary>The thank-you state of the message box.</summary>
    public bool IsSent => reporter.State is ProblemReporterState.Sent;

    /// <summary>Why the last delivery failed, or <c>null</c> when it didn't.</summary>
    public string? FailureMessage => (reporter.State as ProblemReporterState.Failed)?.Message;

    /// <summary>The line under the message box once the trimmed draft runs over the limit — <c>null</c> until then.</summary>
    public string? MessageLengthWarning
    {
        get
        {
            var trimmed = message.Trim();
            var scalarCount = ScalarCount(trimmed);
            return scalarCount <= MaximumScalarCount ? null : $"Keep it under {Formatted(MaximumScalarCount)} characters ({Formatted(scalarCount)} now).";
        }
    }

    /// <summary>Whether the send button is enabled right now — <see cref="CanSendMessage(string, string?)"/> over the writer's draft and, while signed out, the email.</summary>
    public bool CanSend => !IsSending && CanSendMessage(message, ShowsEmailField ? email : null);

    /// <summary>The send button's rule: the trimmed message is neither empty nor over the limit and, while <paramref name="email"/> is non-<c>null</c>, the trimmed email is valid.</summary>
    public static bool CanSendMessage(string message, string? email)
    {
        var scalarCount = ScalarCount(message.Trim());
        if (scalarCount is 0 or > MaximumScalarCount) return false;
        return email == null || ProblemReporter.IsValidEmail(email.Trim());
    }

    /// <summary>Called when the page comes on screen — a sent report is cleared so the next one starts in a clean box; a failed one keeps everything.</summary>
    public void PageDidAppear()
    {
        if (IsSent) StartOver();
    }

    /// <summary>The send button; ignored while the draft can't be sent.</summary>
    public void Send()
    {
        if (!CanSend) return;
        reporter.Send(message, ShowsEmailField ? email : string.Empty, includesDiagnostics);
    }

    /// <summary>Back to a fresh report: clears the message, turns diagnostics back on and resets the reporter (<see cref="ProblemReporter.Reset"/>).</summary>
    public void StartOver()
    {
        message = string.Empty;
        includesDiagnostics = true;
        reporter.Reset();
        SourcesDidChange();
    }

    /// <summary>The number of Unicode scalar values in the text.</summary>
    private static int ScalarCount(string text) => text.EnumerateRunes().Count();

    /// <summary>The number with thousands separators in the current culture.</summary>
    private static string Formatted(int number) => number.ToString("N0", CultureInfo.CurrentCulture);

    private void SourcesDidChange() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
}
