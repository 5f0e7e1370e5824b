/*
 * Exception types for APIClient failures: unusable URLs, HTTP error statuses with their body text,
 * and non-HTTP responses, all under one abstract base.
 */
namespace RalneTec.Core;

/// <summary>Failures raised by <see cref="APIClient"/>.</summary>
public abstract partial class APIClientError : Exception
{
    /// <summary>
    /// Private, so only the nested types can derive from this base.
    /// </summary>
    private APIClientError(string message)
        : base(message)
    {
    }

    public sealed partial class InvalidURL : APIClientError
    {
        public string Raw { get; }
    }

    public sealed class NotAnHTTPResponse : APIClientError
    {
        public NotAnHTTPResponse()
            : base("Response was not an HTTP response")
        {
        }
    }

    public sealed partial class HttpError : APIClientError
    {
        public int StatusCode { get; }

        public string Body { get; }
    }
}
