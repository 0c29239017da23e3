/*
 * Stand-in for the Google Drive v3 REST API (www.googleapis.com/drive/v3 and /upload/drive/v3), just the calls
 * that GDriveDriver makes through Google.Apis.Drive.v3: about.get, files.list (q terms name =, name contains,
 * trashed =, '<id>' in parents joined by and; spaces), files.get with alt=media, files.create and files.update
 * by resumable upload, files.delete. Files live in memory; only bearer tokens given to AddToken are let in.
 * A DriveService reaches it with BaseClientService.Initializer.BaseUri = Url + "drive/v3/".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class DriveServer : LocalServer
    {
        private class DriveFile
        {
            public string Id, Name, MimeType;
            public List<string> Parents;
            public byte[] Data;
            public DateTime Modified;
            public long Version;
        }

        private class Upload
        {
            public DriveFile File;
            public JObject Metadata;
            public MemoryStream Data = new MemoryStream();
        }

        private const string Value = @"'((?:[^'\\]|\\.)*)'";
        private static readonly Regex Term = new Regex(@"\G\s*(?:name\s*(=|contains)\s*" + Value
            + @"|trashed\s*=\s*(true|false)|" + Value + @"\s+in\s+parents)\s*(?:\band\b|$)");

        private readonly Dictionary<string, string[]> _users = new Dictionary<string, string[]>();
        private readonly List<DriveFile> _files = new List<DriveFile>();
        private readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();

        /// <summary>Lets in requests with "Authorization: Bearer token"; about.get answers with this user.</summary>
        public void AddToken(string token, string displayName, string emailAddress)
        {
            lock (this)
            {
                _users[token] = new[] { displayName, emailAddress };
            }
        }

        /// <summary>The bytes of the file of that name in My Drive or in the app-data folder, or null.</summary>
        public byte[] GetFile(string name, bool appFolder = false)
        {
            lock (this)
            {
                return Find(name, appFolder)?.Data;
            }
        }

        /// <summary>Creates or replaces a file as another client would, giving it a new revision.</summary>
        public void PutFile(string name, byte[] data, bool appFolder = false)
        {
            lock (this)
            {
                var file = Find(name, appFolder) ?? Add(name, "application/octet-stream",
                    new List<string> { appFolder ? "appDataFolder" : "root" });
                Store(file, data);
            }
        }

        private DriveFile Find(string name, bool appFolder)
        {
            return _files.FirstOrDefault(f => f.Name == name && Space(f) == (appFolder ? "appDataFolder" : "drive"));
        }

        private DriveFile Add(string name, string mimeType, List<string> parents)
        {
            var file = new DriveFile { Id = Guid.NewGuid().ToString("N"), Name = name, MimeType = mimeType, Parents = parents };
            _files.Add(file);
            return file;
        }

        private static void Store(DriveFile file, byte[] data)
        {
            file.Data = data;
            file.Modified = DateTime.UtcNow;
            file.Version++;
        }

        private static string Space(DriveFile file)
        {
            return file.Parents.Contains("appDataFolder") ? "appDataFolder" : "drive";
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var auth = request.Headers["Authorization"] ?? "";
            string[] user;
            if (!auth.StartsWith("Bearer ") || !_users.TryGetValue(auth.Substring(7), out user))
            {
                Error(context, 401, "authError", "Request had invalid authentication credentials.");
                return;
            }

            var path = request.Url.AbsolutePath;
            var id = path.Substring(path.LastIndexOf('/') + 1);
            var file = _files.FirstOrDefault(f => f.Id == id);
            var upload = request.QueryString["upload_id"];
            if (request.HttpMethod == "GET" && path == "/drive/v3/about")
            {
                Reply(context, 200, new JObject { ["kind"] = "drive#about", ["user"] = new JObject
                    { ["kind"] = "drive#user", ["displayName"] = user[0], ["emailAddress"] = user[1] } }.ToString());
            }
            else if (request.HttpMethod == "GET" && path == "/drive/v3/files")
            {
                List(context);
            }
            else if (upload != null && request.HttpMethod == "PUT" && _uploads.ContainsKey(upload))
            {
                Receive(context, upload);
            }
            else if (request.HttpMethod == "POST" && path == "/upload/drive/v3/files"
                || request.HttpMethod == "PATCH" && path.StartsWith("/upload/drive/v3/files/") && file != null)
            {
                // The resumable session: the bytes follow in PUTs to the Location it answers.
                var body = Read(request);
                upload = Guid.NewGuid().ToString("N");
                _uploads[upload] = new Upload { File = file, Metadata = body.Length == 0 ? new JObject()
                    : JObject.Parse(Encoding.UTF8.GetString(body)) };
                context.Response.AddHeader("Location", Url + path.Substring(1) + "?uploadType=resumable&upload_id=" + upload);
                Reply(context, 200, "");
            }
            else if (file == null || !path.StartsWith("/drive/v3/files/"))
            {
                Error(context, 404, "notFound", "File not found: " + id + ".");
            }
            else if (request.HttpMethod == "GET" && request.QueryString["alt"] == "media")
            {
                Reply(context, 200, file.Data, file.MimeType);
            }
            else if (request.HttpMethod == "DELETE")
            {
                _files.Remove(file);
                Reply(context, 204, "");
            }
            else
            {
                Error(context, 405, "methodNotAllowed", request.HttpMethod + " is not served here.");
            }
        }

        private void List(HttpListenerContext context)
        {
            var spaces = (context.Request.QueryString["spaces"] ?? "drive").Split(',');
            var q = context.Request.QueryString["q"] ?? "";
            var terms = new List<Func<DriveFile, bool>>();
            for (var at = 0; at < q.Length;)
            {
                var m = Term.Match(q, at);
                if (!m.Success || m.Length == 0)
                {
                    Error(context, 400, "invalid", "Invalid Value");
                    return;
                }
                at += m.Length;
                var name = Regex.Replace(m.Groups[2].Value, @"\\(.)", "$1");
                var parent = Regex.Replace(m.Groups[4].Value, @"\\(.)", "$1");
                if (m.Groups[1].Value == "=")
                {
                    terms.Add(f => f.Name == name);
                }
                else if (m.Groups[1].Success)
                {
                    terms.Add(f => f.Name.StartsWith(name, StringComparison.Ordinal));
                }
                else if (m.Groups[3].Success)
                {
                    // Deleting is for ever here, so no file is in the trash.
                    var trashed = m.Groups[3].Value == "true";
                    terms.Add(f => !trashed);
                }
                else
                {
                    terms.Add(f => f.Parents.Contains(parent));
                }
            }

            var files = _files.Where(f => spaces.Contains(Space(f)) && terms.All(t => t(f)));
            Reply(context, 200, new JObject { ["kind"] = "drive#fileList", ["incompleteSearch"] = false,
                ["files"] = new JArray(files.Select(Resource)) }.ToString());
        }

        private void Receive(HttpListenerContext context, string id)
        {
            var upload = _uploads[id];
            var body = Read(context.Request);
            upload.Data.Write(body, 0, body.Length);
            // Content-Range "bytes first-last/total" or "bytes */total": until total bytes are in, 308.
            var total = Regex.Match(context.Request.Headers["Content-Range"] ?? "", @"/(\d+)$");
            if (total.Success && upload.Data.Length < long.Parse(total.Groups[1].Value))
            {
                if (upload.Data.Length > 0)
                {
                    context.Response.AddHeader("Range", "bytes=0-" + (upload.Data.Length - 1));
                }
                Reply(context, 308, "");
                return;
            }

            _uploads.Remove(id);
            var meta = upload.Metadata;
            var file = upload.File;
            if (file == null)
            {
                var parents = meta["parents"]?.ToObject<List<string>>() ?? new List<string> { "root" };
                file = Add((string) meta["name"] ?? "Untitled", (string) meta["mimeType"] ?? "application/octet-stream", parents);
            }
            else if (meta["name"] != null)
            {
                file.Name = (string) meta["name"];
            }
            Store(file, upload.Data.ToArray());
            Reply(context, 200, Resource(file).ToString());
        }

        private static byte[] Read(HttpListenerRequest request)
        {
            // The Google client gzips what it sends unless told not to.
            var body = ReadBody(request);
            if (request.Headers["Content-Encoding"] != "gzip")
            {
                return body;
            }
            using (var zip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
            using (var memory = new MemoryStream())
            {
                zip.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static JObject Resource(DriveFile file)
        {
            string md5;
            using (var hash = MD5.Create())
            {
                md5 = BitConverter.ToString(hash.ComputeHash(file.Data)).Replace("-", "").ToLowerInvariant();
            }
            return new JObject
            {
                ["kind"] = "drive#file", ["id"] = file.Id, ["name"] = file.Name, ["mimeType"] = file.MimeType,
                ["parents"] = new JArray(file.Parents), ["trashed"] = false, ["size"] = file.Data.Length.ToString(),
                ["version"] = file.Version.ToString(), ["md5Checksum"] = md5,
                ["modifiedTime"] = file.Modified.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture)
            };
        }

        private static void Error(HttpListenerContext context, int code, string reason, string message)
        {
            Reply(context, code, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message,
                ["errors"] = new JArray(new JObject { ["domain"] = "global", ["reason"] = reason, ["message"] = message }) } }.ToString());
        }
    }
}
