/*
 * Stand-in for the results of the WebDav.Client package (namespace WebDav), which is not served here: only the
 * members that Clouds/WebDAV/WebDavDriver.cs reads. WebDavClient fills them from the server's answers.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WebDav
{
    public class WebDavResponse
    {
        public WebDavResponse(int statusCode, string description)
        {
            StatusCode = statusCode;
            Description = description;
        }

        public int StatusCode { get; }

        public string Description { get; }

        public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;

        public override string ToString()
        {
            return $"WebDAV response - StatusCode: {StatusCode}, Description: {Description}";
        }
    }

    public class PropfindResponse : WebDavResponse
    {
        public PropfindResponse(int statusCode, string description, IReadOnlyCollection<WebDavResource> resources) : base(statusCode, description)
        {
            Resources = resources;
        }

        public IReadOnlyCollection<WebDavResource> Resources { get; }
    }

    public class WebDavStreamResponse : WebDavResponse
    {
        public WebDavStreamResponse(int statusCode, string description, Stream stream) : base(statusCode, description)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }

    public class WebDavResource
    {
        public WebDavResource(string uri, string etag, DateTime? lastModifiedDate)
        {
            Uri = uri;
            ETag = etag;
            LastModifiedDate = lastModifiedDate;
        }

        /// <summary>The resource's href as the server sent it, unescaped: a path such as /dav/file.db.</summary>
        public string Uri { get; }

        public string ETag { get; }

        public DateTime? LastModifiedDate { get; }
    }
}
