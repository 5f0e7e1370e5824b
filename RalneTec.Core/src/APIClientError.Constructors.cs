namespace RalneTec.Core;

public abstract partial class APIClientError
{
    public sealed partial class InvalidURL
    {
        /// <summary>A URL that could not be built or parsed from <paramref name="raw"/>.</summary>
        public InvalidURL(string raw)
            : base("Invalid URL: " + raw)
        {
            this.Raw = raw;
        }
    }

    public sealed partial class HttpError
    {
        /// <summary>A non-2xx answer, with the body the server sent.</summary>
        public HttpError(int statusCode, string body)
            : base("HTTP " + statusCode + ": " + body)
        {
            this.StatusCode = statusCode;
            this.Body = body;
        }
    }
}
