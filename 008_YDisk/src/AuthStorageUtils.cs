/*
 * Persists a list of token strings for the current Windows user. SaveTokens joins them with CRLF,
 * encrypts the UTF-16 text with DPAPI in user scope using the key as extra entropy, and writes it
 * to "<name>.auth". LoadTokens reverses these steps and DeleteTokens removes the file. All three
 * resolve the same path through GetStoragePath, so saving and loading must use the same storage
 * name and key.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace YDisk
{
    class AuthStorageUtils
    {
        private const string EOL = "\r\n";

        /// <summary>
        /// Derives a per-user folder from the roaming user.config location. Two GetDirectoryName
        /// calls strip the file name and then the version folder, so the .auth file sits above the
        /// per-version folders. The folder is created here because it may not exist before any
        /// settings are saved.
        /// </summary>
        private static string GetStoragePath(string fileName)
        {
            // http://msdn.microsoft.com/en-us/library/system.configuration.configurationmanager.openexeconfiguration.aspx
            // "appDir/Company/AppName_<string evidence Hash>/Version/user.config"
            string userConfigPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;

            // "appDir"
            string appLowDir = Path.GetDirectoryName(Path.GetDirectoryName(userConfigPath));
            if (!Directory.Exists(appLowDir))
            {
                Directory.CreateDirectory(appLowDir);
            }

            return Path.Combine(appLowDir, fileName);
        }

        public static string[] LoadTokens(string storageName, string key)
        {
            Logger.Func(storageName);

            string storagePath = GetStoragePath(storageName + ".auth");
            byte[] plainData = null;
            
            if (File.Exists(storagePath))
            {
                plainData = File.ReadAllBytes(storagePath);
            }
            
            if (plainData == null)
            {
                // The file is missing. Return null so the caller can start authentication process.
                return null;
            }

            byte[] entropy = Encoding.Unicode.GetBytes(key);
            // Unprotect throws a CryptographicException if the key differs from the one used at
            // save time or if another Windows user saved the file. That exception is not caught
            // here.
            byte[] decryptedData = ProtectedData.Unprotect(plainData, entropy, DataProtectionScope.CurrentUser);
            string decryptedText = Encoding.Unicode.GetString(decryptedData);

            // StringSplitOptions.None keeps empty entries, so the array mirrors what SaveTokens
            // joined. A token that itself contains CRLF would come back split in two.
            return decryptedText.Split(new string[] { EOL }, StringSplitOptions.None);
        }

        public static void SaveTokens(string storageName, string key, string[] tokens)
        {
            Logger.Func(storageName);

            StringBuilder tokenStringBuilder = new StringBuilder();
			for (int i = 0; i < tokens.Length; ++i)
            {
                tokenStringBuilder.Append(tokens[i]);
                // The separator goes only between tokens, e.g. {"a","b"} becomes "a\r\nb", which
                // matches the Split in LoadTokens.
                if (i != tokens.Length - 1)
                {
                    tokenStringBuilder.Append(EOL);
                }
            }
            string dataString = tokenStringBuilder.ToString();

            byte[] entropy = Encoding.Unicode.GetBytes(key);
            byte[] encryptedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(dataString), entropy, DataProtectionScope.CurrentUser);

            string storagePath = GetStoragePath(storageName + ".auth");
            // WriteAllBytes replaces any earlier file, so saving always discards the previous
            // token set.
            File.WriteAllBytes(storagePath, encryptedData);
        }

        public static void DeleteTokens(string storageName)
        {
            Logger.Func(storageName);

            string storagePath = GetStoragePath(storageName + ".auth");
            // File.Delete does nothing when the file is absent, so this can be called even when no
            // tokens were saved.
            File.Delete(storagePath);
        }
    }
}
