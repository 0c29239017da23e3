/*
 * Holds the connection settings for a WebDAV server and turns them into request URIs. A host may
 * carry a path after its first slash: GetTrueHost keeps only the part before that slash, and
 * GetTrueLocalPath puts the rest in front of LocalPath, so every URI builder splits the host the
 * same way. GetUri, GetBaseUri and GetPathUris all go through the private GetUri, which returns
 * null instead of throwing on bad input, and IsValid relies on that null. Settings can be copied,
 * loaded from a string array and compared by value across all seven fields.
 */
using System;
using System.Collections.Generic;

namespace TallaTec.Clouds.WebDAV
{
    public class WebDavSettings
    {

        public string Protocol
        {
            get; set;
        }

        public string Host
        {
            get; set;
        }

        public string Port
        {
            get; set;
        }

        public string LocalPath
        {
            get; set;
        }

        public string UserName
        {
            get; set;
        }

        public string Password
        {
            get; set;
        }

        public string Cloud
        {
            get; set;
        }

        public WebDavSettings()
        {
        }

        /// <summary>
        /// Copies all seven fields; a null source leaves every field null.
        /// </summary>
        public WebDavSettings(WebDavSettings settings)
        {
            if (settings != null)
            {
                Protocol = settings.Protocol;
                Host = settings.Host;
                Port = settings.Port;
                LocalPath = settings.LocalPath;
                UserName = settings.UserName;
                Password = settings.Password;
                Cloud = settings.Cloud;
            }
        }

        /// <summary>
        /// A null array or one with fewer than six entries yields settings whose fields are all
        /// null; the seventh entry, Cloud, is optional and defaults to the empty string.
        /// </summary>
        public static WebDavSettings FromStringArray(string[] array)
        {
            WebDavSettings settings = new WebDavSettings();
            if (array != null && array.Length >= 6)
            {
                settings.Protocol = array[0];
                settings.Host = array[1];
                settings.Port = array[2];
                settings.LocalPath = array[3];
                settings.UserName = array[4];
                settings.Password = array[5];
                settings.Cloud = array.Length >= 7 ? array[6] : "";
            }
            return settings;
        }

        public bool IsValid()
        {
            // Valid settings need a user name, a password and a URI the private builder can form,
            // so a missing protocol or host or a non-numeric port makes this false.
            return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && GetUri() != null;
        }

        public Uri GetUri(string fileName = null)
        {
            return GetUri(GetTrueLocalPath(Host, LocalPath), fileName);
        }

        public Uri GetBaseUri()
        {
            // With a null path, any path carried in Host is dropped too, so the URI has only the
            // scheme, host and port.
            return GetUri(path: null, fileName: null);
        }

        private Uri GetUri(string path, string fileName)
        {
            // Every failure, including the range exception thrown below and a port that int.Parse
            // rejects, becomes a null result.
            try
            {
                if (string.IsNullOrEmpty(Protocol) || string.IsNullOrEmpty(Host))
                {
                    throw new ArgumentOutOfRangeException();
                }
                int port = -1;
                if (!string.IsNullOrEmpty(Port))
                {
                    port = int.Parse(Port);
                    // A port of -1 tells UriBuilder to use the scheme's default, so an explicit 80
                    // for http or 443 for https is left out of the URI; the match is
                    // case-sensitive, so "HTTP" keeps an explicit 80.
                    if ((Protocol == "http" && port == 80) || (Protocol == "https" && port == 443))
                    {
                        port = -1;
                    }
                }
                string host = GetTrueHost(Host);
                // Example: Host "srv/dav", LocalPath "\db\" and fileName "a.db" give the host
                // "srv" and the path "/dav/db/a.db".
                if (!string.IsNullOrEmpty(path))
                {
                    path = "/" + path;
                }
                if (!string.IsNullOrEmpty(fileName))
                {
                    path += "/" + fileName;
                }
                UriBuilder builder = new UriBuilder(Protocol, host, port, path);
                return builder.Uri;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetTrueHost(string host)
        {
            string hostPath = SanitizePath(host);
            if (hostPath.Contains("/"))
            {
                int index = hostPath.IndexOf('/');
                return hostPath.Substring(0, index);
            }
            return hostPath;
        }

        private static string GetTrueLocalPath(string host, string localPath)
        {
            string hostPath = SanitizePath(host);
            string path = SanitizePath(localPath);
            if (hostPath.Contains("/"))
            {
                int index = hostPath.IndexOf('/');
                // Example: host "srv/dav" with local path "db" gives "dav/db"; with an empty local
                // path the trailing slash is trimmed off, leaving "dav".
                path = SanitizePath(hostPath.Substring(index + 1) + "/" + path);
            }
            return path;
        }

        private static string SanitizePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            // Backslashes become slashes, and slashes are trimmed from both ends, so "\db\" turns
            // into "db".
            return path.Replace('\\', '/').Trim(new char[1]
            {
                '/'
            });
        }

        public List<Uri> GetPathUris()
        {
            try
            {
                List<Uri> uris = new List<Uri>();
                string path = GetTrueLocalPath(Host, LocalPath);
                if (!string.IsNullOrEmpty(path))
                {
                    string[] folders = path.Split(new char[1]
                    {
                        '/'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    // Builds one URI per path prefix, shallowest first: "dav/db/sub" yields URIs
                    // for "dav", "dav/db" and "dav/db/sub", and an empty path yields an empty
                    // list.
                    for (int i = 1; i <= folders.Length; i++)
                    {
                        Uri uri = GetUri(string.Join("/", folders, 0, i), null);
                        uris.Add(uri);
                    }
                }
                return uris;
            }
            catch (Exception)
            {
                // Any exception yields an empty list rather than a partial one.
                return new List<Uri>();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is WebDavSettings)
            {
                WebDavSettings settings = (WebDavSettings)obj;
                // Compares every field with ordinal string equality, the password included, so two
                // settings that differ only in the password are unequal.
                return settings.Protocol == Protocol && settings.Host == Host && settings.Port == Port && settings.LocalPath == LocalPath && settings.UserName == UserName && settings.Password == Password && settings.Cloud == Cloud;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Null and empty strings both hash to 0, and the field hashes are combined with XOR,
            // so values that are equal under Equals always produce the same hash.
            return GetStringHashCode(Protocol) ^ GetStringHashCode(Host) ^ GetStringHashCode(Port) ^ GetStringHashCode(LocalPath) ^ GetStringHashCode(UserName) ^ GetStringHashCode(Password) ^ GetStringHashCode(Cloud);
        }

        private static int GetStringHashCode(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            return str.GetHashCode();
        }
    }

}
