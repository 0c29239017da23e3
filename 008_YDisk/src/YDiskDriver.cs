/*
 * Connects the program to a cloud disk through the Disk.SDK client. StartAuthentication signs the
 * user in through SignInDialog and stores the token, Prepare restores a client from the stored
 * token, and Reset revokes and deletes it. File methods work on files in the root folder and turn
 * each asynchronous SDK call into a blocking one through a nested Task class that waits on a
 * semaphore until the completion callback fires. A file's revision is its LastModified time in
 * round-trip format, which UploadFile compares before writing. StartAuthentication or Prepare must
 * set the client before any file method runs.
 */
using System;
using System.Text;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Management;
using Disk.SDK;
using System.IO;
using Disk.SDK.Provider;

namespace YDisk
{
	public class YDiskDriver
    {
        #region Private constants
		// Error codes
		private const string AUTHENTICATION_ERROR = @"AUTHENTICATION_ERROR";
		/// <summary>
		/// UNKNOWN_ERROR and AUTHENTICATION_ERROR are used as exception messages, with the SDK or
		/// load error as the inner exception, so callers can tell an authentication failure from
		/// any other by Message.
		/// </summary>
		private const string UNKNOWN_ERROR          = @"UNKNOWN_ERROR";
		
		/// <summary>
		/// Storage name and key passed to AuthStorageUtils. The name fixes the file "YDisk.auth",
		/// and the key must stay the same for saved tokens to decrypt.
		/// </summary>
		private const string STORAGE_NAME = @"YDisk";
		private const string STORAGE_KEY = @"YOUR_STORAGE_KEY";
		
		private const string CLIENT_ID = @"YOUR_CLIENT_ID";
		private const string CLIENT_SECRET = @"YOUR_CLIENT_SECRET";
        
		/// <summary>
		/// Implicit-grant authorize URL: response_type=token makes the service return the token in
		/// the redirect to CALLBACK_URL, which SignInDialog intercepts.
		/// </summary>
		private const string SIGN_IN_URL = @"https://oauth.yandex.ru/authorize?response_type=token&client_id={0}&device_id={1}&device_name={2}";
		private const string CALLBACK_URL = @"yandexdisksic://oauth.yandex.ru/verification_code";
        private const string REVOKE_URL = @"https://oauth.yandex.ru/revoke_token";
        
		private const string HOME_FOLDER = @"/";
        #endregion

        /// <summary>
        /// Null until StartAuthentication succeeds or Prepare loads a token. The file methods use
        /// it without a null check.
        /// </summary>
        private IDiskSdkClient _client;

