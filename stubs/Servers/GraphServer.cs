/*
 * Stand-in: a small replacement for the OneDrive endpoints of Microsoft Graph v1.0 that the OneDrive driver reaches
 * through stubs/Microsoft.Graph (not the real service). It keeps the app folder's files in memory and accepts only
 * the bearer tokens it was given through AddToken. Point the client at it with TALLATEC_CLOUD_ENDPOINT = Url.
 *   GET /v1.0/me; GET /v1.0/me/drive/special/approot/children
 *   GET, DELETE /v1.0/me/drive/special/approot:/{name}:; GET ...:/content (302 to /download/{id})
 *   POST ...:/createUploadSession (replaces the file), then PUT byte ranges to /upload/{session}
 * Like the real upload and download URLs, /upload/ and /download/ take no token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class GraphServer : LocalServer
    {
        public class Item
        {
            public string Id;
            public string Name;
            public byte[] Data;
            public DateTime LastModified;
            public string Sha1;
        }

        private const string APP_ROOT = "/v1.0/me/drive/special/approot";

        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, Item> _files = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, KeyValuePair<string, MemoryStream>> _sessions = new Dictionary<string, KeyValuePair<string, MemoryStream>>();

        /// <summary>What GET /me answers.</summary>
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }

        public void AddToken(string token)
        {
            lock (this)
            {
                _tokens.Add(token);
            }
        }

        /// <summary>The app folder's file of that name, or null.</summary>
        public Item GetFile(string name)
        {
            lock (this)
            {
                return _files.TryGetValue(name, out var item) ? item : null;
            }
        }

        /// <summary>Writes a file into the app folder, replacing one of the same name (which keeps its id).</summary>
        public Item PutFile(string name, byte[] data)
        {
            lock (this)
            {
                if (!_files.TryGetValue(name, out var item))
                {
                    item = _files[name] = new Item { Id = Guid.NewGuid().ToString("N").ToUpperInvariant(), Name = name };
                }

                item.Data = data;
                item.LastModified = DateTime.UtcNow;
                using (var sha1 = SHA1.Create())
                {
                    item.Sha1 = BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", "");
                }

                return item;
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            // RawUrl, because Mono's Request.Url is unescaped, which cuts a name with '#' short.
            var path = Uri.UnescapeDataString(request.RawUrl.Split('?')[0]);
            var method = request.HttpMethod;
            var authorization = request.Headers["Authorization"] ?? "";

            if (method == "GET" && path.StartsWith("/download/"))
            {
                var item = _files.Values.FirstOrDefault(i => i.Id == path.Substring(10));
                if (item == null)
                {
                    Error(context, 404, "itemNotFound");
                }
                else
                {
                    Reply(context, 200, item.Data);
                }
            }
            else if (method == "PUT" && path.StartsWith("/upload/"))
            {
                Upload(context, path.Substring(8));
            }
            else if (!authorization.StartsWith("Bearer ") || !_tokens.Contains(authorization.Substring(7)))
            {
                Error(context, 401, "InvalidAuthenticationToken");
            }
            else if (method == "GET" && path == "/v1.0/me")
            {
                Reply(context, 200, new JObject { ["displayName"] = DisplayName, ["userPrincipalName"] = UserPrincipalName }.ToString());
            }
            else if (method == "GET" && path == APP_ROOT + "/children")
            {
                var items = _files.Values.Select(i => ToJson(i, request.QueryString["$select"]));
                Reply(context, 200, new JObject { ["value"] = new JArray(items) }.ToString());
            }
            else
            {
                var match = Regex.Match(path, "^" + Regex.Escape(APP_ROOT) + ":/(.+?):(/content|/createUploadSession)?$");
                var name = match.Groups[1].Value;
                var action = method + " " + match.Groups[2].Value;
                _files.TryGetValue(name, out var item);

                if (!match.Success)
                {
                    Error(context, 400, "invalidRequest");
                }
                else if (action == "POST /createUploadSession")
                {
                    var id = Guid.NewGuid().ToString("N");
                    _sessions[id] = new KeyValuePair<string, MemoryStream>(name, new MemoryStream());
                    Reply(context, 200, new JObject { ["uploadUrl"] = Url + "upload/" + id, ["nextExpectedRanges"] = new JArray("0-") }.ToString());
                }
                else if (item == null)
                {
                    Error(context, 404, "itemNotFound");
                }
                else if (action == "GET ")
                {
                    Reply(context, 200, ToJson(item, request.QueryString["$select"]).ToString());
                }
                else if (action == "GET /content")
                {
                    context.Response.Redirect(Url + "download/" + item.Id);
                }
                else if (action == "DELETE ")
                {
                    _files.Remove(name);
                    Reply(context, 204, "");
                }
                else
                {
                    Error(context, 400, "invalidRequest");
                }
            }
        }

        /// <summary>
        /// One range of an upload session, which must start where the bytes received so far end. The last range
        /// stores the file and answers the item (201 if new, 200 if replaced); the others answer 202.
        /// </summary>
        private void Upload(HttpListenerContext context, string id)
        {
            var range = Regex.Match(context.Request.Headers["Content-Range"] ?? "", @"^bytes (\d+)-(\d+)/(\d+)$");
            var body = ReadBody(context.Request);
            if (!_sessions.TryGetValue(id, out var session))
            {
                Error(context, 404, "itemNotFound");
            }
            else if (!range.Success || long.Parse(range.Groups[1].Value) != session.Value.Length
                     || long.Parse(range.Groups[2].Value) - long.Parse(range.Groups[1].Value) + 1 != body.Length)
            {
                Error(context, 416, "invalidRange");
            }
            else
            {
                session.Value.Write(body, 0, body.Length);
                if (session.Value.Length < long.Parse(range.Groups[3].Value))
                {
                    Reply(context, 202, new JObject { ["nextExpectedRanges"] = new JArray(session.Value.Length + "-") }.ToString());
                }
                else
                {
                    _sessions.Remove(id);
                    var status = _files.ContainsKey(session.Key) ? 200 : 201;
                    Reply(context, status, ToJson(PutFile(session.Key, session.Value.ToArray()), null).ToString());
                }
            }
        }

        /// <summary>The item's driveItem JSON, cut to the comma-separated $select names when given.</summary>
        private static JObject ToJson(Item item, string select)
        {
            var json = new JObject
            {
                ["id"] = item.Id,
                ["name"] = item.Name,
                ["lastModifiedDateTime"] = item.LastModified,
                ["file"] = new JObject { ["hashes"] = new JObject { ["sha1Hash"] = item.Sha1 } }
            };
            if (select != null)
            {
                foreach (var property in json.Properties().Where(p => !select.Split(',').Contains(p.Name)).ToList())
                {
                    property.Remove();
                }
            }

            return json;
        }

        private static void Error(HttpListenerContext context, int status, string code)
        {
            Reply(context, status, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = code } }.ToString());
        }
    }
}
