/*
 * Runs WebAPIClient against a local HttpListener that echoes each request as its method,
 * Authorization header and body, joined by spaces. xUnit builds a new instance for each test, so
 * each test starts the listener in the constructor. Dispose closes it, which makes GetContextAsync
 * throw and ends Serve. Requests to /fail get status 500, and requests to /slow wait before
 * answering.
 */
using ObroTro;
using System.Net;
using System.Text;

/// <summary>
/// WebAPIClient against an HttpListener on 127.0.0.1 that answers with the method, the
/// Authorization header and the body it got.
/// </summary>
public class WebAPIClientTests : IDisposable
{
    /// <summary>
    /// Each test instance binds this same prefix, which works because tests don't run in parallel.
    /// </summary>
    const string Url = "http://127.0.0.1:18095/";
    readonly HttpListener m_Listener = new HttpListener();

    public WebAPIClientTests()
    {
        m_Listener.Prefixes.Add(Url);
        m_Listener.Start();
        _ = Serve();
    }

    public void Dispose()
    {
        m_Listener.Close();
    }

    async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await m_Listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            var request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            if (request.Url!.AbsolutePath == "/slow")
            {
                await Task.Delay(3000);
            }
            context.Response.StatusCode = request.Url.AbsolutePath == "/fail" ? 500 : 200;
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes($"{request.HttpMethod} {request.Headers["Authorization"]} {body}"));
            context.Response.Close();
        }
    }

    [Fact]
    public async Task SendsEachMethodWithBasicAuth()
    {
        var client = new WebAPIClient();
        var credentials = BasicAuthCredentials.Create("a", "b");
        Assert.Equal("GET Basic YTpi ", await client.GetString(Url, credentials));
        // PostString gets no credentials, so the header slot is empty and two spaces separate the
        // method from the body.
        Assert.Equal("POST  data", await client.PostString(Url, "data", "text/plain"));
        Assert.Equal("DELETE Basic YTpi ", await client.Delete(Url, credentials));
        Assert.Equal("POST Basic YTpi bytes", await client.PostByteArray(Url, Encoding.UTF8.GetBytes("bytes"), credentials));
        Assert.Equal(Encoding.UTF8.GetBytes("GET Basic YTpi "), await client.GetByteArray(Url, credentials));
    }

    [Fact]
    public async Task FailureStatusThrowsWithBodyAndTimeoutCancels()
    {
        var client = new WebAPIClient();
        // A 500 throws exactly Exception, whose message holds the status name and the echoed body.
        var failure = await Assert.ThrowsAsync<Exception>(() => client.GetString(Url + "fail"));
        Assert.Contains("InternalServerError", failure.Message);
        Assert.Contains("GET", failure.Message);

        // With a timeout argument of 1, the call ends before the /slow delay is over;
        // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.GetString(Url + "slow", null, 1));
    }
}
