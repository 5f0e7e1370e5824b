using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RalneTec.App;

/// <summary>
/// The claim to be the one running copy of the app: a named mutex held by the primary
/// instance, and a named pipe on which it receives the arguments of later launches.
/// </summary>
internal sealed class SingleInstance : IDisposable
{
    /// <summary>
    /// How long a launched copy waits for the running one to take its arguments.
    /// </summary>
    const int ForwardTimeoutMilliseconds = 5000;

    public SingleInstance(string applicationIdentifier)
    {
        // Both names are per session, so each signed-in session on a machine runs its own copy.
        mutex = new Mutex(true, @"Local\" + applicationIdentifier, out var createdNew);
        pipeName = applicationIdentifier + "." + Environment.UserName + "." + Process.GetCurrentProcess().SessionId;
        IsPrimary = createdNew;
    }

    public bool IsPrimary { get; }

    /// <summary>
    /// Hands the arguments to the running copy, which may then bring its window to the front.
    /// </summary>
    public void Forward(IReadOnlyList<string> arguments)
    {
        AllowSetForegroundWindow(AnyProcess);
        try
        {
            using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
            pipe.Connect(ForwardTimeoutMilliseconds);
            JsonSerializer.Serialize(pipe, arguments);
        }
        catch (Exception error) when (error is IOException or TimeoutException)
        {
            // The running copy is gone or busy; this launch is dropped.
        }
    }

    /// <summary>
    /// Calls <paramref name="onArguments"/> with each forwarded launch's arguments, on a
    /// background thread, until disposed.
    /// </summary>
    public void Listen(Action<IReadOnlyList<string>> onArguments)
    {
        Task.Run(async () =>
        {
            while (!stopping.IsCancellationRequested)
            {
                try
                {
                    using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await pipe.WaitForConnectionAsync(stopping.Token);
                    var arguments = await JsonSerializer.DeserializeAsync<string[]>(pipe, cancellationToken: stopping.Token);
                    onArguments(arguments ?? []);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception error) when (error is IOException or JsonException)
                {
                    // A copy that disconnects early or sends garbage is skipped.
                }
            }
        });
    }

    public void Dispose()
    {
        stopping.Cancel();
        // Released on the thread that claimed it, so the next launch can become primary.
        if (IsPrimary) mutex.ReleaseMutex();
        mutex.Dispose();
    }

    const int AnyProcess = -1;

    [DllImport("user32.dll")]
    static extern bool AllowSetForegroundWindow(int processId);

    readonly Mutex mutex;
    readonly string pipeName;
    readonly CancellationTokenSource stopping = new();
}
