/*
 * Connects the host to a cloud storage account through DropNet, limited to the app's sandbox
 * folder. StartAuthentication builds a client, fetches a request token and shows SignInDialog.
 * Once the user approves, CompleteAuthentication runs on a thread-pool thread: it exchanges the
 * request token for an access token, saves it and raises AuthenticationCompleted. Prepare instead
 * builds the client from saved tokens, and it must succeed before any file call. File calls return
 * null for a missing file and turn other failures into an Exception whose message is
 * AUTHENTICATION_ERROR or UNKNOWN_ERROR.
 */
using System;
using System.Net;
using DropNet;
using DropNet.Exceptions;
using DropNet.Models;

namespace Dropbox
{
    public class DropboxDriver
    {
		private const string AUTHENTICATION_ERROR = "AUTHENTICATION_ERROR";
		private const string UNKNOWN_ERROR = "UNKNOWN_ERROR";

		private const string APP_KEY = "APP_KEY_PLACEHOLDER";
		private const string APP_SECRET = "APP_SECRET_PLACEHOLDER";
		private const string STORAGE_NAME = "Dropbox";
		private const string STORAGE_KEY = "STORAGE_KEY_PLACEHOLDER";

		private const string CALLBACK_URL = "http://127.0.0.1";

		/// <summary>
		/// Set by StartAuthentication or Prepare. The background completion step and every account
		/// and file call share it.
		/// </summary>
		private DropNetClient _client;

		/// <summary>
		/// Raised on the thread-pool thread, so WPF handlers must marshal back to the UI thread.
		/// </summary>
		public event Action<bool> AuthenticationCompleted;

		public bool StartAuthentication ()
		{
			DebugLog.Func ();

			try
			{
				_client = new DropNetClient ( APP_KEY, APP_SECRET );
				_client.UseSandbox = true;

				_client.GetToken ();

				var url = _client.BuildAuthorizeUrl ( CALLBACK_URL );

				var dialog = new SignInDialog
				{
					SigInUrl = url,
					RequestToken = _client.UserLogin.Token,
					CallbackUrl = CALLBACK_URL
				};

				if ( dialog.ShowDialog () == true )
				{
					// The token exchange runs off the UI thread. True here means only that the
					// user approved; the final outcome arrives through AuthenticationCompleted.
					System.Threading.ThreadPool.QueueUserWorkItem ( obj => CompleteAuthentication () );

					return true;
				}
			}
			catch ( Exception ex )
			{
				DebugLog.Error ( ex );
			}

			_client = null;

			return false;
		}

		private void CompleteAuthentication ()
		{
			DebugLog.Func ();

			try
			{
				var userLogin = _client.GetAccessToken ();

				// Stored in the order token, secret, which is the order Prepare reads back.
				AuthStorageUtils.SaveTokens ( STORAGE_NAME, STORAGE_KEY, new [] { userLogin.Token, userLogin.Secret } );

				NotifyAuthenticationCompleted ( true );
			}
			catch ( Exception ex )
			{
				DebugLog.Error ( ex );

				_client = null;

				NotifyAuthenticationCompleted ( false );
			}
		}

		public void Reset ()
		{
			DebugLog.Func ();

			AuthStorageUtils.DeleteTokens ( STORAGE_NAME );
		}

		public void Prepare ()
		{
			DebugLog.Func ();

			// Once a client exists, saved tokens are never reloaded.
			if ( _client != null )
			{
				return;
			}

			var tokens = AuthStorageUtils.LoadTokens ( STORAGE_NAME, STORAGE_KEY );

			// No file, or fewer than two items, means there is no usable sign-in.
			if ( tokens != null && tokens.Length >= 2 )
			{
				_client = new DropNetClient ( APP_KEY, APP_SECRET, tokens[0], tokens[1] );
				_client.UseSandbox = true;

				return;
			}

			throw new Exception ( AUTHENTICATION_ERROR, new Exception ( "Failed to load tokens" ) );
		}

