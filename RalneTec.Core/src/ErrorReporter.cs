/*
 * Reports errors to the server's report endpoint, and keeps the ones it cannot send in a
 * JSON-lines file under the application support directory so the next Start can resend them. Every
 * piece of bookkeeping runs as a work item on one continuation chain built by Enqueue, so
 * reportedNames, reportsAwaitingStart and hasStarted are touched by one item at a time. Reports
 * made before Start are held in memory, and Start's queued item sends them and then flushes the
 * file. fileLock serializes the appends from Persist with the read-and-delete in
 * FlushPendingReports.
 */
using System.Runtime;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace RalneTec.Core;
public sealed class ErrorReporter
{
	/// <summary>
	/// Limits distinct reports per process: once 50 names are recorded, every later report is
	/// dropped, new or not.
	/// </summary>
	private const int MaxReportsPerLaunch = 50;
	/// <summary>
	/// At flush, only the newest 100 lines of the pending file are resent.
	/// </summary>
	private const int MaxPendingReports = 100;
	private const byte Newline = 10;
	public static ErrorReporter Shared { get; } = new();
	private readonly Lock queueLock = new();
    private readonly Lock fileLock = new();
	/// <summary>
	/// Holds the "context: message" names already reported; it is used both to skip duplicates and
	/// as the counter checked against MaxReportsPerLaunch.
	/// </summary>
	private readonly HashSet<string> reportedNames = [];
	private readonly List<ErrorReport> reportsAwaitingStart = [];
	private readonly string pendingFilePath = Path.Combine(
		AppConfig.Current.ApplicationSupportDirectory,
		"pending-error-reports.jsonl");
	/// <summary>
	/// Tail of the work chain; each Enqueue replaces it with a continuation, so items run in the
	/// order they were queued.
	/// </summary>
	private Task queue = Task.CompletedTask;
	private bool hasStarted;
	private bool isObservingUnhandledExceptions;
	private ErrorReporter()
	{
	}
	public void Start()
	{
		lock (queueLock)
		{
			// The flag is checked under queueLock so that calling Start more than once adds only
			// one handler.
			if (!isObservingUnhandledExceptions)
            {
                isObservingUnhandledExceptions = true;
                // The handler writes straight to the pending file instead of queueing or posting,
                // so the report is on disk before the handler returns; it skips the dedupe and the
                // cap.
                AppDomain.CurrentDomain.UnhandledException += (_, arguments) => this.Persist(ErrorReporter.UncaughtExceptionReport(arguments.ExceptionObject));
            }
		}
		// Queued rather than run inline, so reports enqueued before this call run first and land
		// in reportsAwaitingStart, which this item then drains.
		this.Enqueue(() =>
		{
			hasStarted = true;
			var awaitingStart = reportsAwaitingStart.ToList();
			reportsAwaitingStart.Clear();
			foreach (var report in awaitingStart)
			{
				Send(report);
			}
			FlushPendingReports();
		});
	}
    public void Report(Exception error, string context) => Report(error.Message, error.ToString(), context);
    public void Report(string message, string context) => Report(message, null, context);
	/// <summary>
	/// The stack trace is captured here on the caller's thread, because inside the queued lambda it
	/// would show the pool thread instead. For example, context "sync" and message "timeout" give
	/// the name "sync: timeout".
	/// </summary>
	public void Report(string message, string? detail, string context)
	{
		var name = context + ": " + message;
		var source = Environment.StackTrace;
		string stackTrace = detail is null ? source : detail + "\n\n" + source;
		Enqueue(() =>
		{
			// The count is checked before Add, so a 51st distinct name is never recorded; Add
			// returns false for a duplicate.
			if (reportedNames.Count >= MaxReportsPerLaunch || !reportedNames.Add(name))
			{
				return;
			}
			var report = BuildReport(name, stackTrace);
			if (hasStarted) Send(report);
            else reportsAwaitingStart.Add(report);
		});
	}
	private static ErrorReport BuildReport(string name, string stackTrace) => new ErrorReport
	{
		Name = name,
		StackTrace = stackTrace,
		Source = "desktop",
		AppVersion = AppConfig.AppVersion,
		OperatingSystemVersion = System.Runtime.InteropServices.RuntimeInformation.OSDescription
	};
    /// <summary>
    /// If the thrown object is not an Exception, its ToString forms the name and the stack trace is
    /// empty.
    /// </summary>
    private static ErrorReport UncaughtExceptionReport(object exceptionObject) =>
		exceptionObject is not Exception error
			? BuildReport($"uncaught exception: {exceptionObject}", "")
			: BuildReport(
				$"uncaught exception: {error.GetType().FullName}: {error.Message}",
				error.StackTrace ?? "");

