using RalneTec.Core;

namespace RalneTec.Tests;

[Collection("Backend")]
public class ErrorReportTests
{
    [Fact]
    public async Task ReportsWaitInThePendingFileWhileTheBackendIsDownAndAreSentOnStart()
    {
        string pendingFile = Path.Combine(AppConfig.Current.ApplicationSupportDirectory, "pending-error-reports.jsonl");
        string message = "disk full " + Guid.NewGuid();

        using (BackendTestSupport.Down())
        {
            ErrorReporter.Shared.Report(message, "error report test");
            ErrorReporter.Shared.Start();
            await BackendTestSupport.Eventually(() => File.Exists(pendingFile) && File.ReadAllText(pendingFile).Contains(message));
        }
        ErrorReporter.Shared.Start();

        await BackendTestSupport.Eventually(async () =>
            (await BackendTestSupport.Received("api/report_error/")).Any(row => (string?)row!["name"] == "error report test: " + message));
    }
}
