/*
 * Stand-in for the files routes and types of the Dropbox.Api package (namespace Dropbox.Api.Files), which is not
 * served here: only the members that Clouds/Dropbox/DropboxDriver.cs calls or reads. Each call is one request of the
 * Dropbox API v2 through DropboxClient: files/get_metadata, list_folder and delete_v2 (RPC), download and upload
 * (content). get_metadata and delete_v2 turn their 409 into an ApiException (GetMetadataError, DeleteError); the
 * others' errors stay plain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api.Files
{
    public class FilesRoutes
    {
        private readonly DropboxClient _client;

        internal FilesRoutes(DropboxClient client)
        {
            _client = client;
        }

        public async Task<Metadata> GetMetadataAsync(string path)
        {
            return Metadata.Parse(await _client.RpcAsync("2/files/get_metadata", new { path }, answer =>
                new ApiException<GetMetadataError>(new GetMetadataError(answer["error"]), (string) answer["error_summary"])));
        }

        public async Task<DownloadResponse> DownloadAsync(string path)
        {
            return new DownloadResponse(await _client.ContentAsync("2/files/download", new { path }, null));
        }

        public async Task<FileMetadata> UploadAsync(string path, WriteMode mode, bool autorename, DateTime? clientModified,
            bool mute, IEnumerable<object> propertyGroups, bool strictConflict, string contentHash, Stream body)
        {
            var data = new MemoryStream();
            await body.CopyToAsync(data);
            var arg = new
            {
                path,
                mode = mode?.Tag,
                autorename,
                client_modified = clientModified?.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                mute,
                strict_conflict = strictConflict,
                content_hash = contentHash,
            };
            using (var response = await _client.ContentAsync("2/files/upload", arg, data.ToArray()))
            {
                return (FileMetadata) Metadata.Parse(JObject.Parse(await response.Content.ReadAsStringAsync()));
            }
        }

        /// <summary>One page of the folder ("" is the root); has_more is not followed.</summary>
        public async Task<ListFolderResult> ListFolderAsync(string path)
        {
            var answer = await _client.RpcAsync("2/files/list_folder", new { path });
            return new ListFolderResult(answer["entries"].Select(Metadata.Parse).ToList());
        }

        public async Task<DeleteResult> DeleteV2Async(string path)
        {
            await _client.RpcAsync("2/files/delete_v2", new { path }, answer =>
                new ApiException<DeleteError>(new DeleteError(answer["error"]), (string) answer["error_summary"]));
            return new DeleteResult();
        }
    }

    /// <summary>A folder or deleted entry is a plain Metadata; a file is a FileMetadata.</summary>
    public class Metadata
    {
        public string Name { get; internal set; }

        internal static Metadata Parse(JToken json)
        {
            var metadata = (string) json[".tag"] == "file" ? new FileMetadata { Rev = (string) json["rev"] } : new Metadata();
            metadata.Name = (string) json["name"];
            return metadata;
        }
    }

    public class FileMetadata : Metadata
    {
        public string Rev { get; internal set; }
    }

    public class ListFolderResult
    {
        internal ListFolderResult(IList<Metadata> entries)
        {
            Entries = entries;
        }

        public IList<Metadata> Entries { get; }
    }

    public class DeleteResult
    {
    }

    public class DownloadResponse
    {
        private readonly HttpResponseMessage _response;

        internal DownloadResponse(HttpResponseMessage response)
        {
            _response = response;
        }

        public Task<byte[]> GetContentAsByteArrayAsync()
        {
            return _response.Content.ReadAsByteArrayAsync();
        }
    }

    public class WriteMode
    {
        private WriteMode(string tag)
        {
            Tag = tag;
        }

        internal string Tag { get; }

        public class Overwrite
        {
            public static readonly WriteMode Instance = new WriteMode("overwrite");
        }
    }

    public class GetMetadataError
    {
        internal GetMetadataError(JToken error)
        {
            if ((string) error[".tag"] == "path")
            {
                AsPath = new Path(new LookupError((string) error["path"][".tag"]));
            }
        }

        public bool IsPath => AsPath != null;

        public Path AsPath { get; }

        public class Path
        {
            internal Path(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }
    }

    public class DeleteError
    {
        internal DeleteError(JToken error)
        {
            if ((string) error[".tag"] == "path_lookup")
            {
                AsPathLookup = new PathLookup(new LookupError((string) error["path_lookup"][".tag"]));
            }
        }

        public bool IsPathLookup => AsPathLookup != null;

        public PathLookup AsPathLookup { get; }

        public class PathLookup
        {
            internal PathLookup(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }
    }

    public class LookupError
    {
        internal LookupError(string tag)
        {
            IsNotFound = tag == "not_found";
        }

        public bool IsNotFound { get; }
    }
}
