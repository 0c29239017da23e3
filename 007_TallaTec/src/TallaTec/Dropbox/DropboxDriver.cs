/*
 * Connects the password database to Dropbox. Authenticate opens the browser for a PKCE
 * authorization-code sign-in, catches the redirect on a local HTTP listener, and saves the tokens.
 * Prepare must run before any file call: it builds the client once from the saved tokens, using
 * the refresh token when one was saved. The revision of a file is its Dropbox rev, which
 * UploadFile checks before overwriting. Access or auth errors delete the saved tokens and throw
 * AccessDenied; other errors throw Internal.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Users;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Support;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace TallaTec.Dropbox
{
    public class DropboxDriver : CloudDriver
    {
        /// <summary>
        /// Static, so a new sign-in in any instance can stop a listener still waiting on the
        /// redirect port.
        /// </summary>
        private static HttpListener _listener;
        private DropboxClient _client;

        private const string APP_KEY = "YOUR_APP_KEY";
        private static readonly string[] SCOPES = {
            "account_info.read", "files.metadata.write", "files.metadata.read", "files.content.write", "files.content.read" };

        private const string STORAGE_NAME = "Dropbox2";
        private const string STORAGE_KEY = "STORAGE_KEY_PLACEHOLDER";

        private const string HOME_FOLDER = "/";

        /// <summary>
        /// Listener prefix; HttpListener needs the trailing slash, and the prefix must cover the
        /// authorize path below.
        /// </summary>
        private const string REDIRECT_HOST = "http://localhost:19757/";
        private const string REDIRECT_URL = "http://localhost:19757/authorize";

        public DropboxDriver()
        {
            D.Func();
        }

        public override void Authenticate(Window window)
        {
            D.Func();

            // Runs off the calling thread because GetAccessTokens blocks until the browser
            // redirect arrives; the outcome is reported only through the notify methods.
            Task.Run(() =>
                    {
                        try
                        {
                            var accessToken = GetAccessTokens();
                            if (accessToken != null)
                            {
                                // Saved as one element (access token) or two (access, refresh);
                                // Prepare depends on this order.
                                AuthStorageUtils.SaveTokens(STORAGE_NAME, STORAGE_KEY, accessToken);
                                NotifyAuthenticationCompleted();
                            }
                            else
                            {
                                NotifyAuthenticationFailed(new Exception("Failed to obtain access token"));
                            }
                        }
                        catch (Exception e)
                        {
                            D.Error(e);
                            NotifyAuthenticationFailed(e);
                        }
                    }
            );
        }

        private string[] GetAccessTokens()
        {
            D.Func();

            // stop previous active listener
            _listener?.Stop();

            // start a loopback HTTP server to listen for redirects
            _listener = new HttpListener();
            _listener.Prefixes.Add(REDIRECT_HOST);
            _listener.Start();

            D.Print("Listening redirect on " + REDIRECT_HOST);

            // auto-generate some CSRF protection for our request
            var state = Guid.NewGuid().ToString("N");

            // The flow keeps the code verifier it creates, so the same object must handle the
            // returned code below.
            var pkce = new PKCEOAuthFlow();

            // Opens the default browser on the authorize URL; the redirect URI given here must
            // equal the one passed to ProcessCodeFlowAsync.
            Process.Start(
                pkce.GetAuthorizeUri(OAuthResponseType.Code,
                        APP_KEY,
                        "http://localhost:19757/authorize",
                        state,
                        false,
                        false,
                        null,
                        false,
                        TokenAccessType.Online,
                        SCOPES,
                        IncludeGrantedScopes.None)
                    .ToString());

            // wait for the inbound redirect from the Dropbox server (from the user's web browser)
            var context = _listener.GetContextAsync().Result;

            //Send an HTTP Response to the browser to notify the user to close the browser and go back to the app.
            //You SHOULD send this response BEFORE processing and exchanging the token as the token process returns HTTP response.
            var response = context.Response;
            var responseString = string.Format("<html><body>Please return to the app.</body></html>");
            var buffer = Encoding.UTF8.GetBytes(responseString);
            response.ContentLength64 = buffer.Length;
            var responseOutput = response.OutputStream;
            // The listener is stopped only after the page is written, so the browser gets its
            // reply first.
            responseOutput.WriteAsync(buffer, 0, buffer.Length).ContinueWith(task =>
            {
                responseOutput.Close();
                _listener.Stop();
            });

            // bring app window to the front
            WindowModel.Instance.Activate();

            // `localhost:19757/authorize?code=123456&state=...`
            var uri = context.Request.Url;

            // Check that state matches what we originally passed.
            var tokenResult = pkce.ProcessCodeFlowAsync(uri,
                                                        APP_KEY,
                                                        "http://localhost:19757/authorize",
                                                        state).Result;

            // Two elements when a refresh token came back, one without it, and null when there is
            // no access token, which Authenticate reports as a failure.
            if (!string.IsNullOrEmpty(tokenResult.AccessToken))
            {
                if (!string.IsNullOrEmpty(tokenResult.RefreshToken))
                {
                    return new[] { tokenResult.AccessToken, tokenResult.RefreshToken };
                }
                return new[] { tokenResult.AccessToken };
            }

            return null;
        }

        /// <summary>
        /// Dropping _client makes the next Prepare reload tokens; with them deleted, Prepare throws
        /// AccessDenied until a new sign-in.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            _client = null;

            AuthStorageUtils.DeleteTokens(STORAGE_NAME);
        }

        public override void Prepare()
        {
            D.Func();

            // The client is built once and reused; tokens saved later are used only after Reset
            // clears it.
            if (_client == null)
            {
                var tokens = AuthStorageUtils.LoadTokens(STORAGE_NAME, STORAGE_KEY);
                if (tokens != null && tokens.Length >= 1)
                {
                    var config = new DropboxClientConfig("TallaTec")
                    {
                        MaxRetriesOnError = 3
                    };

                    // With one token, the client uses that access token as is; with two, it gets
                    // the refresh token and app key and can obtain new access tokens itself.
                    if (tokens.Length == 1)
                    {
                        _client = new DropboxClient(tokens[0], config);
                    }
                    else
                    {
                        _client = new DropboxClient(tokens[1], APP_KEY, config);
                    }
                }
                else
                {
                    throw new SyncException(SyncException.Error.AccessDenied, new Exception("Failed to load token"));
                }
            }
        }

        public override bool TryGetUserInfo(out string userName, out string userEmail)
        {
            D.Func();

            try
            {
                var task = _client.Users.GetCurrentAccountAsync();

                var account = task.Result;
                // Returns true whenever the account call succeeds, even if the name is null.
                userName = account.Name != null ? account.Name.DisplayName : null;
                userEmail = account.Email;

                return true;
            }
            catch (Exception e)
            {
                D.Error(e);

                userName = null;
                userEmail = null;
            }

            return false;
        }

        private string GetRemoteFileName(string fileName)
        {
            // Paths are rooted at "/", so "x.db" becomes "/x.db".
            return HOME_FOLDER + fileName;
        }

        public override string GetFileRevision(string fileName)
        {
            D.Func(fileName);

            try
            {
                var task = _client.Files.GetMetadataAsync(GetRemoteFileName(fileName));

                var metadata = task.Result;

                // Metadata that is not file metadata turns into null and is reported as no file.
                return GetFileRevision(metadata as FileMetadata);
            }
            catch (Exception e)
            {
                if (IsFileNotFound(e))
                {
                    return null;
                }

                HandleException(e);
            }

            return null;
        }

        private bool IsFileNotFound(Exception ex)
        {
            // Calls made with .Result wrap errors in AggregateException; only its first inner
            // exception is checked, and only a path-not-found from the metadata call counts as
            // missing.
            if (ex is AggregateException)
            {
                ex = (ex as AggregateException).InnerException;
            }

            if (ex is ApiException<GetMetadataError>)
            {
                var exception = ex as ApiException<GetMetadataError>;

                return exception.ErrorResponse.IsPath && exception.ErrorResponse.AsPath.Value.IsNotFound;
            }

            return false;
        }

        private string GetFileRevision(FileMetadata metadata)
        {
            if (metadata != null)
            {
                if (!string.IsNullOrEmpty(metadata.Rev))
                {
                    return metadata.Rev;
                }

                // A file entry without a rev cannot take part in revision checks, so it throws.
                throw new Exception("Failed to get file revision");
            }

            return null;
        }

        public override byte[] DownloadFile(string fileName)
        {
            D.Func(fileName);

            try
            {
                var task = _client.Files.DownloadAsync(GetRemoteFileName(fileName));

                var result = task.Result;

                // The whole content is read into a byte array; failures always throw through
                // HandleException.
                return result.GetContentAsByteArrayAsync().Result;
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return null;
        }

        public override string UploadFile(string fileName, byte[] data, string revision)
        {
            D.Func(fileName);

            // Kept outside the try so its SyncException is not passed to HandleException again,
            // which would rethrow it as Internal.
            var currentRevision = GetFileRevision(fileName);

            try
            {
                // Upload goes ahead only when the file is missing or still has the caller's rev.
                if (currentRevision != null && currentRevision != revision)
                {
                    throw new Exception("Revisions do not match");
                }

                return UploadFile(fileName, data);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return null;
        }

        public override string OverwriteFile(string fileName, byte[] data)
        {
            D.Func(fileName);

            try
            {
                return UploadFile(fileName, data);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return null;
        }

        private string UploadFile(string fileName, byte[] data)
        {
            D.Func(fileName);

            using (var stream = new System.IO.MemoryStream(data))
            {
                // Overwrite mode replaces whatever is at the path without renaming; any revision
                // check has already been done by the caller.
                var task = _client.Files.UploadAsync(GetRemoteFileName(fileName), WriteMode.Overwrite.Instance, false, null, false, null, false, null, stream);

                var metadata = task.Result;

                return GetFileRevision(metadata);
            }
        }

        /// <summary>
        /// Always throws. An access or auth error first deletes the saved tokens, so the user has
        /// to sign in again.
        /// </summary>
        private void HandleException(Exception ex)
        {
            D.Func(ex.Message);

            if (ex is AggregateException)
            {
                ex = (ex as AggregateException).InnerException;
            }

            if (ex is AccessException || ex is AuthException)
            {
                Reset();

                throw new SyncException(SyncException.Error.AccessDenied, ex);
            }
            else
            {
                throw new SyncException(SyncException.Error.Internal, ex);
            }
        }
    }
}
