using System.Net.Http.Headers;
using System.Text;

namespace ObroTro
{
    /// <summary>
    /// A collection of web service clients.
    /// An instance of this class initializes an HTTPClient to allow HTTP
    /// API requests to be performed in an efficient manner during the application's
    /// execution lifetime. Each operation uses the same HTTP client connection pool
    /// due to the management provided by the .NET library.
    /// </summary>
    public class WebAPIClient
    {
        /// <summary>
        /// The underlying HTTP client to use for HTTP REST API requests. This is managed by the
        /// engine for scalability and efficiency. This client has no timeout, so timeouts must
        /// be managed by the calling code, e.g. a cancellation token source.
        /// </summary>
        private readonly HttpClient m_Client;
        const int DEFAULT_TIMEOUT_SECONDS = 5;
        /// <summary>
        /// Infinite client timeout, so each request's own timeoutSeconds, applied through a
        /// CancellationTokenSource, is the only limit.
        /// </summary>
        readonly TimeSpan ApiTimeout = Timeout.InfiniteTimeSpan;

        /// <summary>
        /// Construct the API client
        /// </summary>
        public WebAPIClient()
        {
            m_Client = new HttpClient
            {
                Timeout = ApiTimeout
            };
        }

        /// <summary>
        /// Cancels every in-flight request on this shared client, not just one; their awaits end in
        /// an OperationCanceledException.
        /// </summary>
        public void CancelPendingRequests()
        {
            this.m_Client.CancelPendingRequests();
        }

        public async Task<string> Delete(string url, BasicAuthCredentials? credentials, int timeoutSeconds = DEFAULT_TIMEOUT_SECONDS)
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, url);
            if (credentials != null)
            {
                // Basic scheme: "user:password" as UTF-8 in Base64, so user "a" with password "b"
                // gives "YTpi". The same block appears in every request method.
                var creds = credentials.UserName + ":" + credentials.Password;
                creds = Convert.ToBase64String(Encoding.UTF8.GetBytes(creds));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", creds);
            }

            // get the request
            return await SendApiRequestGetString(request, timeoutSeconds);
        }
        public async Task<string> GetString(string url, BasicAuthCredentials? credentials = null, int timeoutSeconds = DEFAULT_TIMEOUT_SECONDS)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (credentials != null)
            {
                var creds = credentials.UserName + ":" + credentials.Password;
                creds = Convert.ToBase64String(Encoding.UTF8.GetBytes(creds));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", creds);
            }

            // get the request
            return await SendApiRequestGetString(request, timeoutSeconds);
        }

        /// <summary>
        /// POST a string body to a URL and read the string response back
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="contentType"></param>
        /// <param name="credentials">if specified, the optional credentials will be used for basic authentication</param>
        /// <param name="timeoutSeconds"></param>
        /// <returns></returns>
        public async Task<string> PostString(string url, string data, string contentType, BasicAuthCredentials? credentials = null, int timeoutSeconds = DEFAULT_TIMEOUT_SECONDS)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            if (credentials != null)
            {
                var creds = credentials.UserName + ":" + credentials.Password;
                creds = Convert.ToBase64String(Encoding.UTF8.GetBytes(creds));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", creds);
            }
            // StringContent sets Content-Type to contentType with a utf-8 charset parameter.
            var content = new StringContent(data, Encoding.UTF8, contentType);
            request.Content = content;

            return await SendApiRequestGetString(request, timeoutSeconds);
        }

        /// <summary>
        /// GET a URL and read the array of bytes from the response
        /// </summary>
        /// <param name="url"></param>
        /// <param name="credentials"></param>
        /// <param name="timeoutSeconds"></param>
        /// <returns></returns>
        public async Task<byte[]> GetByteArray(string url, BasicAuthCredentials credentials, int timeoutSeconds = DEFAULT_TIMEOUT_SECONDS)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (credentials != null)
            {
                var creds = credentials.UserName + ":" + credentials.Password;
                creds = Convert.ToBase64String(Encoding.UTF8.GetBytes(creds));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", creds);
            }

            return await SendApiRequestGetByteArray(request, timeoutSeconds);
        }

        public async Task<string> PostByteArray(string url, byte[] data, BasicAuthCredentials? credentials, int timeoutSeconds = DEFAULT_TIMEOUT_SECONDS)
        {
            return await SendByteArray(HttpMethod.Post, url, data, credentials, timeoutSeconds);
        }

        private async Task<string> SendByteArray(HttpMethod httpMethod, string url, byte[]? data = null, BasicAuthCredentials? credentials = null, int timeoutSeconds = DEFAULT_TIMEOUT_SECONDS)
        {
            var request = new HttpRequestMessage(httpMethod, url);
            if (credentials != null)
            {
                var creds = credentials.UserName + ":" + credentials.Password;
                creds = Convert.ToBase64String(Encoding.UTF8.GetBytes(creds));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", creds);
            }

            // With null data the request is sent with no body.
            if (data != null)
            {
                var content = new ByteArrayContent(data);
                request.Content = content;
            }

            return await SendApiRequestGetString(request, timeoutSeconds);
        }

        private async Task<string> SendApiRequestGetString(HttpRequestMessage request, int timeoutSeconds)
        {
            string result = "";
            // A timeoutSeconds of 0 cancels the request at once, and a negative value makes
            // CancelAfter throw ArgumentOutOfRangeException.
            using (var cts = new CancellationTokenSource())
            {
                // have a request timeout in case the client is not making a timeout themselves
                cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                // SendAsync buffers the whole response body by default, so the timer bounds both
                // headers and body; on expiry it throws TaskCanceledException.
                using (HttpResponseMessage response = await m_Client.SendAsync(request, cts.Token))
                {
                    int statusCode = (int)response.StatusCode;

                    // check for content, which doesn't exist for some responses
                    if (response.Content != null)
                    {
                        // The body is read before the status check so a failure message can carry
                        // the server's error text.
                        result = await response.Content.ReadAsStringAsync();
                    }

                    // A common API error is unauthorized token key, which can be refreshed by the calling code. Always
                    // throw an exception on failure so the calling code can always use try/catch semantics regardless of
                    // what context exceptions may occur.
                    if ((statusCode < 200) || (statusCode > 299))
                    {
                        // Any status outside 200 to 299 throws; a 204 with no body returns "" as a
                        // success.
                        throw new Exception($"API Request failed with status code {response.StatusCode}\r\n{result}");
                    }
                }
            }

            // Only reached for a 2xx status.
            return result;
        }

        private async Task<byte[]> SendApiRequestGetByteArray(HttpRequestMessage request, int timeoutSeconds)
        {
            byte[] result = Array.Empty<byte>();
            using (var cts = new CancellationTokenSource())
            {
                // have a request timeout in case the client is not making a timeout themselves
                cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                // Same timeout rules as the string variant; the body is returned as raw bytes,
                // empty when the response has none.
                using (HttpResponseMessage response = await m_Client.SendAsync(request, cts.Token))
                {
                    int statusCode = (int)response.StatusCode;

                    // check for content, which doesn't exist for some responses
                    if (response.Content != null)
                    {
                        result = await response.Content.ReadAsByteArrayAsync();
                    }

                    // A common API error is unauthorized token key, which can be refreshed by the calling code. Always
                    // throw an exception on failure so the calling code can always use try/catch semantics regardless of
                    // what context exceptions may occur.
                    if ((statusCode < 200) || (statusCode > 299))
                    {
                        throw new Exception($"API Request failed with status code {response.StatusCode}\r\n{result}");
                    }
                }
            }

            return result;
        }
    }
}