	private void Enqueue(Action work)
	{
		lock (queueLock)
		{
			// With TaskContinuationOptions.None the continuation runs even when the previous item
			// faulted, so one throwing item does not stop the ones after it.
			queue = queue.ContinueWith(
				_ => work(),
				CancellationToken.None,
				TaskContinuationOptions.None,
				TaskScheduler.Default);
		}
	}

	/// <summary>
	/// Fire-and-forget: the Task.Run task is discarded, so a slow post does not hold up the queue;
	/// any failure, including in FromEnvironment, falls back to Persist.
	/// </summary>
	private void Send(ErrorReport report)
		=> Task.Run(async () =>
		{
			try
			{
				await APIClient.FromEnvironment()
                    .Post("api/report_error/", report)
                    .ConfigureAwait(false);
			}
			catch (Exception)
			{
				Persist(report);
			}
		});

	private void Persist(ErrorReport report)
	{
		// Serializing before taking the lock keeps the locked section down to the file write.
		byte[] encoded = JsonSerializer.SerializeToUtf8Bytes(report, JSONCoding.Options);
		lock (fileLock)
        {
            // If the file cannot be opened or written, the exception is swallowed and the report
            // is lost.
            try
            {
                using var stream = new FileStream(pendingFilePath, FileMode.Append, FileAccess.Write,
                    FileShare.ReadWrite | FileShare.Delete);
                stream.Write(encoded);
                stream.WriteByte(Newline);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
	}

    private void FlushPendingReports()
	{
		byte[] pending;
		// Reading and deleting under one lock means a concurrent Persist lands either before the
		// read, and is included, or after the delete, starting a new file for the next flush.
		lock (fileLock)
		{
			try
			{
				pending = File.ReadAllBytes(pendingFilePath);
			}
			catch (IOException)
			{
				return;
			}
			catch (UnauthorizedAccessException)
			{
				return;
			}

			try
			{
				File.Delete(pendingFilePath);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		// Sending happens outside the lock, and a resend that fails is persisted again. With 130
		// lines, the oldest 30 are dropped.
		foreach (var encoded in Lines(pending).TakeLast(MaxPendingReports))
		{
			var report = Decoded(encoded);
			if (report is not null) Send(report);
		}
	}

	/// <summary>
	/// The loop runs to index == Length so the end of the data ends the last line; empty segments
	/// are skipped, so "a\n\nb\n" gives ["a", "b"].
	/// </summary>
	private static List<byte[]> Lines(byte[] data)
	{
		var linesList = new List<byte[]>();
		int lineStart = 0;
		for (int index = 0; index <= data.Length; index++)
		{
			if (index < data.Length && data[index] != Newline) continue;
			if (index > lineStart) linesList.Add(data[lineStart..index]);
			lineStart = index + 1;
		}
		return linesList;
	}

	private static ErrorReport? Decoded(byte[] line)
	{
		try
		{
			return JsonSerializer.Deserialize<ErrorReport>(line, JSONCoding.Options);
		}
        catch (JsonException)
		{
			// Malformed lines yield null, and the caller skips them.
			return null;
		}
	}
}
/// <summary>
/// Shape of a report as it is posted and as each line of the pending file is stored, with
/// snake_case field names.
/// </summary>
internal sealed class ErrorReport
{
	[JsonPropertyName("name")]
	public required string Name { get; init; }

	[JsonPropertyName("stack_trace")]
	public required string StackTrace { get; init; }

	[JsonPropertyName("source")]
	public required string Source { get; init; }

	[JsonPropertyName("app_version")]
	public string? AppVersion { get; init; }

	[JsonPropertyName("os_version")]
	public string? OperatingSystemVersion { get; init; }
}
