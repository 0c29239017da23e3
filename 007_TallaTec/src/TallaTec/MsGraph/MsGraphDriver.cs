/*
 * Connects the password database to OneDrive through Microsoft Graph. Sign-in and token refresh go
 * through an MSAL public client whose token cache MsGraphStore saves and reloads. Authenticate
 * runs the browser sign-in once and saves the account identifier in settings. Prepare must run
 * before any other call: it gets a fresh access token for that account without prompting, builds
 * the Graph client on first use, and on its first call tries to move the database into the app
 * folder. File revisions are SHA-1 hashes or last-modified timestamps, and every failure leaves as
 * a SyncException, AccessDenied for 401 or 403 and Internal otherwise.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using TallaTec.Models;
using TallaTec.Properties;
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace TallaTec.MsGraph
{
    public class MsGraphDriver : CloudDriver
    {
        /// <summary>
        /// MSAL client shared by Authenticate, Prepare, GetAccount and Reset; its token cache is
        /// hooked to MsGraphStore in the constructor.
        /// </summary>
        private IPublicClientApplication _clientApp;
        private GraphServiceClient _client;
        /// <summary>
        /// The request delegate built in CreateClient reads this field on every request, so a token
        /// stored by Prepare applies to later calls without rebuilding _client.
        /// </summary>
        private string _accessToken;

        /// <summary>
        /// Starts true and is cleared by the first Prepare that gets a token, so Migrate runs at
        /// most once per driver instance.
        /// </summary>
        private bool _shouldMigrate;

        private const string CLIENT_ID = "YOUR_CLIENT_ID";
        private static string TENANT = "common";
        private static string REDIRECT_URI = "https://login.microsoftonline.com/common/oauth2/nativeclient";
        /// <summary>
        /// The same scopes are asked for interactively and silently; offline_access is the OAuth
        /// scope that lets a refresh token be issued so later sign-ins can be silent.
        /// </summary>
        private static readonly string[] SCOPES = {
            "openid", "offline_access", "profile", "User.ReadBasic.All", "Files.ReadWrite.AppFolder", "Files.ReadWrite" };

        public MsGraphDriver()
        {
            D.Func();

            _shouldMigrate = true;

            _clientApp = PublicClientApplicationBuilder.Create(CLIENT_ID)
                .WithRedirectUri(REDIRECT_URI)
                .WithAuthority(AzureCloudInstance.AzurePublic, TENANT)
                .Build();

            // Hooked up before any token call, so the first silent request can see tokens saved in
            // an earlier session.
            MsGraphStore.EnableSerialization(_clientApp.UserTokenCache);
        }

        public override void Authenticate(Window window)
        {
            D.Func();

            // The window handle parents the sign-in UI; the outcome is reported from the
            // continuation through NotifyAuthenticationCompleted or NotifyAuthenticationFailed.
            _clientApp.AcquireTokenInteractive(SCOPES)
                .WithParentActivityOrWindow(new WindowInteropHelper(window).Handle)
                .ExecuteAsync().ContinueWith(task =>
                {
                    D.Func();

                    try
                    {
                        // Result rethrows a failed or cancelled sign-in wrapped in
                        // AggregateException, which the catch below reports as a failure.
                        var result = task.Result;

                        _accessToken = result.AccessToken;

                        // GetAccount later uses this identifier to find the account in the cache
                        // restored from disk; Save keeps it across restarts.
                        Settings.Default.MsGraphAccountId = result.Account.HomeAccountId.Identifier;
                        Settings.Default.Save();

                        _client = CreateClient();

                        NotifyAuthenticationCompleted();
                    }
                    catch (Exception e)
                    {
                        D.Error(e);

                        NotifyAuthenticationFailed(e);
                    }
                });
        }

        private GraphServiceClient CreateClient()
        {
            D.Func();

            // The Bearer header is set when each request is sent, from whatever _accessToken holds
            // at that moment.
            return new GraphServiceClient(
                new DelegateAuthenticationProvider(
                    requestMessage =>
                    {
                        requestMessage.Headers.Authorization =
                            new AuthenticationHeaderValue("Bearer", _accessToken);

                        return Task.FromResult(0);
                    }
                )
            );
        }

        public override void Prepare()
        {
            D.Func();

            try
            {
                // GetAccount throws when no account was saved or the cache has lost it; that
                // failure, or MSAL needing the user again, becomes AccessDenied below.
                var task = _clientApp.AcquireTokenSilent(SCOPES, GetAccount()).ExecuteAsync();
                var result = task.Result;

                if (result.AccessToken != null)
                {
                    _accessToken = result.AccessToken;
                }
                else
                {
                    throw new Exception("Failed to refresh token");
                }

                if (_client == null)
                {
                    _client = CreateClient();
                }
            }
            catch (Exception e)
            {
                throw new SyncException(SyncException.Error.AccessDenied, e);
            }

            // Runs only after _client exists, because Migrate uses it; Migrate logs its own
            // errors, so Prepare still succeeds when the move fails.
            if (_shouldMigrate)
            {
                _shouldMigrate = false;

                Migrate("TallaTec.db");
            }
        }

        private void Migrate(string fileName)
        {
            D.Func();

            try
            {
                // The move is tried only when the app folder has no file of that name, so an
                // existing file is never replaced; a lookup error other than not-found throws
                // SyncException, which the catch below only logs.
                if (GetFileRevision(fileName) == null)
                {
                    // move old files in new folder
                    var root = _client.Me.Drive.Special.AppRoot.Request()
                    .Select("name,id,parentReference")
                    .GetAsync().Result;

                    var newItem = new DriveItem();
                    newItem.Name = fileName;
                    newItem.ParentReference = new ItemReference();
                    newItem.ParentReference.Id = root.Id;


                    // The old location is the app root's parent folder name, then a fixed
                    // subfolder, then the file name.
                    var oldPath = root.ParentReference.Name + "/TallaTec Password Manager/" + fileName;

                    // Updating the old item with a new name and parent moves it into the app root;
                    // if nothing is at the old path the request fails and is only logged.
                    var item = _client.Drive.Root
                        .ItemWithPath(oldPath)
                        .Request()
                        .UpdateAsync(newItem).Result;
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        /// <summary>
        /// Throws a plain Exception in both failure cases; Prepare turns it into AccessDenied and
        /// Reset only logs it.
        /// </summary>
        private Microsoft.Identity.Client.IAccount GetAccount()
        {
            D.Func();

            if (string.IsNullOrEmpty(Settings.Default.MsGraphAccountId))
            {
                throw new Exception("Failed to restore account id");
            }

            var account = _clientApp.GetAccountAsync(Settings.Default.MsGraphAccountId).Result;

            if (account == null)
            {
                throw new Exception("Failed to restore account");
            }

            return account;
        }

        /// <summary>
        /// The saved account id is cleared even when removing the account fails, so the next
        /// Prepare fails in GetAccount until Authenticate runs again.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            try
            {
                // delete stored credentials

                _clientApp.RemoveAsync(GetAccount()).Wait();
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            Settings.Default.MsGraphAccountId = null;
            Settings.Default.Save();
        }

        public override bool TryGetUserInfo(out string userName, out string userEmail)
        {
            D.Func();

            userName = null;
            userEmail = null;

            try
            {
                // On any error both outputs stay null and the result is false; a user without a
                // display name also gives false.
                var user = _client.Me.Request().GetAsync().Result;

                userName = user.DisplayName;
                userEmail = user.UserPrincipalName;
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return userName != null;
        }

        /// <summary>
        /// Null means the file does not exist; any other error is thrown as SyncException by
        /// HandleException.
        /// </summary>
        public override string GetFileRevision(string fileName)
        {
            D.Func(fileName);

            try
            {
                var item = _client.Me.Drive.Special.AppRoot
                    .ItemWithPath(GetRemoteFileName(fileName))
                    .Request()
                    .Select("name,id,lastModifiedDateTime,file")
                    .GetAsync().Result;

                return GetFileRevision(item);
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

        private string GetRemoteFileName(string fileName)
        {
            return fileName;
        }

        /// <summary>
        /// Calls made with .Result wrap Graph errors in AggregateException, so the status code is
        /// read from InnerException; any 404 counts as a missing file.
        /// </summary>
        private bool IsFileNotFound(Exception ex)
        {
            var serviceException = ex.InnerException as ServiceException;
            return serviceException != null &&
                   serviceException.StatusCode == HttpStatusCode.NotFound;
        }

        /// <summary>
        /// The content hash is preferred; without it the last-modified time is used, in the
        /// round-trip "o" format. A null item gives null, and an item with neither value throws.
        /// </summary>
        private string GetFileRevision(DriveItem item)
        {
            if (item != null)
            {
                if (item.File != null && item.File.Hashes != null && !string.IsNullOrEmpty(item.File.Hashes.Sha1Hash))
                {
                    return item.File.Hashes.Sha1Hash;
                }

                if (item.LastModifiedDateTime.HasValue)
                {
                    return item.LastModifiedDateTime.Value.ToString("o");
                }

                throw new Exception("Failed to get file revision");
            }

            return null;
        }

        public override byte[] DownloadFile(string fileName)
        {
            try
            {
                using (var stream = _client.Me.Drive.Special.AppRoot
                    .ItemWithPath(GetRemoteFileName(fileName))
                    .Content
                    .Request()
                    .GetAsync().Result)
                {
                    // The whole file is read into memory; on failure HandleException always
                    // throws, so the final return is never reached.
                    return Support.StreamUtils.ReadFully(stream);
                }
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
                var uploadedProperties = new DriveItemUploadableProperties();
                // The "replace" conflict behavior lets the session overwrite a file already at
                // this path instead of failing.
                uploadedProperties.AdditionalData = new System.Collections.Generic.Dictionary<string, object> { { "@microsoft.graph.conflictBehavior", "replace" } } as System.Collections.Generic.IDictionary<string, object>;

                var session = _client.Me.Drive.Special.AppRoot
                    .ItemWithPath(GetRemoteFileName(fileName))
                    .CreateUploadSession(uploadedProperties)
                    .Request().PostAsync().Result;

                var task = new LargeFileUploadTask<DriveItem>(session, stream);
                // No progress reporter is passed, and the task tries each slice up to 3 times.
                var response = task.UploadAsync(null, 3).Result;
                if (response.UploadSucceeded)
                {
                    // The revision is built the same way as GetFileRevision builds it, so callers
                    // can compare it with later lookups.
                    return GetFileRevision(response.ItemResponse);
                }

                throw new Exception("Failed to upload file");
            }
        }

        public override string UploadFile(string fileName, byte[] data, string revision)
        {
            D.Func(fileName);

            // Kept outside the try so its SyncException keeps its error kind; inside,
            // HandleException would find no ServiceException in it and rethrow it as Internal.
            var currentRevision = GetFileRevision(fileName);

            try
            {
                // Upload goes ahead only when the file is missing or still has the caller's
                // revision. For example, caller "A" and remote "B" throw here and end up as an
                // Internal SyncException.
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

        /// <summary>
        /// Unlike UploadFile, there is no revision check; whatever is stored remotely is replaced.
        /// </summary>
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

        /// <summary>
        /// Always throws. Exceptions raised by this class, such as a revision mismatch, have no
        /// ServiceException inside and become Internal.
        /// </summary>
        private void HandleException(Exception ex)
        {
            D.Func();

            D.Error(ex);

            var serviceException = ex.InnerException as ServiceException;
            if (serviceException != null)
            {
                if (serviceException.StatusCode == HttpStatusCode.Unauthorized ||
                    serviceException.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new SyncException(SyncException.Error.AccessDenied, ex);
                }
            }

            throw new SyncException(SyncException.Error.Internal, ex);
        }
    }
}
