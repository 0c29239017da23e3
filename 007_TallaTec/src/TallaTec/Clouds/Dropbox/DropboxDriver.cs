/*
 * Connects the password manager to Dropbox with the Dropbox.Api SDK. Authenticate runs a PKCE code
 * flow through the system browser and a local HTTP listener, then stores the access and refresh
 * tokens in Config. Prepare builds one DropboxClient from those tokens, and every file call
 * assumes it exists. Files are addressed as "/name", revisions are Dropbox rev strings, and
 * failures go through HandleException, which clears stored tokens on auth errors before raising a
 * SyncException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Users;
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Clouds.Dropbox
{
    public class DropboxDriver : CloudDriver
    {
        public DropboxDriver(Cloud cloud, bool shouldMigrate) : base(cloud, shouldMigrate)
        {
            D.Func();
        }

        /// <summary>
        /// Legacy tokens come as an array: index 0 is the access token and index 1 the optional
        /// refresh token. A shorter array stores only what is present.
        /// </summary>
        protected override void Migrate()
        {
            D.Func();

            var tokens = AuthStorageUtils.LoadTokens("Dropbox2", "YOUR_LEGACY_DROPBOX_STORAGE_KEY");
            if (tokens != null)
            {
                if (tokens.Length > 0)
                {
                    Config.SetValue(ACCESS_TOKEN_SETTING, tokens[0]);
                }

                if (tokens.Length > 1)
                {
                    Config.SetValue(REFRESH_TOKEN_SETTING, tokens[1]);
                }
            }
        }

        /// <summary>
        /// Returns at once. The browser flow blocks a worker thread until the redirect arrives,
        /// then reports through the notify methods.
        /// </summary>
        public override void Authenticate(Window window)
        {
            D.Func();

            Task.Run(() =>
            {
                try
                {
                    var token = GetAccessTokens();
                    if (token != null)
                    {
                        // The keys are the setting names chosen in GetAccessTokens, so this writes
                        // the access token and, when present, the refresh token.
                        foreach (var key in token.Keys)
                        {
                            Config.SetValue(key, token[key]);
                        }

                        NotifyAuthenticationCompleted();
                    }
                    else
                    {
                        NotifyAuthenticationFailed(new Exception("Failed to obtain access token"));
                    }
                }
                catch (Exception ex)
                {
                    D.Error(ex);

                    NotifyAuthenticationFailed(ex);
                }
            });
        }

        /// <summary>
        /// Blocks until Dropbox redirects the browser back to the local listener, which is why
        /// Authenticate runs it on a worker thread.
        /// </summary>
        private Dictionary<string, string> GetAccessTokens()
        {
            D.Func();

            // The listener is static, so a previous attempt that is still waiting is stopped first
            // to free the port before binding again.
            if (_listener != null)
            {
                _listener.Stop();
            }

            _listener = new HttpListener();
            _listener.Prefixes.Add(REDIRECT_HOST);
            _listener.Start();

            D.Print($"Listening redirect on {REDIRECT_HOST}");

            // Random state value that ProcessCodeFlowAsync checks against the redirect, tying the
            // reply to this request.
            var state = Guid.NewGuid().ToString("N");
            // The same PKCEOAuthFlow instance must both build the URL and redeem the code, because
            // it holds the code verifier.
            var flow = new PKCEOAuthFlow();

            // Opens the default browser. TokenAccessType.Offline asks Dropbox to issue a refresh
            // token along with the access token.
            Process.Start(flow.GetAuthorizeUri(OAuthResponseType.Code, APP_KEY, REDIRECT_URL, state, false, false,
                    null, false, TokenAccessType.Offline, SCOPES, IncludeGrantedScopes.None)
                .ToString());

            // Waits for the first request under the listener prefix; that request's URL carries
            // the code and the state.
            var context = _listener.GetContextAsync().Result;

            var response = context.Response;
            var responseString =
                $"<html><body>Please return to the app.</body></html>";
            var buffer = Encoding.UTF8.GetBytes(responseString);
            response.ContentLength64 = buffer.Length;
            var responseOutput = response.OutputStream;
            // The listener stops only after the reply has been written, so the browser receives
            // the page before the port closes.
            responseOutput.WriteAsync(buffer, 0, buffer.Length)
                .ContinueWith((task) =>
                {
                    responseOutput.Close();
                    _listener.Stop();
                });

            // Brings the app back to the front after the browser has had focus.
            WindowModel.Instance.Activate();

            var uri = context.Request.Url;

            // Exchanges the code for tokens. The redirect URL must match the one used to build the
            // authorize link.
            var result = flow.ProcessCodeFlowAsync(uri, APP_KEY, REDIRECT_URL, state).Result;

            // Returns null when no access token came back, and Authenticate reports that as a
            // failure.
            if (!string.IsNullOrEmpty(result.AccessToken))
            {
                var data = new Dictionary<string, string>();
                data.Add(ACCESS_TOKEN_SETTING, result.AccessToken);
                if (!string.IsNullOrEmpty(result.RefreshToken))
                {
                    data.Add(REFRESH_TOKEN_SETTING, result.RefreshToken);
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Dropping the client forces Prepare to rebuild it, and with no stored tokens Prepare then
        /// throws WRONG_CREDENTIALS.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            _client = null;

            Config.Remove(ACCESS_TOKEN_SETTING);
            Config.Remove(REFRESH_TOKEN_SETTING);
        }

        public override void Prepare()
        {
            D.Func();

            // Builds the client once; later calls reuse it until Reset clears it.
            if (_client == null)
            {
                var accessToken = Config.GetValue<string>(ACCESS_TOKEN_SETTING);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // MaxRetriesOnError lets the SDK retry failing requests up to three times
                    // before an exception reaches these methods.
                    var cfg = new DropboxClientConfig("TallaTec")
                    {
                        MaxRetriesOnError = 3,
                    };

                    var refreshToken = Config.GetValue<string>(REFRESH_TOKEN_SETTING);
                    // With a refresh token, the SDK can renew expired access tokens itself.
                    // Without one, the stored access token is used as is.
                    if (string.IsNullOrEmpty(refreshToken))
                    {
                        _client = new DropboxClient(accessToken, cfg);
                    }
                    else
                    {
                        _client = new DropboxClient(refreshToken, APP_KEY, cfg);
                    }
                }
                else
                {
                    throw new SyncException(SyncException.WRONG_CREDENTIALS, new Exception("Failed to load token"));
                }
            }
        }

        /// <summary>
        /// Returns true whenever the account call succeeds, even if the name or email is null.
        /// </summary>
        public override bool TryGetUserInfo(out string userName, out string userEmail)
        {
            D.Func();

            try
            {
                var account = _client.Users.GetCurrentAccountAsync().Result;
                userName = account.Name?.DisplayName;
                userEmail = account.Email;
                return true;
            }
            catch (Exception ex)
            {
                D.Error(ex);
            }

            userName = null;
            userEmail = null;
            return false;
        }

        /// <summary>
        /// Dropbox paths start with a slash, so "a.db" becomes "/a.db".
        /// </summary>
        private string GetRemoteFileName(string fileName)
        {
            return "/" + fileName;
        }

        public override string GetFileRevision(string fileName)
        {
            D.Func(fileName);

            try
            {
                // A folder at this path casts to null, so it yields a null revision rather than an
                // error.
                var metadata = _client.Files.GetMetadataAsync(GetRemoteFileName(fileName)).Result;
                return GetFileRevision(metadata as FileMetadata);
            }
            catch (Exception ex)
            {
                if (IsFileNotFound(ex))
                {
                    return null;
                }
                else
                {
                    HandleException(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Unwraps the AggregateException from Result and recognizes a not_found path error from
        /// GetMetadata or DeleteV2.
        /// </summary>
        private bool IsFileNotFound(Exception ex)
        {
            if (ex is AggregateException ae)
            {
                ex = ae.InnerException;
            }

            if (ex is ApiException<GetMetadataError> gme)
            {
                return gme.ErrorResponse.IsPath && gme.ErrorResponse.AsPath.Value.IsNotFound;
            }

            if (ex is ApiException<DeleteError> de)
            {
                return de.ErrorResponse.IsPathLookup && de.ErrorResponse.AsPathLookup.Value.IsNotFound;
            }

            return false;
        }


        /// <summary>
        /// Returns the Dropbox rev string. A file without one throws, and null metadata gives null.
        /// </summary>
        private string GetFileRevision(FileMetadata metadata)
        {
            if (metadata != null)
            {
                if (!string.IsNullOrEmpty(metadata.Rev))
                {
                    return metadata.Rev;
                }
                else
                {
                    throw new Exception("Failed to get file revision");
                }
            }
            else
            {
                return null;
            }
        }

        public override Byte[] DownloadFile(string fileName)
        {
            D.Func(fileName);

            try
            {
                return _client.Files.DownloadAsync(GetRemoteFileName(fileName)).Result.GetContentAsByteArrayAsync()
                    .Result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return null;
        }

        public override string UploadFile(string fileName, Byte[] data, string revision)
        {
            D.Func(fileName);

            // This call sits outside the try because GetFileRevision already turns its failures
            // into SyncException. Null means the file does not exist yet, so the upload creates
            // it.
            var rev = GetFileRevision(fileName);

            try
            {
                // Example: the caller saved rev r1 and another device has since uploaded r2, so
                // the revisions differ and nothing is written.
                if (rev != null && rev != revision)
                {
                    throw new Exception("Revisions do not match");
                }

                return UploadFile(fileName, data);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return null;
        }

        public override string OverwriteFile(string fileName, Byte[] data)
        {
            D.Func(fileName);

            try
            {
                return UploadFile(fileName, data);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return null;
        }

        /// <summary>
        /// Overwrite mode replaces any existing file, and the returned metadata supplies the new
        /// rev for the next comparison.
        /// </summary>
        private string UploadFile(string fileName, Byte[] data)
        {
            D.Func(fileName);

            using (var stream = new MemoryStream(data))
            {
                var updated = _client.Files.UploadAsync(
                    GetRemoteFileName(fileName),
                    WriteMode.Overwrite.Instance,
                    false, null, false, null, false, null,
                    stream).Result;

                return GetFileRevision(updated);
            }
        }

        private void HandleException(Exception ex)
        {
            D.Func(ex.Message);

            // Result wraps SDK errors in AggregateException, so the inner exception decides the
            // category.
            if (ex is AggregateException ae)
            {
                ex = ae.InnerException;
            }

            if (ex is AccessException || ex is AuthException)
            {
                // Clears the stored tokens, so the next Prepare fails until a new sign-in stores
                // fresh ones.
                Reset();
                throw new SyncException(SyncException.WRONG_CREDENTIALS, ex);
            }

            throw new SyncException(SyncException.NO_INTERNET, ex);
        }

        public override List<string> ListDatabases()
        {
            D.Func();

            try
            {
                var names = new List<string>();

                // An empty path means the root folder in the Dropbox API.
                var list = _client.Files.ListFolderAsync("").Result;
                foreach (var child in list.Entries)
                {
                    // Folders are skipped even if their names pass database validation.
                    if (child is FileMetadata && DatabaseUtils.ValidateDatabaseFileName(child.Name))
                    {
                        names.Add(child.Name);
                    }
                }

                return names;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return null;
        }

        public override void DeleteFile(string fileName)
        {
            D.Func(fileName);

            try
            {
                var _ = _client.Files.DeleteV2Async(GetRemoteFileName(fileName)).Result;
            }
            catch (Exception ex)
            {
                if (!IsFileNotFound(ex))
                {
                    HandleException(ex);
                }
            }
        }

        private const string APP_KEY = "YOUR_DROPBOX_APP_KEY";
        /// <summary>
        /// Static, so a new sign-in attempt can stop a listener left by an earlier one, even from
        /// another driver instance.
        /// </summary>
        private static HttpListener _listener;
        private const string HOME_FOLDER = "";

        private static readonly string[] SCOPES = new[]
            { "account_info.read", "files.metadata.write", "files.metadata.read", "files.content.write", "files.content.read" };

        /// <summary>
        /// HttpListener prefixes must end with a slash. The redirect URL sits under this prefix, so
        /// the same listener catches the callback.
        /// </summary>
        private const string REDIRECT_HOST = "http://localhost:19757/";
        private const string REDIRECT_URL = "http://localhost:19757/authorize";

        private DropboxClient _client;

        private const string ACCESS_TOKEN_SETTING = "dropbox_access_token";
        private const string REFRESH_TOKEN_SETTING = "dropbox_refresh_token";
    }
}
