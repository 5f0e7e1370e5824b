using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using RalneTec.Core;

namespace RalneTec.OAuth;

/// <summary>
/// Desktop sign-in: the browser completes sign-in on the site and hands the
/// code back through the app's <see cref="AppConfig.CallbackScheme"/> scheme.
/// The token is kept in a file at the path given to the constructor.
/// </summary>
public sealed class RalneTecConnection : INotifyPropertyChanged
{
    private readonly string tokenURL;
    private readonly SynchronizationContext? mainContext;
    private bool isSignedIn;
    private string? lastError;
    private string? cachedToken;

    public RalneTecConnection(string tokenURL)
    {
        this.tokenURL = tokenURL;
        // Captured at construction, so the connection must be created on the UI thread for
        // exchange results to reach the observed properties there; with no context they run on the
        // pool thread.
        mainContext = SynchronizationContext.Current;
        cachedToken = LoadToken(tokenURL);
        isSignedIn = cachedToken != null;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsSignedIn
    {
        get => isSignedIn;
        private set => Set(ref isSignedIn, value);
    }

    public string? LastError
    {
        get => lastError;
        private set => Set(ref lastError, value);
    }

    public string? Token => cachedToken;

    // Internal for headless tests; carries the PKCE code verifier that never
    // leaves this process.
    internal PendingSignInState? PendingSignIn { get; private set; }

    public void SignIn()
    {
        var uri = BeginSignIn();
        if (uri is null)
        {
            return;
        }

        // The sign-in page redirects back through our scheme handler, which
        // exchanges the one-time code. UseShellExecute leaves the choice of
        // browser to the desktop; a missing handler or refused spawn is a
        // recoverable sign-in failure, not a crash.
        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception error) when (error is System.ComponentModel.Win32Exception
            or InvalidOperationException or PlatformNotSupportedException)
        {
            LastError = error.Message;
            ErrorReporter.Shared.Report(error, "sign in");
        }
    }

    // The headless test entry: mints the desktop URL and stashes the verifier.
    // Callers other than the test host go through SignIn.
    internal Uri? BeginSignIn()
    {
        // Each attempt starts with no error, and a later BeginSignIn replaces any pending state,
        // so only the newest browser attempt can complete.
        LastError = null;
        APIClient client;
        try
        {
            client = APIClient.FromEnvironment();
        }
        catch (APIClientError error)
        {
            LastError = error.Message;
            ErrorReporter.Shared.Report(error, "sign in");
            return null;
        }

        // PKCE keeps the code useless to whatever intercepts the callback: the
        // verifier never leaves this process and only its hash is sent along.
        var state = RandomHex(16);
        // 32 random bytes give a 64-character verifier; the 16-byte state gives 32 characters.
        var verifier = RandomHex(32);
        PendingSignIn = new PendingSignInState(state, verifier);

        var builder = new UriBuilder(client.BaseURL.AbsoluteUri.TrimEnd('/') + "/desktop-auth");
        builder.Query =
            $"state={Uri.EscapeDataString(state)}&challenge={Uri.EscapeDataString(Sha256Hex(verifier))}";
        return builder.Uri;
    }

    public void HandleCallback(Uri url)
    {
        // The scheme compares case-insensitively, but host and path must match exactly; anything
        // else is ignored silently rather than reported.
        if (!string.Equals(url.Scheme, AppConfig.Current.CallbackScheme, StringComparison.OrdinalIgnoreCase)
            || url.Host != "auth" || url.AbsolutePath != "/callback")
        {
            return;
        }

        var items = QueryItems(url.Query);
        // When a name repeats, the first occurrence wins.
        var code = items.FirstOrDefault(item => item.Name == "code").Value;
        var state = items.FirstOrDefault(item => item.Name == "state").Value;
        // The state must equal the one minted by the last BeginSignIn; a callback with no pending
        // sign-in, a stale state or a missing code is rejected, so a link from elsewhere cannot
        // complete sign-in.
        if (code is null || state is null || state != PendingSignIn?.State)
        {
            LastError = "Sign-in callback did not match the pending request";
            ErrorReporter.Shared.Report("callback did not match the pending request", "sign in");
            return;
        }

        var pending = PendingSignIn!;
        // Cleared before the exchange starts so the same callback cannot be redeemed twice; a
        // second delivery finds no pending state and is rejected.
        PendingSignIn = null;
        Exchange(code, pending.CodeVerifier);
    }

    public void SignOut()
    {
        // A missing file is fine; an undeletable one leaves the token on
        // disk, but the local sign-out still completes.
        try { File.Delete(tokenURL); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }

        // The cached token is dropped even when the file could not be deleted.
        cachedToken = null;
        IsSignedIn = false;
    }

