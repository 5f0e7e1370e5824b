using System.Security.Cryptography;
using System.Text;
using RalneTec.Core;
using RalneTec.OAuth;

namespace RalneTec.Tests;

/// <summary>
/// A main context that holds back what is posted to it, so a code exchange started by a callback
/// never reports back during a test.
/// </summary>
internal sealed class OAuthHeldContext : SynchronizationContext
{
    public override void Post(SendOrPostCallback callback, object? state) { }
}

public class OAuthTests
{
    private const string Mismatch = "Sign-in callback did not match the pending request";

    private static string TokenPath() =>
        Path.Combine(Path.GetTempPath(), "ralnetec-oauth-" + Guid.NewGuid().ToString("N"), "access-token");

    private static RalneTecConnection HeldConnection()
    {
        var context = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new OAuthHeldContext());
        try { return new RalneTecConnection(TokenPath()); }
        finally { SynchronizationContext.SetSynchronizationContext(context); }
    }

    private static Uri Callback(string query) => new($"{AppConfig.Current.CallbackScheme}://auth/callback?{query}");

    [Fact]
    public void BeginSignInMintsAStateAndTheVerifiersChallenge()
    {
        var connection = new RalneTecConnection(TokenPath());

        var url = connection.BeginSignIn()!;
        var pending = connection.PendingSignIn!;

        var challenge = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(pending.CodeVerifier)));
        Assert.Equal("/desktop-auth", url.AbsolutePath);
        Assert.Equal($"?state={pending.State}&challenge={challenge}", url.Query);
        Assert.Equal((32, 64), (pending.State.Length, pending.CodeVerifier.Length));
        connection.BeginSignIn();
        Assert.NotEqual(pending.State, connection.PendingSignIn!.State);
    }

    [Fact]
    public void HandleCallbackRejectsAWrongStateAMissingCodeAndAReplay()
    {
        var connection = HeldConnection();

        connection.BeginSignIn();
        connection.HandleCallback(Callback("code=one&state=elsewhere"));
        Assert.Equal(Mismatch, connection.LastError);
        Assert.NotNull(connection.PendingSignIn);

        connection.BeginSignIn();
        connection.HandleCallback(Callback($"state={connection.PendingSignIn!.State}"));
        Assert.Equal(Mismatch, connection.LastError);
        Assert.NotNull(connection.PendingSignIn);

        connection.BeginSignIn();
        var valid = Callback($"code=one&state={connection.PendingSignIn!.State}");
        connection.HandleCallback(valid);
        Assert.Null(connection.LastError);
        Assert.Null(connection.PendingSignIn);
        connection.HandleCallback(valid);
        Assert.Equal(Mismatch, connection.LastError);
        Assert.False(connection.IsSignedIn);
    }

    [Fact]
    public void ATokenFileMeansSignedInAndSignOutDeletesIt()
    {
        var path = TokenPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, " \n");
        Assert.False(new RalneTecConnection(path).IsSignedIn);
        File.WriteAllText(path, "secret-token\n");

        var connection = new RalneTecConnection(path);
        Assert.Equal((true, "secret-token"), (connection.IsSignedIn, connection.Token));

        connection.SignOut();
        Assert.Equal((false, null, false), (connection.IsSignedIn, connection.Token, File.Exists(path)));
        Assert.False(new RalneTecConnection(path).IsSignedIn);
    }
}
