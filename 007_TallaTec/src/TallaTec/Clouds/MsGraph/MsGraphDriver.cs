/*
 * Connects the password manager to a Microsoft account's OneDrive app folder through MSAL and the
 * Graph SDK. The constructor builds an MSAL public client whose token cache is loaded from and
 * saved back to the Config store as base64 text on every cache access, so sign-in persists across
 * runs. Authenticate signs in interactively and records the account id. Prepare must run before
 * any file call: it silently refreshes the access token, which the Graph client reads on each
 * request. File operations address items by name under the app root, report revisions as a SHA-1
 * hash or a timestamp, and turn failures into SyncException codes through HandleException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using TallaTec.Database;
using TallaTec.Support;
using Convert = System.Convert;
using IAccount = Microsoft.Identity.Client.IAccount;

namespace TallaTec.Clouds.MsGraph
{
    public class MsGraphDriver : CloudDriver
    {
        private const string CLIENT_ID = "YOUR_MSGRAPH_CLIENT_ID";

        private const string ACCOUNT_ID_SETTING = "msgraph_account_id";
        private const string TOKEN_CACHE_SETTING = "msgraph_token_cache";
        private const string FULL_SCOPES_SETTING = "msgraph_full_scope";

        /// <summary>
        /// Home account identifier from the last interactive sign-in. GetAccount uses it to find
        /// the cached MSAL account, and a null or empty value makes GetAccount throw.
        /// </summary>
        private string AccountId
        {
            get => Config.GetValue<string>(ACCOUNT_ID_SETTING);
            set => Config.SetValue(ACCOUNT_ID_SETTING, value);
        }

        /// <summary>
        /// Set to true once an interactive sign-in with FULL_SCOPES succeeds, so that Prepare
        /// silently requests the same larger scope set. It defaults to false and Migrate never sets
        /// it, so a migrated account refreshes with SCOPES.
        /// </summary>
        private bool IsFullScopes
        {
            get => Config.GetValue(FULL_SCOPES_SETTING, false);
            set => Config.SetValue(FULL_SCOPES_SETTING, value);
        }

        private IPublicClientApplication _clientApp;
        private GraphServiceClient _client;
        /// <summary>
        /// Latest access token. The Graph client's authentication delegate reads this field on
        /// every request, so Prepare can swap in a refreshed token without rebuilding the client.
        /// </summary>
        private string _accessToken;

        public MsGraphDriver(Cloud cloud, bool shouldMigrate) : base(cloud, shouldMigrate)
        {
            D.Func();

            // Uses the common authority and the native-client redirect URI declared at the bottom
            // of the class.
            _clientApp = PublicClientApplicationBuilder
                .Create(CLIENT_ID)
                .WithRedirectUri(REDIRECT_URI)
                .WithAuthority(AzureCloudInstance.AzurePublic, TENANT)
                .Build();

            // The cache hooks must be in place before any token call, so that the first
            // AcquireTokenSilent in Prepare sees the persisted cache.
            EnableSerialization(_clientApp.UserTokenCache);
        }

        protected override void Migrate()
        {
            D.Func();
            // Copies the account id from the old application settings; without it, GetAccount
            // cannot find the cached account after migration.
            Config.SetValue(ACCOUNT_ID_SETTING, Properties.Settings.Default.MsGraphAccountId);

            var old = AuthStorageUtils.LoadData("MsGraph", "YOUR_LEGACY_MSGRAPH_STORAGE_KEY");
            if (old != null)
            {
                // Stored as base64 in the same setting that BeforeAccessNotification decodes, so
                // these bytes are later passed to DeserializeMsalV3.
                var file = Convert.ToBase64String(old);
                Config.SetValue(TOKEN_CACHE_SETTING, file);
            }
        }

        public void EnableSerialization(ITokenCache tokenCache)
        {
            D.Func();
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        /// <summary>
        /// MSAL calls this before it reads or writes the token cache, and it reloads the cache from
        /// the setting each time. A missing or empty setting leaves the in-memory cache untouched.
        /// </summary>
        public void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            D.Func();

            var data = Config.GetValue<string>(TOKEN_CACHE_SETTING);
            if (!string.IsNullOrEmpty(data))
            {
                var bytes = Convert.FromBase64String(data);
                args.TokenCache.DeserializeMsalV3(bytes);
            }
        }

        /// <summary>
        /// MSAL calls this after cache access. Writing only when HasStateChanged is set skips plain
        /// reads, while new or refreshed tokens are saved at once.
        /// </summary>
        public void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            D.Func();

            if (args.HasStateChanged)
            {
                var bytes = args.TokenCache.SerializeMsalV3();
                var data = Convert.ToBase64String(bytes);
                Config.SetValue(TOKEN_CACHE_SETTING, data);
            }
        }

        /// <summary>
        /// Returns at once. The continuation runs when the user finishes or cancels the MSAL window
        /// and reports the outcome through the notify methods, possibly on a worker thread.
        /// </summary>
        public override void Authenticate(Window window)
        {
            D.Func();

            // Passing the window handle makes the app window the parent of the MSAL sign-in
            // dialog.
            _clientApp.AcquireTokenInteractive(FULL_SCOPES)
                .WithParentActivityOrWindow((new WindowInteropHelper(window)).Handle)
                .ExecuteAsync().ContinueWith(task =>
                {
                    D.Func();

                    try
                    {
                        // Result rethrows a failed or cancelled sign-in as an exception, and the
                        // catch turns that into NotifyAuthenticationFailed.
                        var result = task.Result;
                        _accessToken = result.AccessToken;
                        AccountId = result.Account.HomeAccountId.Identifier;
                        // Recorded before the client is built, so later Prepare calls ask for the
                        // same scope set the user consented to.
                        IsFullScopes = true;
                        _client = CreateClient();
                        NotifyAuthenticationCompleted();
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                        NotifyAuthenticationFailed(ex);
                    }
                });
        }

        /// <summary>
        /// The delegate reads the driver's field rather than a captured token value, so each
        /// request carries whatever _accessToken holds when it is sent.
        /// </summary>
        private GraphServiceClient CreateClient()
        {
            D.Func();

            return new GraphServiceClient(
                new DelegateAuthenticationProvider((requestMessage) =>
                {
                    requestMessage.Headers.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);

                    return Task.FromResult(0);
                }));
        }

        /// <summary>
        /// File operations assume _client exists, so this must succeed first. Silent acquisition
        /// returns a cached token or redeems the refresh token, and it needs the account that
        /// GetAccount restores.
        /// </summary>
        public override void Prepare()
        {
            D.Func();

            try
            {
                var scopes = IsFullScopes ? FULL_SCOPES : SCOPES;

                var result = _clientApp
                    .AcquireTokenSilent(scopes, GetAccount())
                    .ExecuteAsync().Result;

                if (result.AccessToken != null)
                {
                    _accessToken = result.AccessToken;
                }
                else
                {
                    throw new Exception("Failed to refresh token");
                }

                // After a restart, _client is null because Authenticate has not run; it is built
                // here on first use only.
                if (_client == null)
                {
                    _client = CreateClient();
                }
            }
            catch (Exception ex)
            {
                // Result wraps failures in AggregateException, and MSAL may nest them further, so
                // the innermost exception decides the code.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }

                // Only a DNS resolution failure counts as no internet. Every other failure,
                // including a missing account id or a rejected refresh, is reported as
                // WRONG_CREDENTIALS.
                if (ex is WebException we && we.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    throw new SyncException(SyncException.NO_INTERNET, ex);
                }
                else
                {
                    throw new SyncException(SyncException.WRONG_CREDENTIALS, ex);
                }
            }
        }

        private IAccount GetAccount()
        {
            D.Func();

            if (string.IsNullOrEmpty(AccountId))
            {
                throw new Exception("Failed to restore account id");
            }

            var account = _clientApp.GetAccountAsync(AccountId).Result;
            if (account == null)
            {
                throw new Exception("Failed to restore account");
            }

            return account;
        }

        /// <summary>
        /// Clears only the stored account id. The next Prepare then fails in GetAccount and reports
        /// WRONG_CREDENTIALS.
        /// </summary>
        public override void Reset()
        {
            D.Func();
            AccountId = null;
        }

        /// <summary>
        /// Success means the display name was non-null; the email may still be null. Any failure,
        /// including a null _client before Prepare or Authenticate, is logged and returns false.
        /// </summary>
        public override bool TryGetUserInfo(out string userName, out string userEmail)
        {
            D.Func();

            userName = null;
            userEmail = null;

            try
            {
                var user = _client.Me.Request().GetAsync().Result;
                userName = user.DisplayName;
                userEmail = user.UserPrincipalName;
            }
            catch (Exception ex)
            {
                D.Error(ex);
            }

            return userName != null;
        }

        public override string GetFileRevision(string fileName)
        {
            D.Func(fileName);

            try
            {
                // Selecting only these fields keeps the response small while still carrying the
                // hash and timestamp that GetFileRevision(DriveItem) needs.
                var item = _client.Me.Drive.Special.AppRoot
                    .ItemWithPath(GetRemoteFileName(fileName))
                    .Request()
                    .Select("name,id,lastModifiedDateTime,file")
                    .GetAsync().Result;

                return GetFileRevision(item);
            }
            catch (Exception ex)
            {
                // A missing file has no revision, and null lets UploadFile treat the upload as a
                // new file.
                if (IsFileNotFound(ex))
                {
                    return null;
                }
                else
                {
                    // HandleException always throws, so the return after the catch is never
                    // reached at run time.
                    HandleException(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Identity mapping: names are used as paths relative to the app root folder.
        /// </summary>
        private string GetRemoteFileName(string fileName)
        {
            return fileName;
        }

        private bool IsFileNotFound(Exception ex)
        {
            // Checks the inner exception because Result wraps the Graph ServiceException in an
            // AggregateException.
            return ex.InnerException is ServiceException se
                   && se.StatusCode == HttpStatusCode.NotFound;
        }

        /// <summary>
        /// Prefers the SHA-1 content hash and falls back to the last-modified time in round-trip
        /// ISO 8601 form. An item with neither throws, and a null item gives null. Revisions are
        /// only compared as strings for equality.
        /// </summary>
        private string GetFileRevision(DriveItem item)
        {
            if (item != null)
            {
                if (item.File?.Hashes != null && !string.IsNullOrEmpty(item.File.Hashes.Sha1Hash))
                {
                    return item.File.Hashes.Sha1Hash;
                }
                else if (item.LastModifiedDateTime.HasValue)
                {
                    return item.LastModifiedDateTime.Value.ToString("o");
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

        public override byte[] DownloadFile(string fileName)
        {
            try
            {
                // Disposing the content stream after ReadFully releases the HTTP response.
                using (var stream = _client.Me.Drive.Special.AppRoot
                    .ItemWithPath(GetRemoteFileName(fileName))
                    .Content.Request().GetAsync().Result)
                {
                    return StreamUtils.ReadFully(stream);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return null;
        }

        private string UploadFile(string fileName, byte[] data)
        {
            D.Func(fileName);

            using (var stream = new MemoryStream(data))
            {
                // The replace conflict behavior makes the session overwrite an existing item
                // instead of failing or renaming the new one.
                var properties = new DriveItemUploadableProperties
                {
                    ODataType = null,
                    AdditionalData = new System.Collections.Generic.Dictionary<string, object>()
                    {
                        { "@microsoft.graph.conflictBehavior", "replace" }
                    }
                };

                var uploadSession = _client.Me.Drive.Special.AppRoot
                    .ItemWithPath(GetRemoteFileName(fileName))
                    .CreateUploadSession(properties)
                    .Request()
                    .PostAsync().Result;

                // LargeFileUploadTask sends the memory stream to the session URL in byte ranges.
                var uploadTask = new LargeFileUploadTask<DriveItem>(
                    uploadSession, stream);

                var uploadResult = uploadTask.UploadAsync().Result;

                // The revision is taken from the item returned after the last range. It is the
                // value a later UploadFile call compares against.
                if (uploadResult.UploadSucceeded)
                {
                    return GetFileRevision(uploadResult.ItemResponse);
                }
                else
                {
                    throw new Exception("Failed to upload file");
                }
            }
        }

        /// <summary>
        /// Optimistic check: the upload goes ahead only if the file is missing or its current
        /// revision equals the caller's. Example: the caller holds hash A and the server reports
        /// hash B, so the exception is raised and nothing is written.
        /// </summary>
        public override string UploadFile(string fileName, byte[] data, string revision)
        {
            D.Func(fileName);

            // This call sits outside the try because GetFileRevision already maps its own failures
            // to SyncException.
            var rev = GetFileRevision(fileName);

            try
            {
                if (rev != null && rev != revision)
                {
                    // This exception passes through HandleException like any other failure.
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

        /// <summary>
        /// Skips the revision check and always replaces the remote file.
        /// </summary>
        public override string OverwriteFile(string fileName, byte[] data)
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
        /// Always throws. Only a 401 or 403 from the Graph service means wrong credentials;
        /// everything else, including exceptions that are not from the service, becomes
        /// NO_INTERNET.
        /// </summary>
        private void HandleException(Exception ex)
        {
            D.Func();
            D.Error(ex);

            if (ex.InnerException is ServiceException se)
            {
                if (se.StatusCode == HttpStatusCode.Unauthorized
                    || se.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new SyncException(SyncException.WRONG_CREDENTIALS, ex);
                }
            }

            throw new SyncException(SyncException.NO_INTERNET, ex);
        }

        /// <summary>
        /// Lists the children of the app root and keeps only the names that DatabaseUtils accepts
        /// as database files.
        /// </summary>
        public override System.Collections.Generic.List<string> ListDatabases()
        {
            D.Func();

            try
            {
                var names = new System.Collections.Generic.List<string>();

                var request = _client.Me.Drive.Special.AppRoot
                    .Children.Request()
                    .Select("name,id,lastModifiedDateTime,file")
                    .GetAsync().Result;

                foreach (var child in request)
                {
                    if (DatabaseUtils.ValidateDatabaseFileName(child.Name))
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

        /// <summary>
        /// Deleting a file that is already gone counts as success.
        /// </summary>
        public override void DeleteFile(string fileName)
        {
            D.Func(fileName);

            try
            {
                _client.Me.Drive.Special.AppRoot
                    .ItemWithPath(GetRemoteFileName(fileName))
                    .Request()
                    .DeleteAsync().Wait();
            }
            catch (Exception ex)
            {
                if (!IsFileNotFound(ex))
                {
                    HandleException(ex);
                }
            }
        }

        /// <summary>
        /// The common tenant accepts both personal and work or school Microsoft accounts.
        /// </summary>
        private static string TENANT = "common";
        private static string REDIRECT_URI = "https://login.microsoftonline.com/common/oauth2/nativeclient";

        /// <summary>
        /// Used for silent refresh while IsFullScopes is false. It covers app-folder file access,
        /// plus profile, sign-in and offline_access for refresh tokens.
        /// </summary>
        private static readonly string[] SCOPES = new[]
            { "openid", "offline_access", "profile", "User.Read", "Files.ReadWrite.AppFolder" };

        /// <summary>
        /// SCOPES plus Files.ReadWrite; interactive sign-in always requests this set.
        /// </summary>
        private static readonly string[] FULL_SCOPES = new[]
            { "openid", "offline_access", "profile", "User.Read", "Files.ReadWrite.AppFolder", "Files.ReadWrite" };
    }
}
