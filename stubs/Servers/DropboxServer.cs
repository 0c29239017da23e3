/*
 * Stand-in for the Dropbox API v2 endpoints (api.dropboxapi.com, content.dropboxapi.com and its oauth2/token) that
 * the Dropbox.Api stand-in calls for Clouds/Dropbox/DropboxDriver: users/get_current_account, files/get_metadata,
 * files/download, files/upload (mode overwrite), files/list_folder, files/delete_v2, and oauth2/token for the
 * refresh_token grant. Files live in memory, each with a rev that changes on every upload; there are no folders.
 * Only bearer tokens given to AddToken, or issued for a refresh token given to AddRefreshToken, are let in.
 * The client reaches it with TALLATEC_CLOUD_ENDPOINT set to Url.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class DropboxServer : LocalServer
    {
        private class DropboxFile
        {
            public string Path, Rev;
            public byte[] Data;
        }

        // Dropbox paths are case-insensitive: the key is the lower-case path.
        private readonly Dictionary<string, DropboxFile> _files = new Dictionary<string, DropboxFile>();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly HashSet<string> _refreshTokens = new HashSet<string>();
        private long _revs;

        /// <summary>What users/get_current_account answers.</summary>
        public string DisplayName { get; set; }

        public string Email { get; set; }

        public void AddToken(string token)
        {
            lock (this)
            {
                _tokens.Add(token);
            }
        }

        public void AddRefreshToken(string refreshToken)
        {
            lock (this)
            {
                _refreshTokens.Add(refreshToken);
            }
        }

        /// <summary>The stored bytes of the file at path ("/name"), or null when there is none.</summary>
        public byte[] GetFile(string path)
        {
            lock (this)
            {
                return _files.TryGetValue(path.ToLowerInvariant(), out var file) ? file.Data : null;
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var body = ReadBody(request);
            var route = request.Url.AbsolutePath;
            if (route == "/oauth2/token")
            {
                Token(context, Encoding.UTF8.GetString(body));
                return;
            }

            var auth = request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || !_tokens.Contains(auth.Substring(7)))
            {
                Reply(context, 401, Error("invalid_access_token", new JObject { [".tag"] = "invalid_access_token" }));
                return;
            }

            if (route == "/2/users/get_current_account")
            {
                Reply(context, 200, new JObject
                {
                    ["name"] = new JObject { ["display_name"] = DisplayName },
                    ["email"] = Email,
                }.ToString());
                return;
            }

            // Content routes take their argument in the Dropbox-API-Arg header, RPC routes in the body.
            var arg = JObject.Parse(request.Headers["Dropbox-API-Arg"] ?? Encoding.UTF8.GetString(body));
            var path = (string) arg["path"];
            _files.TryGetValue(path.ToLowerInvariant(), out var file);
            switch (route)
            {
                case "/2/files/get_metadata":
                    Reply(context, file == null ? 409 : 200, file == null ? NotFound("path") : Metadata(file).ToString());
                    break;
                case "/2/files/download":
                    if (file == null)
                    {
                        Reply(context, 409, NotFound("path"));
                        break;
                    }

                    context.Response.Headers["Dropbox-API-Result"] = JsonConvert.SerializeObject(Metadata(file),
                        new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                    Reply(context, 200, file.Data);
                    break;
                case "/2/files/upload":
                    var mode = arg["mode"] is JObject union ? (string) union[".tag"] : (string) arg["mode"];
                    if (mode != "overwrite")
                    {
                        Reply(context, 400, "This server stores uploads with mode overwrite only", "text/plain");
                        break;
                    }

                    file = file ?? (_files[path.ToLowerInvariant()] = new DropboxFile { Path = path });
                    file.Data = body;
                    file.Rev = (++_revs).ToString("x9");
                    Reply(context, 200, Metadata(file).ToString());
                    break;
                case "/2/files/list_folder":
                    var folder = path.ToLowerInvariant() + "/";
                    var entries = _files.Where(f => f.Key.StartsWith(folder) && f.Key.IndexOf('/', folder.Length) < 0)
                        .Select(f => Metadata(f.Value));
                    Reply(context, 200, new JObject { ["entries"] = new JArray(entries), ["has_more"] = false }.ToString());
                    break;
                case "/2/files/delete_v2":
                    if (file == null)
                    {
                        Reply(context, 409, NotFound("path_lookup"));
                        break;
                    }

                    _files.Remove(path.ToLowerInvariant());
                    Reply(context, 200, new JObject { ["metadata"] = Metadata(file) }.ToString());
                    break;
                default:
                    Reply(context, 404, "Unknown API function: " + route, "text/plain");
                    break;
            }
        }

        /// <summary>oauth2/token: a known refresh token gets a new access token, which is then let in.</summary>
        private void Token(HttpListenerContext context, string form)
        {
            var fields = form.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            if (!fields.TryGetValue("grant_type", out var grant) || grant != "refresh_token"
                || !fields.TryGetValue("refresh_token", out var refreshToken) || !_refreshTokens.Contains(refreshToken))
            {
                Reply(context, 400, new JObject { ["error"] = "invalid_grant" }.ToString());
                return;
            }

            var token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            Reply(context, 200, new JObject
            {
                ["access_token"] = token,
                ["token_type"] = "bearer",
                ["expires_in"] = 14400,
            }.ToString());
        }

        private static JObject Metadata(DropboxFile file)
        {
            return new JObject
            {
                [".tag"] = "file",
                ["name"] = file.Path.Substring(file.Path.LastIndexOf('/') + 1),
                ["path_lower"] = file.Path.ToLowerInvariant(),
                ["path_display"] = file.Path,
                ["rev"] = file.Rev,
                ["size"] = file.Data.Length,
            };
        }

        private static string Error(string summary, JObject error)
        {
            return new JObject { ["error_summary"] = summary + "/", ["error"] = error }.ToString();
        }

        /// <summary>The 409 answer of a missing path, under the route's error tag (path, path_lookup).</summary>
        private static string NotFound(string tag)
        {
            return Error(tag + "/not_found", new JObject { [".tag"] = tag, [tag] = new JObject { [".tag"] = "not_found" } });
        }
    }
}