    private static string? LoadToken(string path)
    {
        try
        {
            var text = File.ReadAllText(path, Encoding.UTF8).Trim();
            // An empty or whitespace-only file counts as signed out, the same as a missing or
            // unreadable one.
            return text.Length == 0 ? null : text;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private void SaveToken(string token)
    {
        try
        {
            FileStreamOptions options = new()
            {
                Mode = FileMode.Create,
                Access = FileAccess.Write,
                // New write must win over a stale reader's share (token rotation).
                Share = FileShare.ReadWrite | FileShare.Delete,
            };
            // Create the file at 0600 so no window exists where another local
            // user could read the bearer between create and permission setting.
            if (!OperatingSystem.IsWindows())
            {
                options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            }
            using (var stream = new FileStream(tokenURL, options))
            {
                stream.Write(Encoding.UTF8.GetBytes(token));
            }
            if (!OperatingSystem.IsWindows())
            {
                // Re-assert 0600 in case the file pre-existed with looser bits.
                File.SetUnixFileMode(tokenURL, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // The token persists best-effort; a write failure must not crash a
            // sign-in that succeeded on the server.
        }
    }

    private void Exchange(string code, string codeVerifier)
    {
        // Fire-and-forget; every failure is caught inside, so the discarded task never faults
        // unobserved.
        _ = Task.Run(async () =>
        {
            try
            {
                var response = await APIClient.FromEnvironment().Post<ExchangeBody, ExchangeResponse>(
                    "api/exchange_desktop_auth_code/",
                    new ExchangeBody(code, codeVerifier));
                // The token is saved, cached and announced together on the main context, so
                // observers never see IsSignedIn true before Token is set.
                RunOnMain(() =>
                {
                    // A failed save is swallowed, so the session still signs in and only the next
                    // launch finds no token.
                    SaveToken(response.Token);
                    cachedToken = response.Token;
                    IsSignedIn = true;
                    LastError = null;
                });
            }
            catch (Exception error)
            {
                // Only the error text is marshalled; the report is sent from the pool thread.
                RunOnMain(() => LastError = error.Message);
                ErrorReporter.Shared.Report(error, "sign-in code exchange");
            }
        });
    }

    private static IReadOnlyList<(string Name, string? Value)> QueryItems(string query)
    {
        // Uri.Query keeps the leading '?', which is stripped here; an empty query yields no items.
        var queryText = query.StartsWith('?') ? query[1..] : query;
        if (queryText.Length == 0)
        {
            return Array.Empty<(string Name, string? Value)>();
        }

        return queryText.Split('&').Select(item =>
        {
            var index = item.IndexOf('=');
            // A name without '=' gets a null value, so "?code" is treated the same as a missing
            // code.
            return index >= 0
                ? (Uri.UnescapeDataString(item[..index]), (string?)Uri.UnescapeDataString(item[(index + 1)..]))
                : (Uri.UnescapeDataString(item), (string?)null);
        }).ToList();
    }

    private static string RandomHex(int byteCount) =>
        Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(byteCount));

    // The code challenge: lowercase hex of the SHA-256 hash of the verifier.
    private static string Sha256Hex(string value) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value)));

    // Pin the state reaching the observed properties to the UI thread when
    // there is one.
    private void RunOnMain(Action action)
    {
        // Without a captured context the action runs inline on the calling thread.
        if (mainContext is null)
        {
            action();
        }
        else
        {
            mainContext.Post(_ => action(), null);
        }
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values raise no PropertyChanged, so assigning the same error twice notifies once.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    internal sealed record PendingSignInState(string State, string CodeVerifier);

    // Mirrors the backend serializer: code_verifier and the other snake_case
    // names are part of the wire contract.
    private sealed record ExchangeBody([property: JsonPropertyName("code")] string Code,
        [property: JsonPropertyName("code_verifier")] string CodeVerifier);

    private sealed record ExchangeResponse([property: JsonPropertyName("token")] string Token);
}

public static class OAuthModule
{
    public const string Name = nameof(OAuth);

    /// <summary>
    /// The <c>RalneTecConnection</c> observable class and its sign-in URL
    /// scheme — the package's public face.
    /// </summary>
    public static readonly IReadOnlyList<string> PublicSurface =
    [
        "RalneTecConnection(tokenURL: string) : INotifyPropertyChanged",
        "RalneTecConnection.IsSignedIn, .LastError (notifying); .Token: string?",
        "RalneTecConnection.SignIn(); .HandleCallback(Uri url); .SignOut()",
    ];
}
