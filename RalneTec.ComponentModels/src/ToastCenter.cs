/*
 * Shows messages one at a time. Show presents a message at once when none is showing and otherwise
 * holds it. Present sets Message, raises PropertyChanged, and starts a timer of DisplayDuration on
 * the given time provider. When the timer ends, DismissCurrent clears Message and presents the
 * held message, if any. Cancelling a timer's token ends it without dismissing.
 */
using System.ComponentModel;

namespace RalneTec.ComponentModels;

/// <summary>Shows one toast at a time, surfacing the next only after the current dismisses on its own.</summary>
public sealed class ToastCenter(TimeProvider? timeProvider = null) : INotifyPropertyChanged
{
    public static readonly TimeSpan DisplayDuration = TimeSpan.FromSeconds(3);

    private readonly TimeProvider timeProvider = timeProvider ?? TimeProvider.System;

    private string? pendingMessage;

    private CancellationTokenSource? dismissCancellation;

    /// <summary>The message currently shown, or null while nothing is displayed and nothing is waiting.</summary>
    public string? Message { get; private set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    public void Show(string message)
    {
        // Message is null only when nothing is shown, so only then does a message go up
        // immediately.
        if (Message is null)
        {
            Present(message);
            return;
        }

        // Only one message waits, so a later Show before dismissal replaces it.
        pendingMessage = message;
    }

    private void Present(string message)
    {
        Message = message;
        PropertyChanged?.Invoke(this, new(nameof(Message)));

        // Cancelling the earlier timer leaves only the newest token able to dismiss, so an older
        // delay cannot clear a newer message.
        dismissCancellation?.Cancel();
        CancellationTokenSource cancellation = new();
        dismissCancellation = cancellation;
        DismissAfterDelay(cancellation.Token);
    }

    private async Task DismissAfterDelay(CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(DisplayDuration, timeProvider, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        DismissCurrent();
    }

    private void DismissCurrent()
    {
        Message = null;
        PropertyChanged?.Invoke(this, new(nameof(Message)));

        if (pendingMessage is not { } queued)
            return;

        pendingMessage = null;
        Present(queued);
    }
}
