/*
 * Implements a CloudDriver that keeps each document in the SkyDrive root folder under its name
 * plus ".doc". Authenticate shows the sign-in dialog and exchanges the returned code on a
 * background task. Prepare instead restores a session from the stored refresh token. Both set the
 * shared connect client that every file operation needs. File calls block on the async client and
 * turn failures into SyncException through HandleException.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Live;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.SkyDrive
{
	public class SkyDriveDriver : CloudDriver, IRefreshTokenHandler
	{
		private const string CLIENT_ID = "YOUR_CLIENT_ID"; 
		private const string CALLBACK_URL = "https://login.live.com/oauth20_desktop.srf";
		private const string HOME_FOLDER = "me/skydrive";
		private const string STORAGE_NAME = "SkyDrive2";
		private const string STORAGE_KEY = "YOUR_STORAGE_KEY";

		/// <summary>
		/// SCOPES2 adds wl.emails to SCOPES. Sign-in always requests SCOPES2, while GetScopes
		/// chooses the set used when restoring a session.
		/// </summary>
		private static readonly string[] SCOPES = { "wl.signin", "wl.basic", "wl.offline_access", "wl.skydrive_update"};
		private static readonly string[] SCOPES2 = { "wl.signin", "wl.basic", "wl.emails", "wl.offline_access", "wl.skydrive_update"};

		private LiveAuthClient _authClient;
		/// <summary>
		/// Null until CompleteAuthentication or Prepare sets it. It is volatile because the
		/// background exchange task writes it and later calls on other threads read it.
		/// </summary>
		private volatile LiveConnectClient _connectClient;
		/// <summary>
		/// Refresh token cached between the two IRefreshTokenHandler callbacks, which run on pool
		/// tasks.
		/// </summary>
		private volatile RefreshTokenInfo _refreshToken;

		public SkyDriveDriver()
		{
			D.Func();
			// Passing this makes the driver the auth client's refresh-token handler, so tokens
			// flow through the explicit interface methods below.
			_authClient = new LiveAuthClient(CLIENT_ID, this);
		}

		public override void Authenticate()
		{
			D.Func();
			try
			{
				var authDialog = new SkyDriveDialog();
				authDialog.SignInUrl = _authClient.GetLoginUrl(SCOPES2);
				authDialog.SignOutUrl = _authClient.GetLogoutUrl();
				authDialog.CallbackUrl = CALLBACK_URL;
				// Blocks until the dialog closes. AuthResult stays null if the window closed
				// before the callback page loaded.
				authDialog.ShowDialog();

				if (authDialog.AuthResult != null)
				{
					if (authDialog.AuthResult.AuthorizeCode != null)
					{
						// Authenticate returns before the exchange finishes;
						// CompleteAuthentication reports the outcome.
						Task.Factory.StartNew(() => CompleteAuthentication(authDialog.AuthResult.AuthorizeCode), TaskCreationOptions.LongRunning);
						return;
					}

					D.Print(authDialog.AuthResult.ErrorDescription);
				}
			}
			catch (Exception ex)
			{
				D.Error(ex);
			}

			// Reached on cancel, on an error result without a code, or on any exception.
			NotifyAuthenticationCompleted(false);
		}

		private string[] GetScopes()
		{
			string[] tokens = AuthStorageUtils.LoadTokens(STORAGE_NAME, STORAGE_KEY);

			// Stored tokens are [refreshToken, marker]. Only the marker "SCOPES2" selects the set
			// with wl.emails; a missing or different marker falls back to SCOPES.
			if (tokens != null && tokens.Length >= 2 && tokens[1] == "SCOPES2")
			{
				return SCOPES2;
			}

			return SCOPES;
		}

		private void CompleteAuthentication(string code)
		{
			D.Func();
			try
			{
				// .Result blocks this background thread, and a failed exchange surfaces as an
				// exception caught below.
				LiveConnectSession session = _authClient.ExchangeAuthCodeAsync(code).Result;
				_connectClient = new LiveConnectClient(session);
				NotifyAuthenticationCompleted(true);
			}
			catch (Exception ex)
			{
				D.Error(ex);
				NotifyAuthenticationCompleted(false);
			}
		}

		public override void Reset()
		{
			D.Func();
			// Clears only the stored tokens; the in-memory client and cached token are kept.
			AuthStorageUtils.DeleteTokens(STORAGE_NAME);
		}

		public override bool TryGetUserInfo(out string userName, out string userEmail)
		{
			D.Func();
			try
			{
				dynamic me = _connectClient.GetAsync("me").Result.Result;
				userName = me.name;

				var emails = me.emails;
				if (emails != null) {
					string email = emails.preferred;
					userEmail = email;
				} else {
					userEmail = null;
				}
				return true;
			}
			catch (Exception ex)
			{
				D.Error(ex);
				userName = null;
				userEmail = null;
				return false;
			}
		}

		public override void Prepare()
		{
			D.Func();
			// With no client yet, InitializeAsync asks the handler for the stored refresh token to
			// rebuild a session.
			if (_connectClient == null)
			{
				LiveLoginResult result = _authClient.InitializeAsync(GetScopes()).Result;

				if (result.Session != null)
				{
					_connectClient = new LiveConnectClient(result.Session);
					return;
				}

				throw new SyncException(SyncError.AuthenticationFailed, new Exception("Failed to restore session"));
			}
		}

		private string GetRemoteFileName(string fileName)
		{
			return fileName + ".doc";
		}

		public override string GetFileRevision(string fileName)
		{
			D.Func(fileName);

			try
			{
				// The revision is the remote file's updated time, or null when no such file
				// exists.
				SkyDriveItem file = GetFile(GetRemoteFileName(fileName));
				return GetFileRevision(file);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}

			return null;
		}

		private string GetFileRevision(SkyDriveItem file)
		{
			return file != null ? file.UpdatedTime : null;
		}

		private void CheckResultForError(LiveOperationResult result)
		{
			// A response carrying an error object becomes an exception with its message.
			dynamic data = result.Result;
			var error = data.error;

			if (error != null)
			{
				string errorMessage = error.message;
				throw new Exception(errorMessage ?? "Unknown Live Operation error");
			}
		}

		private SkyDriveItem GetFile(string fileName)
		{
			D.Func(fileName);

			// Lists the root folder on every call and returns the first non-folder whose name
			// matches ignoring case.
			var result = _connectClient.GetAsync("me/skydrive/files").Result;
			CheckResultForError(result);

			dynamic data = result.Result;
			var files = data.data;
			foreach (var info in files)
			{
				SkyDriveItem file = new SkyDriveItem(info);

				if (file.IsFile && fileName.Equals(file.Name, StringComparison.OrdinalIgnoreCase))
				{
					return file;
				}
			}

			return null;
		}

		public override byte[] DownloadFile(string fileName)
		{
			D.Func(fileName);

			try
			{
				var file = GetFile(GetRemoteFileName(fileName));
				if (file != null)
				{
					var operation = _connectClient.DownloadAsync(file.Id + "/content").Result;

					if (operation.Stream != null)
					{
						// Copies the stream in 32768-byte chunks until Read returns 0.
						var buffer = new byte[1024*32];
						using (operation.Stream)
						using (var ms = new MemoryStream())
						{
							while (true)
							{
								int count = operation.Stream.Read(buffer, 0, buffer.Length);
								if (count <= 0)
								{
									break;
								}

								ms.Write(buffer, 0, count);
							}

							return ms.ToArray();
						}
					}
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}


			// Reached when the file is missing or has no stream. Exceptions never get here,
			// because HandleException always throws.
			return null;
		}

		public override string UploadFile(string fileName, byte[] data, string revision)
		{
			D.Func(fileName);

			try
			{
				var remoteFile = GetFile(GetRemoteFileName(fileName));
				// A new file uploads freely. An existing one uploads only when the caller's
				// revision equals its current updated time.
				if (remoteFile != null && GetFileRevision(remoteFile) != revision)
				{
					throw new Exception("Revisions do not match");
				}

				_connectClient.UploadAsync(HOME_FOLDER, GetRemoteFileName(fileName), new MemoryStream(data), OverwriteOption.Overwrite).Wait();
				// Lists the folder again to read the revision after the upload.
				return GetFileRevision(fileName);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}

			return null;
		}

		public override string OverwriteFile(string fileName, byte[] data)
		{
			D.Func(fileName);

			try
			{
				_connectClient.UploadAsync(HOME_FOLDER, GetRemoteFileName(fileName), new MemoryStream(data), OverwriteOption.Overwrite).Wait();
				return GetFileRevision(fileName);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}

			return null;
		}

		private void HandleException(Exception ex)
		{
			D.Func();
			D.Error(ex);

			// A 401 maps to AuthenticationFailed; every other exception becomes NetworkError.
			if (ex is HttpException && ((HttpException) ex).GetHttpCode() == (int) HttpStatusCode.Unauthorized)
			{
				throw new SyncException(SyncError.AuthenticationFailed, ex);
			}

			throw new SyncException(SyncError.NetworkError, ex);
		}

		Task IRefreshTokenHandler.SaveRefreshTokenAsync(RefreshTokenInfo tokenInfo)
		{
			return Task.Factory.StartNew(() =>
			{
				_refreshToken = tokenInfo;
				// Writes the "SCOPES2" marker that GetScopes checks on the next restore.
				AuthStorageUtils.SaveTokens(STORAGE_NAME, STORAGE_KEY, new string[]{tokenInfo.RefreshToken, "SCOPES2"});
			});
		}

		Task<RefreshTokenInfo> IRefreshTokenHandler.RetrieveRefreshTokenAsync()
		{
			return Task.Factory.StartNew(() =>
			{
				// Reads storage only while nothing is cached; tokens[0] is the refresh token.
				// Returns null when nothing is stored.
				if (_refreshToken == null)
				{
					string[] tokens = AuthStorageUtils.LoadTokens(STORAGE_NAME, STORAGE_KEY);
					if (tokens != null && tokens.Length >= 1)
					{
						_refreshToken = new RefreshTokenInfo(tokens[0]);
					}
				}

				return _refreshToken;
			});
		}
	}
}
