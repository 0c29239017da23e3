/*
 * Decides whether Windows Hello can unlock a database and, after the user verifies, hands back
 * that database's password. CanAuthenticate gates the feature on a caller setting, platform
 * support, UnlockModel not requiring a password, and a password being available from either the
 * loaded model or the password store. Authenticate shows the consent prompt and returns the
 * password on success, or null otherwise. Each platform call waits on its async task with .Result,
 * which blocks the calling thread.
 */
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using Windows.Security.Credentials;
using Windows.Security.Credentials.UI;

namespace TallaTec.Hello
{
	public class HelloModel
	{
		private HelloModel()
		{
		}

		public static bool IsAvailable()
		{
			return KeyCredentialManager.IsSupportedAsync().AsTask().Result;
		}


		public static bool CanAuthenticate( DatabaseModel databaseModel, bool setting )
		{
			// The setting is checked first, so when it is off no platform support check is made.
			if ( !setting )
			{
				return false;
			}
			else
			{
				// A password source must exist: either the loaded model already holds it, or the
				// store has one saved under the database name.
				return IsAvailable() && !UnlockModel.IsPasswordRequired && ( databaseModel.IsLoaded || PasswordStore.HasPassword( databaseModel.Name ) );
			}
		}


		public static ProtectedString Authenticate(DatabaseModel databaseModel, out string error)
		{
			D.Func();

			error = null;

			try
			{
				var task = UserConsentVerifier.RequestVerificationAsync( StringModel.GetString( "unlock_message" ) ).AsTask();

				UserConsentVerificationResult result = task.Result;

				// A cancel returns null with error still null, which lets callers tell a user
				// cancel apart from a failure.
				switch (result)
				{
					case UserConsentVerificationResult.Verified:
						if (databaseModel.IsLoaded)
						{
							return databaseModel.Password;
						}
						else
						{
							return PasswordStore.LoadPassword(null, databaseModel.Name);
						}

					case UserConsentVerificationResult.Canceled:
						break;

					default:
						error = GetAuthenticationError(result);
						break;
				}

			}
			catch ( Exception e )
			{
				// The task's .Result wraps failures in an AggregateException, and the full text
				// becomes the error.
				error = e.ToString();
			}

			return null;
		}


		static string GetAuthenticationError(UserConsentVerificationResult result)
		{
			switch (result)
			{
				case UserConsentVerificationResult.DeviceBusy:
					return "Authentication device is busy.";

				case UserConsentVerificationResult.DeviceNotPresent:
					return "No authentication device found.";

				case UserConsentVerificationResult.DisabledByPolicy:
					return "Authentication is disabled by policy.";

				case UserConsentVerificationResult.NotConfiguredForUser:
					return "The user has no authentication information registered.";

				case UserConsentVerificationResult.RetriesExhausted:
					return "There have been too many failed attempts. Authentication is canceled.";

				default:
					return "Authentication is currently unavailable.";
			}
		}
	}
}
