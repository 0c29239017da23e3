/*
 * Implements the driver contract over WebDAV. Connection settings are kept as JSON under one
 * Config key; the Settings property loads them lazily and writes them back whenever it is
 * assigned. Prepare turns valid settings into a WebDavClient that the file operations then use
 * directly, so it must run before them, and Authenticate clears the client so the next Prepare
 * rebuilds it. File operations wait on the client's tasks synchronously, treat 404 as absence
 * where that fits, and turn other failures into SyncException through HandleFailure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using Newtonsoft.Json;
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;
using WebDav;
using RNGCryptoServiceProvider = System.Security.Cryptography.RNGCryptoServiceProvider;

namespace TallaTec.Clouds.WebDAV
{
    public class WebDavDriver : CloudDriver
    {
        private const string CONTENT_TYPE = "application/octet-stream";
        private const string SETTINGS_SETTING = "webdav_settings";

        private WebDavClient _client;
        private WebDavSettings _settings;

        /// <summary>
        /// Reading with nothing cached loads the JSON from Config or, when the key is missing or
        /// empty, starts from empty settings; assigning null removes the key instead of storing it.
        /// </summary>
        private WebDavSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    var settings = Config.GetValue<string>(SETTINGS_SETTING);
                    if (!string.IsNullOrEmpty(settings))
                    {
                        _settings = JsonConvert.DeserializeObject<WebDavSettings>(settings);
                    }
                    else
                    {
                        _settings = new WebDavSettings();
                    }
                }
                return _settings;
            }

            set
            {
                _settings = value;
                if (_settings != null)
                {
                    Config.SetValue(SETTINGS_SETTING, JsonConvert.SerializeObject(_settings));
                }
                else
                {
                    Config.Remove(SETTINGS_SETTING);
                }
            }
        }

        public WebDavDriver(Cloud cloud, bool shouldMigrate) : base(cloud, shouldMigrate)
        {
            D.Func();
        }

        /// <summary>
        /// Builds a driver with no owning cloud around the given settings; because _settings is
        /// already set, the Settings getter does not read Config, and the Notify helpers skip their
        /// callbacks.
        /// </summary>
        public WebDavDriver(WebDavSettings settings) : base(null, false)
        {
            D.Func();
            _settings = settings;
        }

        protected override void Migrate()
        {
            D.Func();
            // Older credentials are kept as a string array in token storage; when present, they
            // are converted and written as JSON under the settings key, replacing what was there.
            var tokens = AuthStorageUtils.LoadTokens("WebDAV", "<TOKEN_STORAGE_KEY>");
            if (tokens != null)
            {
                var settings = WebDavSettings.FromStringArray(tokens);
                Config.SetValue(SETTINGS_SETTING, JsonConvert.SerializeObject(settings));
            }
        }

        public override void Authenticate(Window window)
        {
            D.Func();
            Authenticate(new WebDavSettings(), window);
        }

        public override void Reauthenticate(Window window)
        {
            D.Func();
            // Starting from the current settings opens the dialog pre-filled, while Authenticate
            // passes a fresh WebDavSettings and opens it blank.
            Authenticate(new WebDavSettings(Settings), window);
        }

        private void Authenticate(WebDavSettings settings, Window window)
        {
            D.Func();
            try
            {
                var dialog = new WebDavDialog();
                dialog.Owner = window;
                dialog.Settings = settings;
                // ShowDialog returns a nullable bool, so only an explicit true counts as
                // confirmation; closing the dialog any other way is reported as an authentication
                // failure.
                if (dialog.ShowDialog() == true)
                {
                    Settings = dialog.Settings;
                    // Dropping the client makes the next Prepare create one with the new address
                    // and credentials.
                    _client = null;

                    NotifyAuthenticationCompleted();
                }
                else
                {
                    NotifyAuthenticationFailed(new SyncException(SyncException.AUTHENTICATION_ERROR, "User canceled authentication"));
                }
            }
            catch (Exception e)
            {
                D.Error(e);
                NotifyAuthenticationFailed(e);
            }
        }

        public override void Reset()
        {
            D.Func();
            Settings = new WebDavSettings();
            Config.Remove(SETTINGS_SETTING);
        }

        /// <summary>
        /// Checks the settings by writing a 1024-byte random file named TallaTec.tmp into the
        /// target folder and deleting it on success; otherwise it returns false with a message for
        /// the user.
        /// </summary>
        public bool Test(out string error)
        {
            D.Func();
            try
            {
                Log.Message("Testing webdav");
                Prepare();
                MakeDir();
                
                byte[] data = new byte[1024];
                new RNGCryptoServiceProvider().GetBytes(data);

                var uri = Settings.GetUri("TallaTec.tmp");
                var result = _client.PutFile(uri, new MemoryStream(data), CONTENT_TYPE).Result;
                if (result.IsSuccessful)
                {
                    Log.Message("Test succeeded");
                    _client.Delete(uri);
                    error = null;
                    return true;
                }
                Log.Argument("Test failed: ", result.Description);

                // 401 and 405 get their own localized messages; any other status shows the
                // server's description.
                switch (result.StatusCode)
                {
                    case 401:
                        error = StringModel.GetString("webdav_401_error");
                        break;

                    case 405:
                        error = StringModel.GetString("webdav_405_error");
                        break;

                    default:
                        error = result.Description;
                        break;
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Walks down the inner exceptions, so error ends up holding the innermost message;
                // for a task exception that wraps a network error, the network error's text is
                // what the user sees.
                do
                {
                    error = e.Message;
                    e = e.InnerException;
                } while (e != null);

                return false;
            }
        }

        public override void Prepare()
        {
            D.Func();
            // The client is built once and reused until something sets _client back to null.
            if (_client == null)
            {
                if (!Settings.IsValid())
                {
                    // Invalid settings surface as an authentication error, so callers handle them
                    // like bad credentials.
                    throw new SyncException(SyncException.AUTHENTICATION_ERROR, new Exception("Invalid settings"));
                }
                _client = CreateClient(Settings);
            }
        }

        private static WebDavClient CreateClient(WebDavSettings settings)
        {
            D.Func();
            // PreAuthenticate sends the credentials with the first request instead of waiting for
            // a 401 challenge.
            return new WebDavClient(new WebDavClientParams()
            {
                BaseAddress = settings.GetUri(),
                Credentials = new NetworkCredential(settings.UserName, settings.Password),
                UseDefaultCredentials = false,
                PreAuthenticate = true,
                Timeout = GetTimeout(settings),
            });
        }

        private static TimeSpan GetTimeout(WebDavSettings settings)
        {
            // One specific host gets a five-minute timeout; every other host gets one minute.
            if (settings.GetBaseUri().Host == "webdav.yandex.com")
            {
                return TimeSpan.FromMinutes(5);
            }
            return TimeSpan.FromMinutes(1);
        }

        public override bool TryGetUserInfo(out string userName, out string userEmail)
        {
            D.Func();
            Settings.GetUri();
            if (Settings != null && Settings.IsValid())
            {
                // The email slot receives the WebDAV user name, and the name slot gets the
                // settings' Cloud label or, when that is empty, the base URI.
                userEmail = Settings.UserName;
                userName = !string.IsNullOrEmpty(Settings.Cloud) ? Settings.Cloud : Settings.GetBaseUri().ToString();
                return true;
            }

            userName = null;
            userEmail = null;
            return false;
        }

        public override string GetFileRevision(string fileName)
        {
            D.Func(fileName);

            Uri uri = Settings.GetUri(fileName);
            // ResourceOnly asks for the properties of the file itself rather than any children.
            var result = _client.Propfind(uri, new PropfindParameters()
            {
                ApplyTo = ApplyTo.Propfind.ResourceOnly
            }).Result;
            if (result.IsSuccessful && result.Resources.Count > 0)
            {
                var resource = result.Resources.First();
                return GetFileRevision(resource);
            }
            // A 404 means the file does not exist yet and is reported as a null revision; any
            // other failure throws.
            if (result.StatusCode != 404)
            {
                HandleFailure(result);
            }
            return null;
        }

        private string GetFileRevision(WebDavResource resource)
        {
            if (resource != null)
            {
                // The ETag is preferred; without one, the last-modified time in round-trip "o"
                // format serves as the revision, and a resource with neither throws.
                if (!string.IsNullOrEmpty(resource.ETag))
                {
                    return resource.ETag;
                }
                if (resource.LastModifiedDate != null)
                {
                    return resource.LastModifiedDate.Value.ToString("o");
                }
                throw new SyncException(SyncException.UNKNOWN_ERROR, new Exception("Failed to get file revision"));
            }
            return null;
        }

        public override byte[] DownloadFile(string fileName)
        {
            D.Func(fileName);

            Uri uri = Settings.GetUri(fileName);
            var result = _client.GetRawFile(uri).Result;
            if (result.IsSuccessful)
            {
                // Copies the response stream into memory through a 10 KB buffer; both streams are
                // disposed when the copy is done.
                byte[] buffer = new byte[10240];
                using (result.Stream)
                using (MemoryStream stream = new MemoryStream())
                {
                    int len;
                    while ((len = result.Stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, len);
                    }
                    return stream.ToArray();
                }
            }
            // HandleFailure always throws, so the null return is never reached.
            HandleFailure(result);
            return null;
        }

        public override string UploadFile(string fileName, byte[] data, string revision)
        {
            D.Func(fileName);

            // localRevision holds the server's current revision. The upload goes ahead when the
            // file is absent (null) or when its revision equals the one the caller passed; for
            // example, a revision of "a1" against a server ETag of "b2" throws instead of
            // overwriting the server copy.
            var localRevision = GetFileRevision(fileName);
            if (localRevision != null && localRevision != revision)
            {
                throw new SyncException(SyncException.UNKNOWN_ERROR, new Exception("Revisions do not match"));
            }
            return UploadFile(fileName, data);
        }

        /// <summary>
        /// Makes sure the base folder exists. Only when the base URI answers 404 does it probe each
        /// URI from GetPathUris and create those that also answer 404. Errors are swallowed, so a
        /// folder that cannot be made shows up as a failed PUT afterwards.
        /// </summary>
        private void MakeDir()
        {
            D.Func();
            try
            {
                Uri uri1 = Settings.GetUri();
                var result1 = _client.Propfind(uri1).Result;
                if (result1.StatusCode == 404)
                {
                    foreach (var uri2 in Settings.GetPathUris())
                    {
                        var result2 = _client.Propfind(uri2).Result;
                        if (result2.StatusCode == 404)
                        {
                            _ = _client.Mkcol(uri2).Result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        private string UploadFile(string fileName, byte[] data)
        {
            D.Func(fileName);

            MakeDir();

            Uri uri = Settings.GetUri(fileName);
            var result = _client.PutFile(uri, new MemoryStream(data), CONTENT_TYPE).Result;
            if (result.IsSuccessful)
            {
                // After a successful PUT, the revision is fetched again with PROPFIND, so the
                // returned value is what the server now reports.
                return GetFileRevision(fileName);
            }
            HandleFailure(result);
            return null;
        }

        public override string OverwriteFile(string fileName, byte[] data)
        {
            D.Func(fileName);
            // Skips the revision check and replaces whatever is on the server.
            return UploadFile(fileName, data);
        }

        private void HandleFailure(WebDavResponse result)
        {
            D.Func(result);
            // A 401 maps to AUTHENTICATION_ERROR and everything else maps to UNKNOWN_ERROR, with
            // the response text in the inner exception; both paths throw.
            if (result.StatusCode == 401)
            {
                throw new SyncException(SyncException.AUTHENTICATION_ERROR, new Exception(result.ToString()));
            }
            throw new SyncException(SyncException.UNKNOWN_ERROR, new Exception(result.ToString()));
        }

        public override List<string> ListDatabases()
        {
            D.Func();
            Uri uri = Settings.GetUri();
            var result = _client.Propfind(uri).Result;
            // Returns the names of the base folder's entries that pass
            // DatabaseUtils.ValidateDatabaseFileName; a missing folder (404) gives null rather
            // than an empty list.
            if (result.IsSuccessful && result.Resources.Count > 0)
            {
                var list = new List<string>();
                foreach (var item in result.Resources)
                {
                    try
                    {
                        // An entry whose name cannot be extracted or validated is skipped instead
                        // of failing the whole listing.
                        var name = Path.GetFileName(item.Uri);
                        if (DatabaseUtils.ValidateDatabaseFileName(name))
                        {
                            list.Add(name);
                        }
                    }
                    catch
                    {
                    }
                }
                return list;
            }
            if (result.StatusCode != 404)
            {
                HandleFailure(result);
            }
            return null;
        }

        public override void DeleteFile(string fileName)
        {
            D.Func(fileName);

            Uri uri = Settings.GetUri(fileName);
            var result = _client.Delete(uri).Result;
            // A 404 counts as success because the file is already gone.
            if (!result.IsSuccessful && result.StatusCode != 404)
            {
                HandleFailure(result);
            }
        }
    }
}
