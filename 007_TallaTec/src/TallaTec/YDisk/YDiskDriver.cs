/*
 * Connects the sync layer to a cloud disk account through the disk SDK. Authenticate shows the
 * sign-in dialog and saves the token it returns. Prepare rebuilds the client from the saved token,
 * or throws an auth-required SyncException, and Reset revokes and deletes the token. File calls
 * use names in the root folder and take LastModified as the revision. Each call wraps one
 * asynchronous SDK operation in a nested task object, which blocks the caller on a semaphore until
 * the completion callback fires and then turns any SDK error into a SyncException.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Disk.SDK;
using System.Management;
using TallaTec.Models;
using Disk.SDK.Provider;
using System.Collections.Generic;
using TallaTec.Support;
using TallaTec.Strings;

namespace TallaTec.YDisk
{
    public class YDiskDriver : CloudDriver
	{
        /// <summary>
        /// Null until Authenticate succeeds or Prepare loads a stored token, and set back to null
        /// by Reset; the file methods use it without a null check.
        /// </summary>
        IDiskSdkClient _client;

        const string STORAGE_NAME    = "YDisk";
        const string STORAGE_KEY     = "YOUR_STORAGE_KEY";
        const string CLIENT_ID       = "YOUR_CLIENT_ID";
        const string CLIENT_SECRET   = "YOUR_CLIENT_SECRET";

        const string SIGN_IN_URL     = "https://oauth.yandex.ru/authorize?response_type=token&client_id={0}&device_id={1}&device_name={2}";
        const string CALLBACK_URL    = "yandexdisksic://oauth.yandex.ru/verification_code";
        const string REVOKE_URL      = "https://oauth.yandex.ru/revoke_token";

        const string HOME_FOLDER = "/";

        /// <summary>
        /// Only a true dialog result stores the token and reports success. A closed dialog or any
        /// exception falls through to the single failure report at the end, so
        /// NotifyAuthenticationCompleted is called exactly once either way.
        /// </summary>
        public override void Authenticate()
        {
            D.Func();
	        try
	        {
	            var dialog = new YDiskDialog {SignInUrl = GetSignInUrl(), CallbackUrl = CALLBACK_URL};        
	            if (dialog.ShowDialog() == true)
	            {
                    // Saved before the client is built, so Prepare in a later run can rebuild the
                    // client from storage.
                    AuthStorageUtils.SaveTokens(STORAGE_NAME, STORAGE_KEY, dialog.AccessToken);                
	                _client = new DiskSdkClient(dialog.AccessToken);
	                NotifyAuthenticationCompleted(true);
	                return;
	            }
	        }
	        catch (Exception e)
	        {
	            D.Error(e);
	        }
            
            NotifyAuthenticationCompleted(false);
        }

        public override String Warning()
        {
            return StringModel.GetString("ydisk_deprecated_warning");
        }

		/// <summary>
		/// Device id and name are escaped because a machine name or a colon-separated MAC address
		/// would otherwise break the query string.
		/// </summary>
		string GetSignInUrl()
		{
            return String.Format(SIGN_IN_URL, CLIENT_ID, Uri.EscapeDataString(GetDeviceId()), Uri.EscapeDataString(GetDeviceName()));
		}

	    string GetDeviceName()
	    {
            string name = null;

	        try
	        {
	            name = Environment.MachineName;
	        }
	        catch (Exception e)
	        {
	            D.Error(e);
	        }

            // Covers MachineName throwing, which leaves name null.
            if (name == null)
                name = "Windows";

	        return name;
	    }

	    /// <summary>
	    /// Uses the MAC address of the first IP-enabled adapter. The Guid fallback applies when the
	    /// query throws or finds no adapter.
	    /// </summary>
	    string GetDeviceId()
	    {
	        String id = null;

	        try
	        {
                // See: http://wutils.com/wmi/root/cimv2/win32_networkadapterconfiguration/properties/
                id = GetIdentifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");                
	        }
	        catch (Exception e)
	        {
	            D.Error(e);
	        }

	        if (string.IsNullOrEmpty(id))
	            id = new Guid().ToString();

            return id;
	    }

        /// <summary>
        /// Walks every instance of wmiClass and returns wmiProperty from the first one whose
        /// wmiMustBeTrue property reads as the string True. An instance whose wmiProperty can't be
        /// read is skipped and the search goes on. Returns an empty string when no instance
        /// qualifies.
        /// </summary>
        private static String GetIdentifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
        {
            var result = "";
            var mc = new ManagementClass(wmiClass);
            var moc = mc.GetInstances();
            foreach (var mo in moc)
            {
                if (mo[wmiMustBeTrue].ToString() == "True")
                {
                    //Only get the first one
                    if (result == "")
                    {
                        try
                        {
                            result = mo[wmiProperty].ToString();
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return result;
        }            

        /// <summary>
        /// Revokes the first stored token on the server, then drops the client and deletes the
        /// stored tokens. A revocation error is caught inside RevokeToken, so it does not stop the
        /// local cleanup.
        /// </summary>
        public override void Reset()
        {
            D.Func();
	        var tokens = AuthStorageUtils.LoadTokens(STORAGE_NAME, STORAGE_KEY);
	        if (tokens != null && tokens.Length > 0)
	        {
	            RevokeToken(tokens[0]);
	        }

	        _client = null;
            AuthStorageUtils.DeleteTokens(STORAGE_NAME);
        }

        /// <summary>
        /// Posts the token with the client id and secret as a form body. Any network or server
        /// error is caught here, so callers get no signal that revocation failed.
        /// </summary>
        public void RevokeToken(string token)
        {
            D.Func();
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                    string content = String.Format("access_token={0}&client_id={1}&client_secret={2}", token, CLIENT_ID, CLIENT_SECRET);
                    webClient.UploadData(REVOKE_URL, Encoding.UTF8.GetBytes(content));
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        /// <summary>
        /// Does nothing when a client already exists; otherwise builds one from the first stored
        /// token, or throws SyncException with AUTH_REQUIRED when no token is stored.
        /// </summary>
        public override void Prepare()
        {
            D.Func();
	        if (_client == null)
	        {
	            var tokens = AuthStorageUtils.LoadTokens(STORAGE_NAME, STORAGE_KEY);
	            if (tokens != null && tokens.Length > 0)
	            {
	                _client = new DiskSdkClient(tokens[0]);
	                return;
	            }

	            throw new SyncException(SyncException.AUTH_REQUIRED, new Exception("Failed to load tokens"));
	        }
	    }

	    /// <summary>
	    /// Always returns false with both outputs null.
	    /// </summary>
	    public override bool TryGetUserInfo(out String userName, out String userEmail)
	    {
	        userName = userEmail = null;
	        return false;
	    }

	    /// <summary>
	    /// Maps a bare name to the root folder, so db.kdbx becomes /db.kdbx.
	    /// </summary>
	    static string GetRemoteFileName(string fileName)
        {
            return HOME_FOLDER + fileName;
        }

        public override string GetFileRevision(string fileName)
        {
            D.Func(fileName);
		    var file = GetFile(fileName);
            return GetFileRevision(file);
        }

	    /// <summary>
	    /// Null means the file is missing, and UploadFile treats that as nothing to conflict with.
	    /// </summary>
	    string GetFileRevision(DiskItemInfo file)
        {
            return (file != null) ? file.LastModified.ToString("o") : null;            
	    }

        /// <summary>
        /// Lists only the root folder and matches on DisplayName, so files in subfolders are never
        /// found.
        /// </summary>
        DiskItemInfo GetFile(string fileName)
	    {
	        return new ItemInfoTask(_client).Execute(fileName);
        }

        public override byte[] DownloadFile(string fileName)
        {
            D.Func(fileName);
		    return new DownloadTask(_client).Execute(fileName);
        }
        
        /// <summary>
        /// The upload goes ahead when the file is absent or its current revision equals the
        /// caller's revision; otherwise it throws before writing. The new revision is read back
        /// with a second listing after the upload.
        /// </summary>
        public override string UploadFile(string fileName, byte[] data, string revision)
        {
            D.Func(fileName);
            var current = GetFileRevision(fileName);
            if (current != null && current != revision)
                throw new Exception("Revisions do not match");

            new UploadTask(_client).Execute(fileName, data);
            return GetFileRevision(fileName);
        }

        /// <summary>
        /// Uploads without comparing revisions, then reads back the new revision with a listing.
        /// </summary>
        public override string OverwriteFile(string fileName, byte[] data)
        {
            D.Func(fileName);
            new UploadTask(_client).Execute(fileName, data);            
            return GetFileRevision(fileName);
        }

        /// <summary>
        /// Base for the blocking task wrappers. HandleException does nothing for a null error;
        /// SdkNotAuthorizedException becomes AUTH_REQUIRED and any other error becomes UI_REQUIRED,
        /// both wrapping the original.
        /// </summary>
        private class Task
	    {
            protected void HandleException(Exception ex)
            {
                if (ex != null)
                {
                    D.Func(ex.Message);
                    if (ex is SdkNotAuthorizedException) 
                        throw new SyncException(SyncException.AUTH_REQUIRED, ex);

                    throw new SyncException(SyncException.UI_REQUIRED, ex);
                }
            }
        }

	    private class ItemInfoTask : Task
	    {
	        IDiskSdkClient _client;

	        /// <summary>
	        /// Starts at zero with a maximum of one, so WaitOne blocks until the completion
	        /// callback releases it once; the fields are volatile because the callback writes
	        /// _result on another thread.
	        /// </summary>
	        volatile Semaphore _semaphore;
	        volatile GenericSdkEventArgs<IEnumerable<DiskItemInfo>> _result;

	        public ItemInfoTask(IDiskSdkClient client)
	        {
	            _client = client;
	            _semaphore = new Semaphore(0, 1);
	        }

	        public DiskItemInfo Execute(String fileName)
	        {
                D.Func();
	            // Attached before the request starts so a fast completion is not missed, and
	            // detached after the wait so later listings on the shared client don't reach this
	            // finished task.
	            _client.GetListCompleted += OnGetListCompleteded;
	            _client.GetListAsync(HOME_FOLDER);
	            _semaphore.WaitOne();
	            _semaphore.Close();
	            _client.GetListCompleted -= OnGetListCompleteded;

	            HandleException(_result.Error);

                // Returns the first non-directory entry whose DisplayName equals fileName with an
                // ordinal, case-sensitive compare, or null when nothing matches.
                if (_result != null) 
	                foreach (var file in _result.Result)
	                    if (!file.IsDirectory && file.DisplayName == fileName)                    
                            return file;
                
                return null;
	        }

	        private void OnGetListCompleteded(object sender, GenericSdkEventArgs<IEnumerable<DiskItemInfo>> e)
	        {
	            D.Func();
	            _result = e;
	            _semaphore.Release();
	        }
	    }

	    private class DownloadTask : Task, IProgress
        {
            IDiskSdkClient _client;
            
            volatile Semaphore _semaphore;
            volatile SdkEventArgs _result;

            public DownloadTask(IDiskSdkClient client)
            {
                _client = client;
                _semaphore = new Semaphore(0, 1);
            }

            public byte[] Execute(string fileName)
            {
                D.Func();
                using (var stream = new MemoryStream())
                {
                    // This object is passed as the progress sink, and its UpdateProgress ignores
                    // the reports; the bytes are read only after the callback has released the
                    // semaphore.
                    _client.DownloadFileAsync(GetRemoteFileName(fileName), stream, this, OnDownloadCompleted);
                    _semaphore.WaitOne();
                    _semaphore.Close();
                    HandleException(_result.Error);

                    // ToArray copies only the written length, not the stream's larger internal
                    // buffer.
                    return stream.ToArray();
                }
            }

            public void UpdateProgress(ulong current, ulong total)
            {

            }

            void OnDownloadCompleted(object sender, SdkEventArgs e)
            {
                D.Func();
                _result = e;
                _semaphore.Release();
            }
        }

	    private class UploadTask : Task, IProgress
	    {
            IDiskSdkClient _client;

            volatile Semaphore _semaphore;
            volatile SdkEventArgs _result;

            public UploadTask(IDiskSdkClient client)
            {
                _client = client;
                _semaphore = new Semaphore(0, 1);
            }

	        public void Execute(string fileName, byte[] data)
	        {
                D.Func();
                // The MemoryStream wraps data without copying it and is not disposed here; Execute
                // returns only after OnUploadCompleted has fired.
                _client.UploadFileAsync(GetRemoteFileName(fileName), new MemoryStream(data), this, OnUploadCompleted);                            
	            _semaphore.WaitOne();				
	            _semaphore.Close();
	            HandleException(_result.Error);
	        }

	        public void UpdateProgress(ulong current, ulong total)
	        {

	        }

	        void OnUploadCompleted(object sender, SdkEventArgs e)
	        {
                D.Func();
	            _result = e;
	            _semaphore.Release();
	        }
	    }
	}
 }
