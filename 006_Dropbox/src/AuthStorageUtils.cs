/*
 * Keeps a list of token strings in one file per storage name, encrypted with Windows DPAPI for the
 * current user. SaveTokens joins the tokens with CRLF, encodes them as UTF-16 and protects them
 * with the key as extra entropy. LoadTokens reverses each step, so both calls must pass the same
 * key. All three public methods reach the file through GetStoragePath.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dropbox
{
    internal class AuthStorageUtils
    {
		private const string EOL = "\r\n";

		/// <summary>
		/// Puts the file in the parent of the folder that holds the per-user config file. It
		/// creates that folder when absent, so reads, writes and deletes never meet a missing
		/// directory.
		/// </summary>
		private static string GetStoragePath ( string fileName )
		{
			var exeConfigPath = ConfigurationManager
				.OpenExeConfiguration ( ConfigurationUserLevel.PerUserRoamingAndLocal )
				.FilePath;

			var folder = Path.GetDirectoryName ( Path.GetDirectoryName ( exeConfigPath ) );

			if ( !Directory.Exists ( folder ) )
			{
				Directory.CreateDirectory ( folder );
			}

			var path = Path.Combine ( folder, fileName );

			return path;
		}

		public static string[] LoadTokens ( string storageName, string key )
		{
			DebugLog.Func ( storageName );

			var path = GetStoragePath ( storageName + ".auth" );

			// A missing file gives null rather than an exception.
			var data = File.Exists ( path ) ? File.ReadAllBytes ( path ) : null;

			if ( data == null )
			{
				return null;
			}

			var entropy = Encoding.Unicode.GetBytes ( key );

			// Throws if the file was protected with a different key or by another Windows user.
			var bytes = ProtectedData.Unprotect ( data, entropy, DataProtectionScope.CurrentUser );

			var dataStr = Encoding.Unicode.GetString ( bytes );

			// Example: ["abc","xyz"] was stored as "abc\r\nxyz" and splits back into two items. A
			// token that itself contains CRLF would come back split.
			return dataStr.Split ( new [] { EOL }, StringSplitOptions.None );
		}

		public static void SaveTokens ( string storageName, string key, string[] tokens )
		{
			DebugLog.Func ( storageName );

			var sb = new StringBuilder ();

			for ( int i = 0; i < tokens.Length; i++ )
			{
				sb.Append ( tokens[i] );

				if ( i != tokens.Length - 1 )
				{
					sb.Append ( EOL );
				}
			}

			var dataStr = sb.ToString ();

			var entropy = Encoding.Unicode.GetBytes ( key );

			var data = ProtectedData.Protect ( Encoding.Unicode.GetBytes ( dataStr ), entropy, DataProtectionScope.CurrentUser );

			var path = GetStoragePath ( storageName + ".auth" );

			File.WriteAllBytes ( path, data );
		}

		public static void DeleteTokens ( string storageName )
		{
			DebugLog.Func ( storageName );

			var path = GetStoragePath ( storageName + ".auth" );

			File.Delete ( path );
		}
    }
}
