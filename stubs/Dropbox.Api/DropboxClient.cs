/*
 * Stand-in for the client of the Dropbox.Api package (namespace Dropbox.Api), which is not served here: only the
 * members that Clouds/Dropbox/DropboxDriver.cs calls. Real Dropbox API v2 over HttpClient: RPC routes on
 * api.dropboxapi.com (POST JSON), content routes on content.dropboxapi.com (argument in the Dropbox-API-Arg header),
 * Bearer auth; a client made from a refresh token gets its access token from oauth2/token when it has none or the
 * server refuses it. 401 raises AuthException, 403 AccessException, 409 the route's ApiException where it has one;
 * 429 and 5xx are retried MaxRetriesOnError times. TALLATEC_CLOUD_ENDPOINT, when set, replaces every Dropbox host.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Dropbox.Api.Users;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api
{
    public class DropboxClientConfig
    {
        public DropboxClientConfig(string userAgent)
        {
            UserAgent = userAgent;
        }

        public string UserAgent { get; }

        public int MaxRetriesOnError { get; set; } = 4;
    }

    public class DropboxClient
    {
        internal const string ApiHost = "https://api.dropboxapi.com/";
        private const string ContentHost = "https://content.dropboxapi.com/";

        private static readonly HttpClient Http = new HttpClient();
        // Header values must be ASCII, so non-ASCII characters of the argument go as \u escapes.
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
        };

        private readonly DropboxClientConfig _config;
        private readonly string _refreshToken;
        private readonly string _appKey;
        private string _accessToken;

        public DropboxClient(string oauth2AccessToken, DropboxClientConfig config)
        {
            _accessToken = oauth2AccessToken;
            _config = config ?? new DropboxClientConfig(null);
            Files = new FilesRoutes(this);
            Users = new UsersRoutes(this);
        }

        public DropboxClient(string oauth2RefreshToken, string appKey, DropboxClientConfig config) : this(null, config)
        {
            _refreshToken = oauth2RefreshToken;
            _appKey = appKey;
        }

        public FilesRoutes Files { get; }

        public UsersRoutes Users { get; }

        /// <summary>The real host, or TALLATEC_CLOUD_ENDPOINT when it is set.</summary>
        internal static string Host(string realHost)
        {
            var endpoint = Environment.GetEnvironmentVariable("TALLATEC_CLOUD_ENDPOINT");
            return string.IsNullOrEmpty(endpoint) ? realHost : endpoint.TrimEnd('/') + "/";
        }

        internal async Task<JObject> RpcAsync(string route, object arg, Func<JObject, Exception> routeError = null)
        {
            var body = Encoding.UTF8.GetBytes(arg == null ? "null" : JsonConvert.SerializeObject(arg, Json));
            using (var response = await SendAsync(Host(ApiHost) + route, body, "application/json", null, routeError))
            {
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        internal Task<HttpResponseMessage> ContentAsync(string route, object arg, byte[] body)
        {
            return SendAsync(Host(ContentHost) + route, body ?? new byte[0], "application/octet-stream",
                JsonConvert.SerializeObject(arg, Json), null);
        }

        private async Task<HttpResponseMessage> SendAsync(string url, byte[] body, string contentType, string apiArg,
            Func<JObject, Exception> routeError)
        {
            var refreshed = false;
            for (var attempt = 0; ; attempt++)
            {
                if (_accessToken == null && _refreshToken != null)
                {
                    await RefreshAsync();
                    refreshed = true;
                }

                var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(body) };
                request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
                request.Headers.UserAgent.TryParseAdd(_config.UserAgent);
                if (apiArg != null)
                {
                    request.Headers.Add("Dropbox-API-Arg", apiArg);
                }

                var response = await Http.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }

                var status = (int) response.StatusCode;
                var text = await response.Content.ReadAsStringAsync();
                response.Dispose();

                if (status == 401 && _refreshToken != null && !refreshed)
                {
                    _accessToken = null;
                    continue;
                }

                if (status == 401)
                {
                    throw new AuthException(text);
                }

                if (status == 403)
                {
                    throw new AccessException(text);
                }

                if (status == 409 && routeError != null)
                {
                    throw routeError(JObject.Parse(text));
                }

                if ((status == 429 || status >= 500) && attempt < _config.MaxRetriesOnError)
                {
                    await Task.Delay(500 * (attempt + 1));
                    continue;
                }

                throw new HttpRequestException($"{status} {url}: {text}");
            }
        }

        private async Task RefreshAsync()
        {
            var token = await RequestTokenAsync(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", _refreshToken },
                { "client_id", _appKey },
            });
            _accessToken = (string) token["access_token"];
        }

        /// <summary>POSTs a grant to oauth2/token; a refused grant (400 or 401) raises AuthException.</summary>
        internal static async Task<JObject> RequestTokenAsync(Dictionary<string, string> form)
        {
            using (var response = await Http.PostAsync(Host(ApiHost) + "oauth2/token", new FormUrlEncodedContent(form)))
            {
                var text = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new AuthException(text);
                }

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"{(int) response.StatusCode} oauth2/token: {text}");
                }

                return JObject.Parse(text);
            }
        }
    }

    /// <summary>The access token was refused (HTTP 401), or a grant at oauth2/token was.</summary>
    public class AuthException : Exception
    {
        internal AuthException(string message) : base(message)
        {
        }
    }

    /// <summary>The app may not do this (HTTP 403).</summary>
    public class AccessException : Exception
    {
        internal AccessException(string message) : base(message)
        {
        }
    }

    /// <summary>A route's own error (HTTP 409), read from the answer's "error".</summary>
    public class ApiException<TError> : Exception
    {
        internal ApiException(TError errorResponse, string errorSummary) : base(errorSummary)
        {
            ErrorResponse = errorResponse;
        }

        public TError ErrorResponse { get; }
    }
}
