// Stand-in for the RalneTec backend: does the work of each endpoint the desktop app calls, keeps
// what it receives in memory and lists it on a GET of the same path, so a run can be checked.
// It listens on 127.0.0.1:8002. MINIMUM_APP_VERSION, when set, is the oldest app version the
// sync endpoints accept.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateSlimBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:8002");
var app = builder.Build();

const string CallbackScheme = "ralnetec-dev";
string? minimumAppVersion = Environment.GetEnvironmentVariable("MINIMUM_APP_VERSION") is { Length: > 0 } minimum ? minimum : null;

var challenges = new ConcurrentDictionary<string, string>();
var tokens = new ConcurrentDictionary<string, bool>();
var events = new ConcurrentQueue<JsonNode?>();
var minutes = new ConcurrentQueue<JsonNode?>();
var problems = new ConcurrentQueue<JsonNode?>();
var errors = new ConcurrentQueue<JsonNode?>();

// Sign-in page: signs in the local user at once, binding a one-time code to the PKCE challenge.
app.MapGet("/desktop-auth", (string state, string challenge) =>
{
    string code = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
    challenges[code] = challenge;
    return Results.Redirect($"{CallbackScheme}://auth/callback?code={code}&state={Uri.EscapeDataString(state)}");
});

// Redeems a code once, when SHA-256(code_verifier) matches its challenge.
app.MapPost("/api/exchange_desktop_auth_code/", (JsonObject body) =>
{
    string code = (string?)body["code"] ?? "";
    string verifier = (string?)body["code_verifier"] ?? "";
    if (!challenges.TryRemove(code, out string? challenge) ||
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(verifier))) != challenge)
    {
        return FieldError("code", "This code is invalid or has already been used.");
    }
    string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
    tokens[token] = true;
    return Results.Ok(new { token });
});

app.MapPost("/api/sync_desktop_activity/", (HttpRequest request, JsonObject body) => Sync(request, body, "events", events));
app.MapPost("/api/sync_desktop_minutes/", (HttpRequest request, JsonObject body) => Sync(request, body, "minutes", minutes));
app.MapGet("/api/sync_desktop_activity/", () => events);
app.MapGet("/api/sync_desktop_minutes/", () => minutes);

app.MapPost("/api/report_desktop_problem/", (JsonObject body) =>
{
    if (string.IsNullOrWhiteSpace((string?)body["message"]))
    {
        return FieldError("message", "This field may not be blank.");
    }
    if ((string?)body["email"] is { } email && !System.Text.RegularExpressions.Regex.IsMatch(email, @"\A[^@\s]+@[^@\s]+\.[^@\s]+\z"))
    {
        return FieldError("email", "Enter a valid email address.");
    }
    problems.Enqueue(body);
    return Results.Ok(new { });
});
app.MapGet("/api/report_desktop_problem/", () => problems);

app.MapPost("/api/report_error/", (JsonObject body) =>
{
    errors.Enqueue(body);
    return Results.Ok(new { });
});
app.MapGet("/api/report_error/", () => errors);

// Update files (the feed and its packages) are served from ralnetec-updates in the temporary
// directory, as they were put there.
string updates = Path.Combine(Path.GetTempPath(), "ralnetec-updates");
app.MapGet("/updates/{name}", (string name) => File.Exists(Path.Combine(updates, name))
    ? Results.File(Path.Combine(updates, name), name.EndsWith(".json") ? "application/json" : "application/octet-stream")
    : Results.NotFound());

app.Run();

// Takes the rows of an authorized upload from a supported app version and counts them.
IResult Sync(HttpRequest request, JsonObject body, string key, ConcurrentQueue<JsonNode?> store)
{
    string authorization = request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Token ") || !tokens.ContainsKey(authorization["Token ".Length..]))
    {
        return Results.Json(new { detail = "Invalid token." }, statusCode: 401);
    }
    if (minimumAppVersion != null && IsOlder((string?)body["app_version"] ?? "", minimumAppVersion))
    {
        return FieldError("app_version", $"RalneTec {minimumAppVersion} or later is required.");
    }
    JsonArray rows = body[key] as JsonArray ?? [];
    foreach (JsonNode? row in rows)
    {
        store.Enqueue(row?.DeepClone());
    }
    return Results.Ok(new { accepted = rows.Count, minimum_app_version = minimumAppVersion });
}

// A 400 in the shape the app decodes: sub_errors, keyed by field, each with a base_error.
static IResult FieldError(string field, string message) =>
    Results.BadRequest(new { sub_errors = new Dictionary<string, object> { [field] = new { base_error = message } } });

// Compares dotted versions numerically, part by part; a missing part counts as 0.
static bool IsOlder(string version, string minimum)
{
    int[] Parts(string text) => text.Split('.').Select(part => int.TryParse(part, out int number) ? number : 0).ToArray();
    int[] left = Parts(version), right = Parts(minimum);
    for (int index = 0; index < Math.Max(left.Length, right.Length); index++)
    {
        int a = index < left.Length ? left[index] : 0, b = index < right.Length ? right[index] : 0;
        if (a != b)
        {
            return a < b;
        }
    }
    return false;
}
