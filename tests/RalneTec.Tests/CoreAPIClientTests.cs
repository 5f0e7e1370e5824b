using System.Net;
using System.Text;
using RalneTec.Core;

namespace RalneTec.Tests;

public class CoreAPIClientTests
{
    /// Answers every request with a fixed status and body, keeping the request it saw.
    private sealed class CoreRecordingHandler(HttpStatusCode status, string body) : HttpMessageHandler
    {
        public HttpRequestMessage? Request { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8) });
        }
    }

    [Fact]
    public async Task GetBuildsEscapedSortedURLAndDecodesTheAnswer()
    {
        var handler = new CoreRecordingHandler(HttpStatusCode.OK, "{\"accepted\":3}");
        var client = new APIClient(new Uri("https://backend.test/base/?ignored=1"), new HttpClient(handler)) { Token = "abc" };

        var answer = await client.Get<Dictionary<string, int>>("/api/a b/é%?/",
            new Dictionary<string, string> { ["z"] = "1 2", ["a"] = "x&y=" });

        Assert.Equal("https://backend.test/base/api/a%20b/%C3%A9%25%3F/?a=x%26y%3D&z=1%202", handler.Request!.RequestUri!.AbsoluteUri);
        Assert.Equal("Token abc", handler.Request.Headers.Authorization?.ToString());
        Assert.Equal(3, answer["accepted"]);
    }

    [Fact]
    public async Task NonSuccessStatusAndBadBaseURLRaiseTheirErrors()
    {
        var client = new APIClient(new Uri("https://backend.test"), new HttpClient(new CoreRecordingHandler(HttpStatusCode.BadRequest, "{\"base_error\":\"nope\"}")));

        var error = await Assert.ThrowsAsync<APIClientError.HttpError>(() => client.Post("api/report_error/", new { name = "x" }));

        Assert.Equal((400, "{\"base_error\":\"nope\"}"), (error.StatusCode, error.Body));
        var invalid = Assert.Throws<APIClientError.InvalidURL>(() => APIClient.FromEnvironment(new Dictionary<string, string> { ["BACKEND_URL"] = "not a url" }));
        Assert.Equal("not a url", invalid.Raw);
    }
}
