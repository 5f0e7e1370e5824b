/*
 * Sends JSON requests to the backend and returns decoded replies. Get and Post encode any body
 * with the ISO-8601 encoder and call Send, which builds the address with EndpointURL, adds the
 * headers, reads the whole reply and throws HttpError for a failing status. FromEnvironment
 * chooses the base URL, and Token can change between calls.
 */
namespace RalneTec.Core;

using System.Net.Http.Headers;
using System.Text;

/// <summary>The backend the desktop client talks to.</summary>
public sealed class APIClient
{
    // These punctuation characters stay literal in a single path segment.
    private const string PathCharactersKeptAsIs = "-._~!$&'()*+,;=:@";

    /// <summary>
    /// Every instance built without its own HttpClient uses this one, so they all share one
    /// connection pool.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new();

    private readonly HttpClient httpClient;

    public APIClient(Uri baseURL, HttpClient? httpClient = null)
    {
        this.BaseURL = baseURL;
        this.httpClient = httpClient ?? SharedHttpClient;
    }

    /// <summary>Backend base URL; a trailing slash is stripped before any request.</summary>
    public Uri BaseURL { get; }

    /// <summary>Session token; sent as <c>Authorization: Token &lt;token&gt;</c>.</summary>
    public string? Token { get; set; }

    /// <summary>Builds a client from BACKEND_URL, falling back to the app configuration.</summary>
    public static APIClient FromEnvironment(IReadOnlyDictionary<string, string>? environment = null)
    {
        // When a dictionary is passed, the process environment is not read at all.
        var raw = environment is null
            ? Environment.GetEnvironmentVariable("BACKEND_URL")
            : environment.GetValueOrDefault("BACKEND_URL");
        // An empty value falls back to the configured URL just like a missing one.
        var resolved = string.IsNullOrEmpty(raw) ? AppConfig.Current.BackendURLString : raw;
        // Relative strings fail to parse, and absolute URIs without a host are rejected too.
        if (!Uri.TryCreate(resolved, UriKind.Absolute, out var url) || string.IsNullOrEmpty(url.Host))
        {
            throw new APIClientError.InvalidURL(resolved);
        }

        return new APIClient(url);
    }

    // MARK: Requests

    public async Task<TResponse> Get<TResponse>(
        string path,
        IReadOnlyDictionary<string, string>? query = null)
    {
        var data = await Send(HttpMethod.Get, path, query, null).ConfigureAwait(false);
        return JSONCoding.Iso8601Decoder.Decode<TResponse>(data);
    }

    public async Task<TResponse> Post<TBody, TResponse>(string path, TBody body)
    {
        var data = await Send(HttpMethod.Post, path, null, JSONCoding.Iso8601Encoder.Encode(body))
            .ConfigureAwait(false);
        return JSONCoding.Iso8601Decoder.Decode<TResponse>(data);
    }

    public async Task Post<TBody>(string path, TBody body)
    {
        await Send(HttpMethod.Post, path, null, JSONCoding.Iso8601Encoder.Encode(body)).ConfigureAwait(false);
    }

    private async Task<byte[]> Send(
        HttpMethod method,
        string path,
        IReadOnlyDictionary<string, string>? query,
        byte[]? body)
    {
        using var request = new HttpRequestMessage(method, EndpointURL(path, query));
        request.Headers.TryAddWithoutValidation("Accept", "application/json");
        request.Headers.TryAddWithoutValidation(
            "User-Agent",
            "RalneTec/" + AppConfig.AppVersion + " (Windows)");
        // Token is read per request, so setting it affects the next call without rebuilding the
        // client.
        if (Token is { } token)
        {
            request.Headers.TryAddWithoutValidation("Authorization", "Token " + token);
        }

        if (body is not null)
        {
            request.Content = new ByteArrayContent(body);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        }

        using var response = await this.httpClient.SendAsync(request).ConfigureAwait(false);
        // The body is read before the status check so that a failing reply can carry its text in
        // the error.
        var data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

        var status = (int)response.StatusCode;
        // Only 200–299 pass. For example, a 404 throws HttpError(404, body text), and a body that
        // is not valid UTF-8 is reported as an empty string.
        if (status < 200 || status >= 300)
        {
            throw new APIClientError.HttpError(status, Utf8OrEmpty(data));
        }

        return data;
    }

    // MARK: URLs

    private Uri EndpointURL(string path, IReadOnlyDictionary<string, string>? query)
    {
        var normalized = path.TrimEnd('/').TrimStart('/');
        // GetLeftPart drops any query or fragment on the base URL before the path is appended.
        var sb = new StringBuilder(this.BaseURL.GetLeftPart(UriPartial.Path).TrimEnd('/'));
        if (normalized.Length > 0)
        {
            // Each segment is escaped on its own, so slashes in the path stay separators, and a
            // doubled slash leaves an empty segment.
            var segments = normalized.Split('/').Select(EscapePathSegment);
            sb.Append('/').Append(string.Join("/", segments));
        }

        // Server mounts carry a trailing slash; only preserve a path that explicitly ends with one.
        if (path.EndsWith('/'))
        {
            sb.Append('/');
        }

        if (query is { Count: > 0 })
        {
            // Keys are sorted ordinally so that the same dictionary always yields the same query
            // string.
            var parts = query
                .OrderBy(static item => item.Key, StringComparer.Ordinal)
                .Select(item => Uri.EscapeDataString(item.Key) + "=" + Uri.EscapeDataString(item.Value));
            sb.Append('?').Append(string.Join("&", parts));
        }

        if (!Uri.TryCreate(sb.ToString(), UriKind.Absolute, out var url))
        {
            // The error carries the caller's path, not the assembled URL.
            throw new APIClientError.InvalidURL(path);
        }

        return url;
    }

    /// <summary>
    /// Percent-encodes, in uppercase hex, each UTF-8 byte that is not an ASCII letter, digit or
    /// kept character. For example, é becomes %C3%A9.
    /// </summary>
    private static string EscapePathSegment(string segment)
    {
        var sb = new StringBuilder();
        foreach (var b in Encoding.UTF8.GetBytes(segment))
        {
            var character = (char)b;
            if (b < 0x80
                && (char.IsAsciiLetterOrDigit(character) || PathCharactersKeptAsIs.Contains(character)))
            {
                sb.Append(character);
            }
            else
            {
                sb.Append('%').Append(b.ToString("X2"));
            }
        }

        return sb.ToString();
    }

    // A strict UTF-8 decoder (no replacement, no BOM) so a non-UTF-8 error body
    // yields "" instead of a replacement-mangled string.
    private static readonly UTF8Encoding StrictUTF8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    private static string Utf8OrEmpty(byte[] data)
    {
        try
        {
            return StrictUTF8.GetString(data);
        }
        catch (DecoderFallbackException)
        {
            return "";
        }
    }
}
