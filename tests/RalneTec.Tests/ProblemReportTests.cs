using RalneTec.AppUpdateControl;
using RalneTec.OAuth;
using RalneTec.Storage;
using RalneTec.Sync;

namespace RalneTec.Tests;

[Collection("Backend")]
public class ProblemReportTests
{
    [Fact]
    public async Task SendReachesTheBackendAndShowsItsFieldMessage()
    {
        string directory = BackendTestSupport.TemporaryDirectory();
        var connection = new RalneTecConnection(Path.Combine(directory, "token"));
        var updateControl = new UpdateControl();
        var sync = new SyncManager(new EventLogFile(directory), new SessionMinuteLogFile(directory), connection, updateControl);
        var reporter = new ProblemReporter(connection, sync, updateControl);
        string message = "The day view is empty " + Guid.NewGuid();

        await reporter.Send("  " + message + "\n", " me@example.com ", includeDiagnostics: true);

        Assert.Equal(new ProblemReporterState.Sent(), reporter.State);
        var report = Assert.Single(await BackendTestSupport.Received("api/report_desktop_problem/"), row => (string?)row!["message"] == message)!;
        Assert.Equal("me@example.com", (string?)report["email"]);
        Assert.Equal(reporter.Diagnostics, (string?)report["diagnostics"]);

        await reporter.Send(message, "not an email", includeDiagnostics: false);

        Assert.Equal(new ProblemReporterState.Failed("Enter a valid email address."), reporter.State);
    }
}
