/*
 * Connects the password database to the user's Google Drive through the Drive v3 API. Sign-in
 * opens a location dialog and saves the choice in settings. It then authorizes with a scope that
 * depends on that choice: full Drive for the root folder, app data only otherwise. The resulting
 * DriveService must exist before any file call. Each file operation first looks the file up by
 * name in the chosen space, then downloads, updates or creates it. It returns a revision string
 * that callers hand back to UploadFile to detect concurrent changes, and failures are rethrown as
 * SyncException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using TallaTec.Models;
using File = Google.Apis.Drive.v3.Data.File;

namespace TallaTec.GDrive
{
    public class GDriveDriver : CloudDriver
    {
        /// <summary>
        /// Null until DoAuthenticate or Prepare succeeds, and set back to null by Reset; the file
        /// methods dereference it directly.
        /// </summary>
        private DriveService _service;

        public const string ROOT_FOLDER_LOCATION = "root_folder";
        public const string APP_FOLDER_LOCATION = "app_folder";
        private const string CONTENT_TYPE = "application/octet-stream";
        private const string CLIENT_ID = "YOUR_CLIENT_ID.apps.googleusercontent.com";
        private const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";
        private const string STORAGE_NAME = "TallaTec";
        private const string FILE_ATTRIBUTES = "mimeType,id,kind,name,webContentLink,modifiedTime,trashed,parents,md5Checksum";

        /// <summary>
        /// True for any location other than the app folder, including null or empty, so an unset
        /// location means the root folder and the full Drive scope.
        /// </summary>
        public static bool IsRootFolder()
        {
            return Properties.Settings.Default.GDriveLocation != APP_FOLDER_LOCATION;
        }

        /// <summary>
        /// Forgets the sign-in completely: drops the service, clears the saved location and blocks
        /// until the token store is emptied, so the next sign-in must ask for consent again.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            _service = null;
            Properties.Settings.Default.GDriveLocation = null;
            Properties.Settings.Default.Save();
            new GDriveStore().ClearAsync().Wait();
        }

        /// <summary>
        /// The scope follows the saved location, so the location must be saved before this is
        /// called; the token is read from and written to GDriveStore under the fixed key "user".
        /// </summary>
        private Task<UserCredential> GetAuthTask()
        {
            var scopes = new[] {IsRootFolder() ? DriveService.Scope.Drive : DriveService.Scope.DriveAppdata};

            return GoogleWebAuthorizationBroker.AuthorizeAsync(
                new ClientSecrets
                {
                    ClientId = CLIENT_ID,
                    ClientSecret = CLIENT_SECRET
                },
                scopes,
                "user",
                CancellationToken.None,
                new GDriveStore());
        }

        public override void Authenticate(Window window)
        {
            D.Func();

            Config(window, null);
        }

        /// <summary>
        /// An empty saved location falls back to the root folder so the dialog opens with a
        /// selection.
        /// </summary>
        public override void Reauthenticate(Window window)
        {
            D.Func();

            var location = string.IsNullOrEmpty(Properties.Settings.Default.GDriveLocation)
                ? ROOT_FOLDER_LOCATION
                : Properties.Settings.Default.GDriveLocation;
            Config(window, location);
        }

        private void Config(Window window, string location)
        {
            D.Func();

            var dlg = new GDriveDialog
            {
                Location = location,
                Owner = window
            };

            // On confirmation the old token is cleared first, because it may have been granted for
            // the other scope; the new location is saved before DoAuthenticate because GetAuthTask
            // reads it to pick the scope.
            if (dlg.ShowDialog() == true)
            {
                new GDriveStore().ClearAsync().Wait();
                NotifyAuthenticationReset();
                Properties.Settings.Default.GDriveLocation = dlg.Location;
                Properties.Settings.Default.Save();
                DoAuthenticate(window);
            }
            else
            {
                // Cancelling is reported with the same code 2 that HandleException uses for
                // authorization errors.
                NotifyAuthenticationFailed(new SyncException(2, "User canceled authentication"));
            }
        }

        /// <summary>
        /// Returns at once; the continuation runs when authorization finishes, and GetResult there
        /// rethrows any authorization error so it is logged and reported instead of building a
        /// service.
        /// </summary>
        private void DoAuthenticate(Window window)
        {
            D.Func();

            var task = GetAuthTask();
            var authAwaiter = task.GetAwaiter();
            authAwaiter.OnCompleted(() =>
            {
                try
                {
                    var credential = authAwaiter.GetResult();

                    _service = new DriveService(new BaseClientService.Initializer
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "TallaTec"
                    });

                    NotifyAuthenticationCompleted();
                }
                catch (Exception e)
                {
                    D.Error(e);
                    NotifyAuthenticationFailed(e);
                }
            });
        }

        /// <summary>
        /// Blocking counterpart of DoAuthenticate: it builds the service only when missing, using
        /// the token already kept in GDriveStore.
        /// </summary>
        public override void Prepare()
        {
            D.Func();

            if (_service == null)
            {
                var credential = GetAuthTask().GetAwaiter().GetResult();

                _service = new DriveService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "TallaTec"
                });
            }
        }

        /// <summary>
        /// Any failure, including a null _service before sign-in, is caught and reported as false
        /// with both outputs null.
        /// </summary>
        public override bool TryGetUserInfo(out string userName, out string userEmail)
        {
            D.Func();

            try
            {
                var aboutRequest = _service.About.Get();
                aboutRequest.Fields = "kind,user(kind,displayName,emailAddress,photoLink)";
                var about = aboutRequest.Execute();
                userName = about.User.DisplayName;
                userEmail = about.User.EmailAddress;
                return true;
            }
            catch (Exception e)
            {
                D.Error(e);
                userName = userEmail = null;
                return false;
            }
        }

        /// <summary>
        /// Returns null when no such file exists; lookup errors go through HandleException, which
        /// always throws.
        /// </summary>
        public override string GetFileRevision(string fileName)
        {
            D.Func(fileName);

            try
            {
                return GetFileRevision(GetFile(fileName));
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return null;
        }

        /// <summary>
        /// Prefers the MD5 checksum and falls back to the raw modified time; a file with neither
        /// throws rather than yielding an empty revision.
        /// </summary>
        private static string GetFileRevision(File file)
        {
            if (file != null)
            {
                if (!string.IsNullOrEmpty(file.Md5Checksum))
                {
                    return file.Md5Checksum;
                }

                if (!string.IsNullOrEmpty(file.ModifiedTimeRaw))
                {
                    return file.ModifiedTimeRaw;
                }

                throw new Exception("Failed to get file revision");
            }

            return null;
        }

        private File GetFile(string fileName)
        {
            D.Func(fileName);

            var listRequest = _service.Files.List();
            // Backslashes are escaped before quotes so the backslash added for a quote is not
            // doubled; for example a'b becomes a\'b inside the query literal.
            var escapedName = (fileName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

            // Root mode matches only untrashed files directly in the Drive root; app-folder mode
            // searches the appDataFolder space instead.
            if (IsRootFolder())
            {
                listRequest.Q = $"name = '{escapedName}' and trashed = false and 'root' in parents";
            }
            else
            {
                listRequest.Spaces = "appDataFolder";
                listRequest.Q = $"name = '{escapedName}' and trashed = false";
            }

            // Asks for the attributes GetFileRevision reads, so the result carries its checksum
            // and modified time.
            listRequest.Fields = $"kind,nextPageToken,files({FILE_ATTRIBUTES})";

            var list = listRequest.Execute();

            // Only the first entry of the first page is used, so with several same-named files the
            // one the API lists first wins.
            return list.Files.Count == 0 ? null : list.Files[0];
        }

        public override byte[] DownloadFile(string fileName)
        {
            D.Func(fileName);

            try
            {
                var file = GetFile(fileName);
                if (file != null)
                {
                    var request = _service.Files.Get(file.Id);

                    // The last progress event is kept so the outcome can be judged from its final
                    // status after Download returns.
                    IDownloadProgress progress = null;
                    using (var stream = new MemoryStream())
                    {
                        request.MediaDownloader.ProgressChanged += newProgress => { progress = newProgress; };
                        request.Download(stream);

                        // No progress event, or any final status other than Completed, counts as
                        // failure, rethrowing the downloader's own exception when it has one.
                        if (progress == null || progress.Status != DownloadStatus.Completed)
                        {
                            throw progress?.Exception ?? new Exception("Failed to download file");
                        }

                        return stream.ToArray();
                    }
                }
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

            try
            {
                var file = GetFile(fileName);
                if (file != null)
                {
                    // The caller's revision must equal the current one, so a null or stale
                    // revision against an existing file fails instead of overwriting a newer
                    // upload; a missing file is created whatever the revision.
                    if (revision != GetFileRevision(file))
                    {
                        throw new Exception("Revisions do not match");
                    }

                    return UpdateFile(file, data);
                }

                return InsertFile(fileName, data);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return null;
        }

        /// <summary>
        /// Same lookup-then-update-or-create path as UploadFile, but without the revision check.
        /// </summary>
        public override string OverwriteFile(string fileName, byte[] data)
        {
            D.Func(fileName);
            
            try
            {
                var file = GetFile(fileName);
                if (file != null)
                {
                    return UpdateFile(file, data);
                }

                return InsertFile(fileName, data);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return null;
        }

        private string UpdateFile(File updatingFile, byte[] data)
        {
            D.Func();

            // Null metadata leaves name and parents untouched and replaces only the content; the
            // requested fields make the response carry the new checksum.
            var request = _service.Files.Update(null, updatingFile.Id, new MemoryStream(data), CONTENT_TYPE);
            request.Fields = FILE_ATTRIBUTES;
            var progress = request.Upload();
            if (progress.Status == UploadStatus.Failed && progress.Exception != null)
            {
                throw progress.Exception;
            }

            var resultFile = request.ResponseBody;
            if (resultFile != null)
            {
                return GetFileRevision(resultFile);
            }

            throw new Exception("Failed to update file");
        }

        private string InsertFile(string fileName, byte[] data)
        {
            D.Func();

            var file = new File
            {
                Name = fileName,
                MimeType = CONTENT_TYPE
            };

            // In root mode no parent is set, so the file is created in the Drive root, where
            // GetFile looks for it.
            if (!IsRootFolder())
            {
                file.Parents = new List<string> { "appDataFolder" };
            }

            var request = _service.Files.Create(file, new MemoryStream(data), CONTENT_TYPE);
            request.Fields = FILE_ATTRIBUTES;
            var progress = request.Upload();
            if (progress.Status == UploadStatus.Failed && progress.Exception != null)
            {
                throw progress.Exception;
            }

            // The response body holds the server-assigned checksum that becomes the first
            // revision.
            file = request.ResponseBody;
            if (file != null)
            {
                return GetFileRevision(file);
            }

            throw new Exception("Failed to insert file");
        }

        /// <summary>
        /// Always throws: authorization errors reset the driver, so the next attempt signs in
        /// again, and are wrapped with code 2; all others are wrapped with code 1.
        /// </summary>
        private void HandleException(Exception ex)
        {
            D.Func(ex.Message, ex.GetType().FullName);

            if (ex is AuthenticationException || ex is TokenResponseException)
            {
                Reset();
                throw new SyncException(2, ex);
            }

            throw new SyncException(1, ex);
        }
    }
}
