using System.Text.Json.Nodes;
using RalneTec.Core;
using RalneTec.OAuth;

namespace RalneTec.Tests;

/// Reaches the running backend stand-in (stubs/Backend) the way the program does: at BACKEND_URL,
/// or the app's configured backend.
internal static class BackendTestSupport
{
    private static readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = false });

    public static Uri BaseURL => new(APIClient.FromEnvironment().BaseURL.AbsoluteUri.TrimEnd('/') + "/");

    public static string TemporaryDirectory() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralnetec-sync-" + Guid.NewGuid().ToString("N"))).FullName;

    /// Polls until the condition holds, for up to ten seconds.
    public static async Task Eventually(Func<Task<bool>> condition)
    {
        for (int attempt = 0; attempt < 200 && !await condition(); attempt++)
        {
            await Task.Delay(50);
        }
        Assert.True(await condition());
    }

    public static Task Eventually(Func<bool> condition) => Eventually(() => Task.FromResult(condition()));

    /// Signs in through the stand-in's sign-in page and its redirect back to the app.
    public static async Task<RalneTecConnection> SignedIn(string directory)
    {
        var connection = new RalneTecConnection(Path.Combine(directory, "token"));
        using var response = await Http.GetAsync(connection.BeginSignIn());
        connection.HandleCallback(response.Headers.Location!);
        await Eventually(() => connection.IsSignedIn);
        return connection;
    }

    /// What the stand-in holds for the endpoint at <paramref name="path"/>.
    public static async Task<JsonArray> Received(string path) =>
        JsonNode.Parse(await Http.GetStringAsync(new Uri(BaseURL, path)))!.AsArray();

    /// Whether a received row's <paramref name="key"/> holds <paramref name="id"/>.
    public static bool Holds(JsonNode? row, string key, Guid id) =>
        row is JsonObject && Guid.TryParse((string?)row[key], out Guid value) && value == id;

    /// Puts an update file where the stand-in serves it at updates/<paramref name="name"/>.
    public static void Publish(string name, byte[] content) =>
        File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralnetec-updates")).FullName, name), content);

    /// Points the program at a port where nothing listens until disposed.
    public static IDisposable Down()
    {
        string? previous = Environment.GetEnvironmentVariable("BACKEND_URL");
        Environment.SetEnvironmentVariable("BACKEND_URL", "http://127.0.0.1:9");
        return new Restore(() => Environment.SetEnvironmentVariable("BACKEND_URL", previous));
    }

    private sealed class Restore(Action action) : IDisposable
    {
        public void Dispose() => action();
    }
}

[Collection("Backend")]
public class BackendSignInTests
{
    [Fact]
    public async Task SignInRedeemsTheRedirectedCodeAndSavesTheToken()
    {
        string directory = BackendTestSupport.TemporaryDirectory();

        var connection = await BackendTestSupport.SignedIn(directory);

        Assert.NotNull(connection.Token);
        Assert.Equal(connection.Token, new RalneTecConnection(Path.Combine(directory, "token")).Token);
        Assert.Null(connection.LastError);
    }
}