        #region Authentication routine
        public bool StartAuthentication()
        {
            Logger.Func();
            try
            {
                SignInDialog dlg = new SignInDialog();
                dlg.SignInUrl = GetSignInUrl();
                dlg.CallbackUrl = CALLBACK_URL;
                // ShowDialog returns bool?, so only true, meaning a token was found, counts. A
                // closed window or a callback without a token falls through to return false.
                if (dlg.ShowDialog() == true)
                {
                    // Save token
                    AuthStorageUtils.SaveTokens(STORAGE_NAME, STORAGE_KEY, new string[] { dlg.AccessToken });
                    // Init client
                    _client = new DiskSdkClient(dlg.AccessToken);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while saving the token, is logged and reported as
                // false rather than thrown.
                Logger.Error(ex);
            }
            return false;
        }

        private string GetSignInUrl()
        {
            // Device id and name are escaped because they can hold characters not allowed in a
            // query, e.g. the ':' separators in a MAC address.
            return String.Format(
                SIGN_IN_URL, CLIENT_ID, Uri.EscapeDataString(GetDeviceId()), Uri.EscapeDataString(GetDeviceName()));
        }

        private string GetDeviceName()
        {
            string deviceName = null;
            try
            {
                deviceName = Environment.MachineName;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            if (deviceName == null)
            {
                // This fallback keeps device_name present in the sign-in URL when the machine name
                // cannot be read.
                deviceName = "Windows";
            }
            return deviceName;
        }

        private string GetDeviceId()
        {
            string deviceId = null;

            try
            {
                // Uses the MAC address of the first IP-enabled network adapter as the device id.
                deviceId = GetIdentifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            if (deviceId == null)
            {
                // With no matching adapter or a WMI failure, the id falls back to Guid.Empty's
                // text so the URL still has a device_id value.
                deviceId = Guid.Empty.ToString();
            }

            return deviceId;
        }

        private static string GetIdentifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
        {
            string result = null;
            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // WMI booleans print as "True" or "False", so this keeps only instances whose flag
                // property is set.
                if (mo[wmiMustBeTrue].ToString() == "True")
                {
                    //Only get the first one
                    if (result == null)
                    {
                        // A null property makes ToString throw, and the empty catch then skips
                        // that adapter so the loop tries the next one. A successful read stops at
                        // the first match.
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

        public void Reset()
        {
            Logger.Func();
            // Revokes only the first stored token, the one StartAuthentication saved, then deletes
            // the file. RevokeToken swallows its own errors, so a failed revoke still leads to
            // deletion.
            string[] tokens = AuthStorageUtils.LoadTokens(STORAGE_NAME, STORAGE_KEY);
            if (tokens != null && tokens.Length > 0)
            {
                RevokeToken(tokens[0]);
            }
            AuthStorageUtils.DeleteTokens(STORAGE_NAME);
        }

        public void RevokeToken(string token)
        {
            Logger.Func();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    // Sends a form-encoded body. UploadData without a method argument issues a
                    // POST to the revoke endpoint.
                    wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    string postData = String.Format(
                        @"access_token={0}&client_id={1}&client_secret={2}",
                        token, CLIENT_ID, CLIENT_SECRET);
                    wc.UploadData(REVOKE_URL, Encoding.UTF8.GetBytes(postData));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void Prepare()
        {
            Logger.Func();
            // Does nothing if a client already exists, so it can be called before each operation.
            if (_client == null)
            {
                string[] tokens = AuthStorageUtils.LoadTokens(STORAGE_NAME, STORAGE_KEY);
                if (tokens != null && tokens.Length > 0)
                {
                    _client = new DiskSdkClient(tokens[0]);
                    return;
                }
                else
                {
                    // No stored tokens means the user must sign in, and the AUTHENTICATION_ERROR
                    // message lets callers see that. A file that exists but fails to decrypt
                    // throws from LoadTokens instead.
                    throw new Exception(AUTHENTICATION_ERROR, new Exception("Failed to load tokens"));
                }
            }
        }
        #endregion

        #region Public methods
        private static string GetRemoteFileName(string fileName)
        {
            // Remote paths are root-relative, e.g. "notes.txt" becomes "/notes.txt".
            return HOME_FOLDER + fileName;
        }
        
		public string GetFileRevision(string fileName)
		{
		    Logger.Func(fileName);
			DiskItemInfo file = GetFile(fileName);
		    return GetFileRevision(file);
		}

		/// <summary>
		/// The revision is LastModified in round-trip ("o") format, which keeps fractional seconds
		/// and the kind, so two revisions compare equal only for the same timestamp. A missing file
		/// gives null.
		/// </summary>
		private string GetFileRevision(DiskItemInfo file)
		{
			if (file != null)
			{
				DateTime lastModified = file.LastModified;
				return lastModified.ToString(@"o");
			}
			
			return null;
		}

		private DiskItemInfo GetFile(string fileName)
		{
		    // Lists the root folder and matches by display name, so only files directly under
		    // HOME_FOLDER are found.
		    return new ItemInfoTask(_client).Execute(fileName);
		}

		public byte[] DownloadFile(string fileName)
		{
		    Logger.Func(fileName);
            var result = new DownloadTask(_client).Execute(fileName);
            return result;
		}

		public string UploadFile(string fileName, byte[] data, string revision)
		{
            Logger.Func(fileName);
            string fileRevision = GetFileRevision(fileName);
            // Optimistic check: if the remote file exists and its current revision differs from
            // the one the caller last saw, the upload is refused. A missing remote file (null
            // revision) is always uploaded, whatever revision was passed.
            if (fileRevision != null && fileRevision != revision)
            {
                throw new Exception("Revisions do not match");
            }
            new UploadTask(_client).Execute(fileName, data);
            // The revision is read through a second listing after the upload, so it reflects the
            // server's new LastModified. It is null if the file is not found at that point.
            return GetFileRevision(fileName);
        }

        public string OverwriteFile(string fileName, byte[] data)
        {
            Logger.Func(fileName);
            // Same as UploadFile but without the revision comparison.
            new UploadTask(_client).Execute(fileName, data);
            return GetFileRevision(fileName);
        }
        #endregion

        #region Tasks
        private class Task
        {
            /// <summary>
            /// A null error means success and returns normally. Otherwise it always throws,
            /// wrapping not-authorized errors as AUTHENTICATION_ERROR and all others as
            /// UNKNOWN_ERROR.
            /// </summary>
            protected void HandleException(Exception ex)
            {
                if (ex != null)
                {
                    Logger.Func(ex.Message);

                    if (ex is SdkNotAuthorizedException)
                    {
                        throw new Exception(AUTHENTICATION_ERROR, ex);
                    }
                    else
                    {
                        throw new Exception(UNKNOWN_ERROR, ex);
                    }
                }
            }
        }
        
        private class ItemInfoTask : Task
		{
            private IDiskSdkClient _client;

            /// <summary>
            /// Volatile because the completion callback may write _result on a different thread
            /// from Execute, which reads it after WaitOne.
            /// </summary>
            private volatile Semaphore _semaphore;
            private volatile GenericSdkEventArgs<IEnumerable<DiskItemInfo>> _result;

            public ItemInfoTask(IDiskSdkClient client)
            {
                _client = client;
                // Initial count 0 and maximum 1, so WaitOne in Execute blocks until the callback's
                // single Release. Execute closes the semaphore, so each task instance runs once.
                _semaphore = new Semaphore(0, 1);
            }

            public DiskItemInfo Execute(string fileName)
            {
                Logger.Func();
                _client.GetListCompleted += OnGetListCompleteded;
                _client.GetListAsync(HOME_FOLDER);
                _semaphore.WaitOne();
                _semaphore.Close();
                // The handler is removed after completion so this task's callback does not fire
                // for later GetList calls on the shared client.
                _client.GetListCompleted -= OnGetListCompleteded;
                HandleException(_result.Error);
                DiskItemInfo file = null;
                if (_result != null)
				{
                    foreach (var dii in _result.Result)
                    {
                        // Directories are skipped and the first file with an exactly equal name
                        // wins. No match leaves null.
                        if (!dii.IsDirectory && dii.DisplayName == fileName)
                        {
                            file = dii;
                            break;
                        }
                    }
				}

                return file;
            }

            private void OnGetListCompleteded(object sender, GenericSdkEventArgs<IEnumerable<DiskItemInfo>> e)
            {
                Logger.Func();
                _result = e;
                _semaphore.Release();
            }
		}

        private class DownloadTask : Task, IProgress
        {
            private IDiskSdkClient _client;
            
            private volatile Semaphore _semaphore;
            private volatile SdkEventArgs _result;

            public DownloadTask(IDiskSdkClient client)
            {
                _client = client;
                _semaphore = new Semaphore(0, 1);
            }

            public byte[] Execute(string fileName)
            {
                Logger.Func();

                using (MemoryStream ms = new MemoryStream())
                {
                    // The SDK writes the downloaded bytes into ms, which is read with ToArray only
                    // after the completion callback releases the semaphore.
                    _client.DownloadFileAsync(GetRemoteFileName(fileName), ms, (IProgress)this, OnDownloadCompleted);
                    _semaphore.WaitOne();
                    _semaphore.Close();
                    HandleException(_result.Error);
                    return ms.ToArray();
                }
            }

            /// <summary>
            /// Progress reports from the SDK are ignored.
            /// </summary>
            public void UpdateProgress(ulong current, ulong total)
            {
            }

            private void OnDownloadCompleted(object sender, SdkEventArgs e)
            {
                Logger.Func();
                _result = e;
                _semaphore.Release();
            }
        }

        private class UploadTask : Task, IProgress
        {
            private IDiskSdkClient _client;

            private volatile Semaphore _semaphore;
            private volatile SdkEventArgs _result;

            public UploadTask(IDiskSdkClient client)
            {
                _client = client;
                _semaphore = new Semaphore(0, 1);
            }

            public void Execute(string fileName, byte[] data)
            {
                Logger.Func();
                // The data array is wrapped in a MemoryStream for the SDK to read from.
                _client.UploadFileAsync(GetRemoteFileName(fileName), new MemoryStream(data), (IProgress)this, OnUploadCompleted);
                _semaphore.WaitOne();
                _semaphore.Close();
                // Execute returns only after the upload completes, and throws if the SDK reported
                // an error.
                HandleException(_result.Error);
            }

            public void UpdateProgress(ulong current, ulong total)
            {
            }

            private void OnUploadCompleted(object sender, SdkEventArgs e)
            {
                Logger.Func();
                _result = e;
                _semaphore.Release();
            }
        }
        #endregion
    }
}
