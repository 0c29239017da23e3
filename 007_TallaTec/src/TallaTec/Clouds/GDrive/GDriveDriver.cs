/*
 * Connects one cloud account to Google Drive: it signs in through the Google auth library, keeps
 * the resulting DriveService, and lists, downloads, uploads and deletes database files. The chosen
 * location, root folder or hidden app-data folder, is kept in the config and decides both the
 * OAuth scope and how every query and new file is scoped. Tokens are stored in the config through
 * GDriveStore; Reset and a new sign-in clear them. File revisions are MD5 checksums, or the
 * modified time when no checksum exists, and UploadFile uses them to refuse to overwrite a changed
 * file. Every failure passes through HandleException and reaches the caller as a SyncException.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using IO = System.IO;
using TallaTec.Database;
using TallaTec.Properties;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using FileStream = System.IO.FileStream;
using File = Google.Apis.Drive.v3.Data.File;
using TallaTec.Windows.GDrive;
using TallaTec.Strings;

namespace TallaTec.Clouds.GDrive
{
    public class GDriveDriver : CloudDriver
    {
        private DriveService _service;

        public const string ROOT_FOLDER_LOCATION = "root_folder";
        public const string APP_FOLDER_LOCATION = "app_folder";
        private const string CONTENT_TYPE = "application/octet-stream";
        private const string CLIENT_ID = "<gdrive-client-id>";
        private const string CLIENT_SECRET = "<gdrive-client-secret>";

        /// <summary>
        /// Requested on every file query and upload so that each returned File carries md5Checksum
        /// and modifiedTime for revision checks.
        /// </summary>
        private const string FILE_ATTRIBUTES = "mimeType,id,kind,name,webContentLink,modifiedTime,trashed,parents,md5Checksum";
        
        private const string LOCATION_SETTING = "gdrive_location";

        private string Location {
            // An unset location falls back to the root folder, so IsRootFolder stays true until
            // app_folder is chosen.
            get { return Config.GetValue<string>( LOCATION_SETTING, ROOT_FOLDER_LOCATION); }
            set { Config.SetValue<string>( LOCATION_SETTING, value); }
        }

        /// <summary>
        /// Null, the service's own address, unless the environment variable TALLATEC_CLOUD_ENDPOINT names a
        /// replacement server (README); uploads then go to that server too.
        /// </summary>
        private static string BaseUri
        {
            get
            {
                var endpoint = Environment.GetEnvironmentVariable("TALLATEC_CLOUD_ENDPOINT");
                return string.IsNullOrEmpty(endpoint) ? null : endpoint.TrimEnd('/') + "/drive/v3/";
            }
        }

        public GDriveDriver(Cloud cloud, bool shouldMigrate) : base(cloud, shouldMigrate) {
            D.Func();
        }

        protected override void Migrate()
        {
            D.Func();
            // Copies the location and the old stored token from the earlier settings into the
            // config.
            Config.SetValue<string>( LOCATION_SETTING, Settings.Default.GDriveLocation);
            var bytes = AuthStorageUtils.LoadData(
                "GDrive_Google.Apis.Auth.OAuth2.Responses.TokenResponse-user", "<auth-storage-key>");
            if( bytes != null)
            {
                var store = System.Text.Encoding.UTF8.GetString(bytes);
                // This key is the GDriveStore prefix plus "user", the user id passed to
                // AuthorizeAsync, so the migrated token lands where the store looks for it.
                Config.SetValue( "gdrive_store-user", store);
            }
        }

        public bool IsRootFolder() {
            return Location != APP_FOLDER_LOCATION;
        }

        public override void Reset()
        {
            D.Func();
            // Dropping the service makes the next Prepare authorize again, and clearing the store
            // removes the saved token so that authorization cannot reuse it.
            _service = null;
            Location = null;
            new GDriveStore(Config).ClearAsync().Wait();
        }

        private Task<UserCredential> GetAuthTask() {
            // The root folder gets the full Drive scope and the app folder only the app-data
            // scope, so the scope follows Location and must be read after Location is set.
            var scopes = new string[] { IsRootFolder() ? DriveService.Scope.Drive : DriveService.Scope.DriveAppdata };
            // Tokens are read from and saved to GDriveStore under the user id "user", so an
            // earlier token is reused when one is present.
            return GoogleWebAuthorizationBroker.AuthorizeAsync(
                new ClientSecrets { ClientId = CLIENT_ID, ClientSecret = CLIENT_SECRET},
                scopes,
                "user",
                CancellationToken.None,
                new GDriveStore(Config));
        }

        public override void Authenticate( Window window)
        {
            D.Func();
            DoAuthenticate(window, null);
        }

        public override void Reauthenticate( Window window)
        {
            D.Func();
            // Reauthentication passes the current location so the dialog starts from it; first
            // authentication passes null.
            DoAuthenticate(window, Location);
        }

        private void DoAuthenticate(Window window, string location) {
            D.Func();
            var dialog = new GDriveDialog();
            dialog.Location = location;
            dialog.Owner = window;
            // A confirmed dialog clears the old token before the location changes, since that
            // token was obtained with the old location's scope.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                new GDriveStore(Config).ClearAsync().Wait();
                NotifyAuthenticationReset();
                // Location must be stored before DoAuthenticate(window) runs, because GetAuthTask
                // reads it to pick the scope.
                this.Location = dialog.Location;
                Settings.Default.Save();
                DoAuthenticate(window);
            }
            else
            {
                // Cancelling uses code 2, the same code HandleException uses for authentication
                // errors.
                NotifyAuthenticationFailed( new SyncException( 2, "User canceled authentication"));
            }
        }

        private void DoAuthenticate(Window window) {
            D.Func();
            var task = GetAuthTask();

            var authAwaiter = task.GetAwaiter();

            // The result arrives in a continuation, so this method returns at once and reports the
            // outcome only through NotifyAuthenticationCompleted or NotifyAuthenticationFailed; an
            // authorization error is rethrown by GetResult and caught here.
            authAwaiter.OnCompleted(() => {
                try {
                    var credential = authAwaiter.GetResult();
                    _service = new DriveService(new BaseClientService.Initializer {
                        HttpClientInitializer = credential,
                        ApplicationName = "TallaTec",
                        BaseUri = BaseUri
                    });
                    this.NotifyAuthenticationCompleted();
                } catch (Exception ex)
                {
                    D.Error(ex);
                    this.NotifyAuthenticationFailed(ex);
                }
            });
        }

        public override void Prepare() {
            D.Func();
            if (_service == null) {
                // Blocks the calling thread until authorization finishes, reusing the stored token
                // when there is one; this must run before any file call, since they all use
                // _service.
                var credential = GetAuthTask().GetAwaiter().GetResult();
                _service = new DriveService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "TallaTec",
                    BaseUri = BaseUri
                });
            }
        }

        public override bool TryGetUserInfo(out string userName, out string userEmail)
        {
            D.Func();
            try
            {
                // Requests only the user fields it needs; any error, including one caused by a
                // missing service, returns false with both outputs null.
                var request = _service.About.Get();
                request.Fields = "kind,user(kind,displayName,emailAddress,photoLink)";
                var about = request.Execute();
                userName = about.User.DisplayName;
                userEmail = about.User.EmailAddress;
                return true;
            } catch ( Exception ex)
            {
                D.Error(ex);
                userName = null;
                userEmail = null;
                return false;
            }
        }

        public override string GetFileRevision( string fileName) {
            D.Func(fileName);
            try {
                // A missing file yields null; errors reach the caller as a SyncException from
                // HandleException.
                return GetFileRevision(GetFile( fileName));
            } catch ( Exception ex) {
                HandleException( ex);
            }
            return null;
        }

        private static string GetFileRevision(File file) {
            if (file != null) {
                // The MD5 checksum is preferred; a file without one falls back to its raw modified
                // time, and a file with neither throws.
                if (!string.IsNullOrEmpty(file.Md5Checksum)) {
                    return file.Md5Checksum;
                }

                if( !string.IsNullOrEmpty(file.ModifiedTimeRaw)) {
                    return file.ModifiedTimeRaw;
                }
                throw new Exception("Failed to get file revision");
            }
            return null;
        }

        private static string EscapeQueryValue(string value) {
            // Backslashes are doubled first so that the backslashes added before quotes are not
            // doubled again; for example, it's becomes it\'s.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private File GetFile( string fileName) {
            D.Func( fileName);
            var request = _service.Files.List();
            // In the root folder only untrashed files directly under root match; in the app folder
            // the search is limited to the appDataFolder space. Only the first match is returned,
            // so when several files share a name, just one of them is used.
            if (IsRootFolder()) {
                request.Q = string.Format("name = '{0}' and trashed = false and 'root' in parents", EscapeQueryValue(fileName));
            } else {
                request.Spaces = "appDataFolder";
                request.Q = string.Format("name = '{0}' and trashed = false", EscapeQueryValue(fileName));
            }
            request.Fields = string.Format("kind,nextPageToken,files({0})", FILE_ATTRIBUTES);

            var result = request.Execute();
            if (result.Files.Count > 0) {
                return result.Files[0];
            }
            return null;
        }

        public override byte[] DownloadFile(string fileName) {
            D.Func( fileName);
            try {
                var file = GetFile(fileName);
                if( file != null) {
                    var request = _service.Files.Get( file.Id);
                    IDownloadProgress progress = null;
                    using( IO.MemoryStream stream = new IO.MemoryStream()) {
                        // The handler keeps the last progress report; Download runs synchronously,
                        // so once it returns, that report tells whether the download completed or
                        // why it failed.
                        request.MediaDownloader.ProgressChanged += (newProgress) =>
                        {
                            progress = newProgress;
                        };
                        request.Download(stream);
                        if( progress != null && progress.Status == DownloadStatus.Completed) {
                            return stream.ToArray();
                        } else {
                            throw ( progress != null && progress.Exception != null)
                                ? progress.Exception : new Exception("Failed to download file");
                        }
                    }
                }
            } catch ( Exception ex) {
                HandleException( ex);
            }
            return null;
        }

        public override string UploadFile( string fileName, byte[] data, string revision)
        {
            D.Func( fileName);
            try {
                var file = GetFile(fileName);
                if (file != null) {
                    // A file that changed since the caller read it has a different checksum and is
                    // rejected instead of overwritten. Example: a caller holding checksum A while
                    // the file now has B gets "Revisions do not match", wrapped as a SyncException
                    // with code 1.
                    if( revision != GetFileRevision(file)) {
                        throw new Exception("Revisions do not match");
                    }
                    return UpdateFile(file, data);
                } else {
                    // With no existing file there is no revision to check, so a new file is
                    // created whatever revision was passed.
                    return InsertFile(fileName, data);
                }
            } catch ( Exception ex) {
                HandleException( ex);
            }
            return null;
        }

        /// <summary>
        /// Works like UploadFile but skips the revision check.
        /// </summary>
        public override string OverwriteFile(string fileName, byte[] data) {
            D.Func(fileName);
            try {
                var file = GetFile( fileName);
                if( file != null) {
                    return UpdateFile( file, data);
                } else {
                    return InsertFile( fileName, data);
                }
            } catch( Exception ex) {
                HandleException( ex);
            }
            return null;
        }

        private string UpdateFile( File file, byte[] data) {
            D.Func();
            // Null metadata keeps the name and parents and replaces only the content; the
            // requested fields make the response carry the new checksum, which becomes the
            // returned revision.
            var request = _service.Files.Update(null, file.Id, new MemoryStream(data), CONTENT_TYPE);
            request.Fields = FILE_ATTRIBUTES;
            var progress = request.Upload();
            if (progress.Status == UploadStatus.Failed && progress.Exception != null) {
                throw progress.Exception;
            }
            file = request.ResponseBody;
            if (file != null) {
                return GetFileRevision(file);
            } else {
                throw new Exception("Failed to update file");
            }
        }

        private string InsertFile( string fileName, byte[] data) {
            D.Func();
            var file = new File();
            file.Name = fileName;
            file.MimeType = CONTENT_TYPE;
            // Only the app folder needs an explicit parent; a file created without one goes to the
            // root of the Drive.
            if (!IsRootFolder()) {
                file.Parents = new List<string> { "appDataFolder" };
            }

            var request = _service.Files.Create(file, new MemoryStream(data), CONTENT_TYPE);
            request.Fields = FILE_ATTRIBUTES;
            var progress = request.Upload();
            if (progress.Status == UploadStatus.Failed && progress.Exception != null) {
                throw progress.Exception;
            }
            file = request.ResponseBody;
            if (file != null) {
                return GetFileRevision(file);
            } else {
                throw new Exception("Failed to insert file");
            }
        }

        private void HandleException( Exception ex) {
            D.Func( ex.Message, ex.GetType().FullName);
            // Authentication errors reset the driver, dropping the service and the stored token,
            // and become code 2; every other error becomes code 1. This method always throws.
            if( ex is System.Security.Authentication.AuthenticationException
                || ex is Google.Apis.Auth.OAuth2.Responses.TokenResponseException) {
                Reset();
                throw new SyncException( 2, ex);
            }                
            throw new SyncException( 1, ex);
        }

        public override List<string> ListDatabases()
        {
            D.Func();
            try
            {
                var files = new List<string>();
                var request = _service.Files.List();
                // Uses the same location scoping as GetFile; only names accepted by
                // DatabaseUtils.ValidateDatabaseFileName are returned.
                if (IsRootFolder()) {
                    request.Q = "name contains 'TallaTec*' and trashed = false and 'root' in parents";
                } else {
                    request.Spaces = "appDataFolder";
                    request.Q = "name contains 'TallaTec*' and trashed = false";
                }
                request.Fields = string.Format("kind,nextPageToken,files({0})", FILE_ATTRIBUTES);
                var result = request.Execute();
                foreach (var file in result.Files)
                {
                    if (DatabaseUtils.ValidateDatabaseFileName(file.Name))
                    {
                        files.Add(file.Name);
                    }
                }
                return files;
            } catch ( Exception ex) {
                HandleException( ex);
            }
            return null;
        }

        public override void DeleteFile( string fileName)
        {
            D.Func( fileName);
            try {
                var file = GetFile(fileName);
                // Deleting a file that does not exist does nothing.
                if (file != null) {
                    _service.Files.Delete(file.Id).Execute();
                }
            } catch( Exception ex) {
                HandleException( ex);
            }
        }
    }
}