		public string GetAccountName ()
		{
			DebugLog.Func ();

			try
			{
				// Errors are logged and turned into null rather than thrown.
				var accountInfo = _client.AccountInfo ();

				return accountInfo.display_name;
			}
			catch ( Exception ex )
			{
				DebugLog.Error ( ex );
			}

			return null;
		}

		private string GetRemoteFileName ( string fileName )
		{
			// Example: "notes.db" becomes "/notes.db", a path from the sandbox root.
			return "/" + fileName;
		}

		public string GetFileRevision ( string fileName )
		{
			DebugLog.Func ( fileName );

			try
			{
				var metaData = _client.GetMetaData ( GetRemoteFileName ( fileName ) );

				// A deleted entry still has metadata, so it gives null, the same as a 404.
				if ( !metaData.Is_Deleted )
				{
					return metaData.Rev;
				}
			}
			catch ( Exception ex )
			{
				// A 404 means the file is absent and gives null. HandleException rethrows any
				// other error.
				if ( !IsFileNotFound ( ex ) )
				{
					HandleException ( ex );
				}
			}

			return null;
		}

		public byte[] DownloadFile ( string fileName )
		{
			DebugLog.Func ( fileName );

			try
			{
				return _client.GetFile ( GetRemoteFileName ( fileName ) );
			}
			catch ( Exception e )
			{
				// Same not-found rule as GetFileRevision.
				if ( !IsFileNotFound ( e ) )
				{
					HandleException ( e );
				}
			}

			return null;
		}

		public string UploadFile ( string fileName, byte[] data, string revision )
		{
			DebugLog.Func ( fileName );

			// Outside the try, so an AUTHENTICATION_ERROR from the lookup is not rethrown as
			// UNKNOWN_ERROR.
			var rev = GetFileRevision ( fileName );

			try
			{
				// A file changed elsewhere since the caller's revision is not overwritten.
				if ( rev != null && rev != revision )
				{
					throw new Exception ( "Revisions do not match" );
				}

				var metaData = _client.UploadFile ( "/", fileName, data );

				return metaData.Rev;
			}
			catch ( Exception e )
			{
				// HandleException always throws, so a failed upload surfaces as an exception, not
				// as null.
				HandleException ( e );
			}

			return null;
		}

		public string OverwriteFile ( string fileName, byte[] data )
		{
			DebugLog.Func ( fileName );

			try
			{
				var metaData = _client.UploadFile ( "/", fileName, data );

				return metaData.Rev;
			}
			catch ( Exception e )
			{
				HandleException ( e );
			}

			return null;
		}

		private bool IsFileNotFound ( Exception ex )
		{
			if ( ex is DropboxException )
			{
				var de = (DropboxException)ex;

				if ( de.StatusCode == HttpStatusCode.NotFound )
				{
					return true;
				}
			}

			return false;
		}

		private void HandleException ( Exception ex )
		{
			DebugLog.Func ( ex.Message );

			if ( ex is DropboxException )
			{
				var de = (DropboxException)ex;

				DebugLog.Print ( "StatusCode=" + de.StatusCode );

				// 401 and 403 are treated as a lost or revoked sign-in. Every other failure,
				// including ones not from DropNet, becomes UNKNOWN_ERROR, with the original as the
				// inner exception.
				if ( de.StatusCode == HttpStatusCode.Unauthorized ||
					de.StatusCode == HttpStatusCode.Forbidden )
				{
					throw new Exception ( AUTHENTICATION_ERROR, ex );
				}
			}

			throw new Exception ( UNKNOWN_ERROR, ex );
		}

		private void NotifyAuthenticationCompleted ( bool success )
		{
			DebugLog.Func ( success );

			// Skipped when nobody has subscribed.
			if ( AuthenticationCompleted != null )
			{
				AuthenticationCompleted ( success );
			}
		}
    }
}
