/*
 * Stand-in for the client of the WebDav.Client package (namespace WebDav), which is not served here: only the
 * members that Clouds/WebDAV/WebDavDriver.cs calls. Real WebDAV over HttpClient: PUT, DELETE, MKCOL, GET and
 * PROPFIND (Depth 0 for ResourceOnly, else 1), with Basic credentials sent up front when PreAuthenticate is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WebDav
{
    public class WebDavClientParams
    {
        public Uri BaseAddress { get; set; }

        public ICredentials Credentials { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public bool PreAuthenticate { get; set; }

        public TimeSpan? Timeout { get; set; }
    }

    public static class ApplyTo
    {
        public enum Propfind
        {
            ResourceAndChildren,
            ResourceOnly
        }
    }

    public class PropfindParameters
    {
        public ApplyTo.Propfind ApplyTo { get; set; }
    }

    public class WebDavClient
    {
        private static readonly XNamespace Dav = "DAV:";

        private readonly HttpClient _http;

        public WebDavClient(WebDavClientParams @params)
        {
            var handler = new HttpClientHandler { UseDefaultCredentials = @params.UseDefaultCredentials };
            var credential = @params.Credentials?.GetCredential(@params.BaseAddress, "Basic");
            if (!@params.PreAuthenticate || credential == null)
            {
                handler.Credentials = @params.Credentials;
            }
            _http = new HttpClient(handler) { BaseAddress = @params.BaseAddress };
            if (@params.Timeout != null)
            {
                _http.Timeout = @params.Timeout.Value;
            }
            if (@params.PreAuthenticate && credential != null)
            {
                // Basic, with the first request rather than after a 401 challenge.
                var token = Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password);
                _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(token));
            }
        }

        public Task<WebDavResponse> PutFile(Uri requestUri, Stream stream, string contentType)
        {
            var content = new StreamContent(stream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            return Send(new HttpRequestMessage(HttpMethod.Put, requestUri) { Content = content });
        }

        public Task<WebDavResponse> Delete(Uri requestUri)
        {
            return Send(new HttpRequestMessage(HttpMethod.Delete, requestUri));
        }

        public Task<WebDavResponse> Mkcol(Uri requestUri)
        {
            return Send(new HttpRequestMessage(new HttpMethod("MKCOL"), requestUri));
        }

        private async Task<WebDavResponse> Send(HttpRequestMessage request)
        {
            using (var response = await _http.SendAsync(request).ConfigureAwait(false))
            {
                return new WebDavResponse((int) response.StatusCode, response.ReasonPhrase);
            }
        }

        public async Task<WebDavStreamResponse> GetRawFile(Uri requestUri)
        {
            // The body is read in full before this returns, so the stream outlives the response.
            var response = await _http.GetAsync(requestUri).ConfigureAwait(false);
            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            return new WebDavStreamResponse((int) response.StatusCode, response.ReasonPhrase, stream);
        }

        public Task<PropfindResponse> Propfind(Uri requestUri)
        {
            return Propfind(requestUri, new PropfindParameters());
        }

        public async Task<PropfindResponse> Propfind(Uri requestUri, PropfindParameters parameters)
        {
            var request = new HttpRequestMessage(new HttpMethod("PROPFIND"), requestUri)
            {
                Content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\"><D:allprop/></D:propfind>", Encoding.UTF8, "application/xml")
            };
            request.Headers.Add("Depth", parameters.ApplyTo == ApplyTo.Propfind.ResourceOnly ? "0" : "1");
            using (var response = await _http.SendAsync(request).ConfigureAwait(false))
            {
                var resources = new List<WebDavResource>();
                if (response.IsSuccessStatusCode)
                {
                    var xml = XDocument.Load(await response.Content.ReadAsStreamAsync().ConfigureAwait(false));
                    foreach (var item in xml.Descendants(Dav + "response"))
                    {
                        // Only the properties of the propstat whose status is 200 hold values.
                        var props = item.Elements(Dav + "propstat")
                            .Where(p => ((string) p.Element(Dav + "status") ?? "").Contains(" 200 "))
                            .Elements(Dav + "prop").Elements().ToList();
                        var etag = (string) props.FirstOrDefault(p => p.Name == Dav + "getetag");
                        var modified = (string) props.FirstOrDefault(p => p.Name == Dav + "getlastmodified");
                        DateTime date;
                        resources.Add(new WebDavResource(Uri.UnescapeDataString((string) item.Element(Dav + "href") ?? ""), etag,
                            DateTime.TryParse(modified, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date) ? date : null));
                    }
                }
                return new PropfindResponse((int) response.StatusCode, response.ReasonPhrase, resources);
            }
        }
    }
}
