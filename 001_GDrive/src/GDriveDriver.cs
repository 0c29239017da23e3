/*
 * Wraps a Drive v2 service for one signed-in user. Authentication builds the shared _service
 * field, and every other public call needs it set first, either by StartAuthentication's callback
 * or by Prepare. Files are found by exact title among non-hidden, non-trashed items whose parent
 * is the root folder. The file's raw modified timestamp serves as its revision string. UploadFile
 * compares that string with the caller's before updating, while OverwriteFile skips the check;
 * both create the file when none exists.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Download;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using GDrive;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace GDrive {
public class GDriveDriver {

    #region Constants

    /// <summary>
    /// Used as the Message of the exceptions HandleException throws, so callers tell sign-in
    /// failures from other errors by comparing strings.
    /// </summary>
    const String AUTHENTICATION_ERROR 	= "AUTHENTICATION_ERROR";
    const String UNKNOWN_ERROR 			= "UNKNOWN_ERROR";

    /// <summary>
    /// Serves as both the stored MIME type and the upload content type, so files are always treated
    /// as opaque bytes.
    /// </summary>
    const String CONTENT_TYPE = "application/octet-stream";
    const String CLIENT_ID = "YOUR_CLIENT_ID.apps.googleusercontent.com";
    const String CLIENT_SECRET = "YOUR_CLIENT_SECRET";
    /// <summary>
    /// Names the FileDataStore that caches tokens; Reset, StartAuthentication and Prepare use the
    /// same name, so they share one cache.
    /// </summary>
    const String STORAGE_NAME = "TallaTec";

    #endregion

    #region Fields & Events

    /// <summary>
    /// Null until authentication succeeds; the public file methods use it without a check, so
    /// calling them earlier ends in an error result.
    /// </summary>
    private DriveService _service;

    /// <summary>
    /// Raised with true once _service is built, or with false if authorization threw.
    /// </summary>
    public event Action<bool> AuthenticationCompleted;

    #endregion

    #region Event Handling

    private void NotifyAuthenticationCompleted(bool success) {
        Logger.Func(success);
        // Copying the delegate first means a handler removed between the null check and the invoke
        // cannot cause a null call.
        var e = AuthenticationCompleted;
        if (e != null) {
            // BeginInvoke queues the call on the application dispatcher, so handlers run on the UI
            // thread and only after this method returns.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action<bool>(e), success);
        }
    }

    #endregion

    #region Public Methods

    public void Reset() {
        // Deleting the cached tokens makes the next AuthorizeAsync call sign in again; _service is
        // left as it is.
        Logger.Func();
        // it is ok to ignore the result of this co-routine
        new FileDataStore(STORAGE_NAME).ClearAsync().Wait();
    }

    /// <summary>
    /// Starts the incremental authentication process for Google Drive.
    /// </summary>
    /// <returns>True if the authentication process has been started</returns>
    public bool StartAuthentication() {
        Logger.Func();
        var secrets = new ClientSecrets { ClientId = CLIENT_ID, ClientSecret = CLIENT_SECRET };
        // AuthorizeAsync reuses tokens cached for "user" in the store, or starts an interactive
        // sign-in when none are found.
        var task = GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, new[] { DriveService.Scope.Drive },
            "user", CancellationToken.None, new FileDataStore(STORAGE_NAME));
        var authAwaiter = task.GetAwaiter();
        // The continuation runs once the task ends; GetResult rethrows any authorization failure
        // into the catch below.
        authAwaiter.OnCompleted(() => {
            try {
                var credentials = authAwaiter.GetResult();
                _service = new DriveService(new BaseClientService.Initializer {
                    HttpClientInitializer = credentials,
                    ApplicationName = "TallaTec"
                });
                this.NotifyAuthenticationCompleted(true);
            }
            catch (Exception exx) {
                Logger.Error(exx);
                this.NotifyAuthenticationCompleted(false);
            }
        });
        // Always true: it only says the attempt began, and the outcome arrives through
        // AuthenticationCompleted.
        return true;
    }

    /// <summary>
    /// Blocking counterpart of StartAuthentication. It does nothing once _service exists, and
    /// authorization errors propagate uncaught with no event raised.
    /// </summary>
    public void Prepare() {
        Logger.Func();
        if (_service == null) {
            var secrets = new ClientSecrets { ClientId = CLIENT_ID, ClientSecret = CLIENT_SECRET };
            var task = GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, new[] { DriveService.Scope.Drive },
                "user", CancellationToken.None, new FileDataStore(STORAGE_NAME));
            var credentials = task.GetAwaiter().GetResult();
            _service = new DriveService(new BaseClientService.Initializer {
                HttpClientInitializer = credentials,
                ApplicationName = "TallaTec"
            });
        }
    }

    public String GetAccountName() {
        Logger.Func();
        try {
            // Any failure, including an unset _service, is logged and becomes a null return rather
            // than one of the error codes the file methods use.
            About about = _service.About.Get().Execute();
            return about.Name;
        }
        catch (Exception ex) {
            Logger.Error(ex);
        }
        return null;
    }

    public String GetFileRevision(String fileName) {
        Logger.Func(fileName);
        try { 
            // Returns null when no root file has this title.
            return GetFileRevision(GetFile(fileName));
        }
        catch (Exception ex) {
            HandleException(ex);
        }
        return null;
    }

    public byte[] DownloadFile(String fileName) {
        Logger.Func(fileName);
        try { 
            Google.Apis.Drive.v2.Data.File file = GetFile(fileName);
            if ((file != null) && !String.IsNullOrEmpty(file.DownloadUrl)) {
                var downloader = new MediaDownloader(_service);
                using (var stream = new MemoryStream()) {
                    var progress = downloader.Download(file.DownloadUrl, stream);
                    // Any status other than Completed becomes an exception, so HandleException
                    // wraps it as UNKNOWN_ERROR.
                    if (progress.Status == DownloadStatus.Completed) {
                        return stream.ToArray();
                    }
                    else {
                        throw progress.Exception ?? new Exception("Failed to download file");
                    }
                }
            }
        }
        catch (Exception ex) {
            HandleException(ex);
        }
        return null;
    }

    public String UploadFile(String fileName, byte[] data, String revision) {
        Logger.Func(fileName);
        try { 
            Google.Apis.Drive.v2.Data.File file = GetFile(fileName);
            if (file != null) {
                // Example: a caller that downloaded at revision A, while another client has since
                // saved revision B, gets a mismatch; nothing is written and the caller receives
                // UNKNOWN_ERROR.
                if (revision != GetFileRevision(file)) {
                    throw new Exception("Revisions do not match");
                }
                else return UpdateFile(file, data);
            }
            else return InsertFile(fileName, data);
        }
        catch (Exception ex) {
            HandleException(ex);
        }
        return null;
    }

    /// <summary>
    /// Same lookup as UploadFile without the revision check, so it replaces the remote content
    /// whatever its revision.
    /// </summary>
    public String OverwriteFile(String fileName, byte[] data) {
        Logger.Func(fileName);
        try {
            Google.Apis.Drive.v2.Data.File file = GetFile(fileName);
            if (file != null) {
                return UpdateFile(file, data);
            }
            else return InsertFile(fileName, data);
        }
        catch (Exception ex) {
            HandleException(ex);
        }
        return null;
    }


    #endregion      

    #region Internal Methods

    /// <summary>
    /// ModifiedDateRaw keeps the server's timestamp as raw text, so revisions compare as exact
    /// strings rather than parsed dates.
    /// </summary>
    private static String GetFileRevision(Google.Apis.Drive.v2.Data.File file) {
        return (file != null) ? file.ModifiedDateRaw : null;
    }

    private static String EscapeQueryValue(String value) {
        // Backslashes are doubled first, because escaping quotes first would have their added
        // backslashes doubled again; for example, O'Brien becomes O\'Brien inside the quoted
        // title.
        return (value != null) ? value.Replace("\\", "\\\\").Replace("'", "\\'") : null;
    }

    private Google.Apis.Drive.v2.Data.File GetFile(String fileName) {
        Logger.Func(fileName);
        var request = _service.Files.List();
        // The query does not limit the parent folder, so IsInRoot filters the results.
        request.Q = String.Format("title='{0}' and hidden=false and trashed=false", EscapeQueryValue(fileName));
        var data = request.Execute();
        // When several root files share the title, the first one listed is returned.
        foreach (var file in data.Items) {
            if (IsInRoot(file)) return file;
        }
        return null;
    }

    private static bool IsInRoot(Google.Apis.Drive.v2.Data.File file) {
        if (file.Parents != null) {
            foreach (var parent in file.Parents) {
                // IsRoot is nullable, so comparing it with true treats a missing value as not
                // root.
                if (parent.IsRoot == true) return true;
            }
        }
        return false;
    }

    private String UpdateFile(Google.Apis.Drive.v2.Data.File file, byte[] data) {
        Logger.Func();
        var request = _service.Files.Update(file, file.Id, (MemoryStream)new MemoryStream(data), CONTENT_TYPE);
        // NewRevision asks Drive to keep the previous content as a separate revision instead of
        // replacing the head revision.
        request.NewRevision = true;
        // Upload runs synchronously; ResponseBody is null when it failed, which becomes an
        // exception below.
        request.Upload();
        file = request.ResponseBody;
        if (file != null) {
            return GetFileRevision(file);
        }
        else throw new Exception("Failed to update file");
    }

    private String InsertFile(String fileName, byte[] data) {
        Logger.Func();
        // With no Parents set, Drive places the file in the root folder, where GetFile will find
        // it later.
        var newFile = new Google.Apis.Drive.v2.Data.File();
        newFile.Title = fileName;
        newFile.MimeType = CONTENT_TYPE;
        var request = _service.Files.Insert(newFile, new MemoryStream(data), CONTENT_TYPE);
        request.Upload();
        newFile = request.ResponseBody;
        if (newFile != null) { 
            return GetFileRevision(newFile);
        }
        else throw new Exception("Failed to insert file");
    }

    /// <summary>
    /// Always throws: every caught failure reaches callers as an Exception whose Message is an
    /// error code and whose InnerException is the original.
    /// </summary>
    private void HandleException(Exception ex) {
        Logger.Func(ex.Message, ex.GetType().FullName);
        // Only this type and its subclasses map to AUTHENTICATION_ERROR; every other failure,
        // including a revision mismatch, gets UNKNOWN_ERROR.
        if (ex is AuthenticationException) {
            throw new Exception(AUTHENTICATION_ERROR, ex);
        }
        throw new Exception(UNKNOWN_ERROR, ex);
    }

    #endregion

}
}
