/*
 * Stand-in for the request builders of the Microsoft Graph .NET SDK v4 (package Microsoft.Graph), with only the
 * members the OneDrive driver calls. Each request is a real Graph v1.0 REST call over HttpClient, to
 * https://graph.microsoft.com/v1.0, or to <TALLATEC_CLOUD_ENDPOINT>v1.0 when that environment variable is set.
 * A response that is not a success raises a ServiceException with its status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> _authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            _authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return _authenticate(request);
        }
    }

    public class ServiceException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        internal ServiceException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }

    public class GraphServiceClient
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly string _baseUrl;
        private readonly IAuthenticationProvider _authenticationProvider;

        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            _baseUrl = (Environment.GetEnvironmentVariable("TALLATEC_CLOUD_ENDPOINT") ?? "https://graph.microsoft.com/") + "v1.0";
            _authenticationProvider = authenticationProvider;
        }

        public UserRequestBuilder Me => new UserRequestBuilder(_baseUrl + "/me", this);

        /// <summary>Sends the request, signed by the client's provider unless client is null (an upload URL).</summary>
        internal static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, GraphServiceClient client)
        {
            if (client != null)
            {
                await client._authenticationProvider.AuthenticateRequestAsync(request);
            }

            var response = await Http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                throw new ServiceException(response.StatusCode, await response.Content.ReadAsStringAsync());
            }

            return response;
        }
    }

    public class BaseRequestBuilder
    {
        protected readonly string Url;
        protected readonly GraphServiceClient Client;

        internal BaseRequestBuilder(string url, GraphServiceClient client)
        {
            Url = url;
            Client = client;
        }
    }

    public class RequestBuilder<T> : BaseRequestBuilder
    {
        private readonly JObject _body;

        internal RequestBuilder(string url, GraphServiceClient client, JObject body = null) : base(url, client)
        {
            _body = body;
        }

        public GraphRequest<T> Request()
        {
            return new GraphRequest<T>(Url, Client, _body);
        }
    }

    public class UserRequestBuilder : RequestBuilder<User>
    {
        internal UserRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public DriveRequestBuilder Drive => new DriveRequestBuilder(Url + "/drive", Client);
    }

    public class DriveRequestBuilder : BaseRequestBuilder
    {
        internal DriveRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public DriveSpecialCollectionRequestBuilder Special => new DriveSpecialCollectionRequestBuilder(Url + "/special", Client);
    }

    public class DriveSpecialCollectionRequestBuilder : BaseRequestBuilder
    {
        internal DriveSpecialCollectionRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public DriveItemRequestBuilder AppRoot => new DriveItemRequestBuilder(Url + "/approot", Client);
    }

    public class DriveItemRequestBuilder : RequestBuilder<DriveItem>
    {
        internal DriveItemRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        /// <summary>The item at a path under this one: {item}:/{path}:</summary>
        public DriveItemRequestBuilder ItemWithPath(string path)
        {
            return new DriveItemRequestBuilder(Url + ":/" + Uri.EscapeDataString(path).Replace("%2F", "/") + ":", Client);
        }

        public RequestBuilder<List<DriveItem>> Children => new RequestBuilder<List<DriveItem>>(Url + "/children", Client);

        public RequestBuilder<Stream> Content => new RequestBuilder<Stream>(Url + "/content", Client);

        public RequestBuilder<UploadSession> CreateUploadSession(DriveItemUploadableProperties item)
        {
            var properties = JObject.FromObject(item.AdditionalData ?? new Dictionary<string, object>());
            if (item.ODataType != null)
            {
                properties["@odata.type"] = item.ODataType;
            }

            return new RequestBuilder<UploadSession>(Url + "/createUploadSession", Client, new JObject { ["item"] = properties });
        }
    }

    public class GraphRequest<T>
    {
        private readonly string _url;
        private readonly GraphServiceClient _client;
        private readonly JObject _body;
        private string _select;

        internal GraphRequest(string url, GraphServiceClient client, JObject body)
        {
            _url = url;
            _client = client;
            _body = body;
        }

        public GraphRequest<T> Select(string value)
        {
            _select = value;
            return this;
        }

        public async Task<T> GetAsync()
        {
            var response = await SendAsync(HttpMethod.Get);
            if (typeof(T) == typeof(Stream))
            {
                return (T) (object) await response.Content.ReadAsStreamAsync();
            }

            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            // A collection comes as {"value": [...]}; only its first page is read.
            return (typeof(T) == typeof(List<DriveItem>) ? json["value"] : json).ToObject<T>();
        }

        public async Task<T> PostAsync()
        {
            var response = await SendAsync(HttpMethod.Post);
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        public Task DeleteAsync()
        {
            return SendAsync(HttpMethod.Delete);
        }

        private Task<HttpResponseMessage> SendAsync(HttpMethod method)
        {
            var request = new HttpRequestMessage(method, _select == null ? _url : _url + "?$select=" + _select);
            if (_body != null)
            {
                request.Content = new StringContent(_body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            }

            return GraphServiceClient.SendAsync(request, _client);
        }
    }

    /// <summary>
    /// Sends a stream to an upload session's URL in slices of 5 MiB (a multiple of 320 KiB, as Graph asks), each a PUT
    /// with its Content-Range and no Authorization header. The service answers 202 until the last slice, then the item.
    /// </summary>
    public class LargeFileUploadTask<T>
    {
        private const int SLICE_SIZE = 16 * 320 * 1024;

        private readonly UploadSession _session;
        private readonly Stream _stream;

        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream)
        {
            _session = uploadSession;
            _stream = uploadStream;
        }

        public async Task<UploadResult<T>> UploadAsync()
        {
            var buffer = new byte[SLICE_SIZE];
            long length = _stream.Length, position = 0;
            while (position < length)
            {
                var count = await _stream.ReadAsync(buffer, 0, (int) Math.Min(SLICE_SIZE, length - position));
                var request = new HttpRequestMessage(HttpMethod.Put, _session.UploadUrl) { Content = new ByteArrayContent(buffer, 0, count) };
                request.Content.Headers.ContentRange = new ContentRangeHeaderValue(position, position + count - 1, length);

                var response = await GraphServiceClient.SendAsync(request, null);
                position += count;
                if (response.StatusCode != HttpStatusCode.Accepted)
                {
                    return new UploadResult<T> { ItemResponse = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync()) };
                }
            }

            return new UploadResult<T>();
        }
    }
}
