using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TallaTec.Clouds
{
    /// <summary>
    /// Serialises authorisation tokens to local storage and fetches them when required
    /// </summary>
    internal class AuthStorageUtils
    {
        #region Fields

        private const string EOL = "\r\n";

        #endregion Fields

        #region Private methods

        /// <summary>
        /// Function to get the storage path
        /// </summary>
        /// <param name="fileName">File name only</param>
        /// <returns>String containing file path</returns>
        private static string GetStoragePath(string fileName)
        {
            /*
             * Use the folder of the per user config file of the executable
             * as the place to store authorisation files
             */
            var configName = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;

            // get the parent of the config file's directory
            string directoryName = Path.GetDirectoryName(Path.GetDirectoryName(configName));

            // See if it exists
            if (!Directory.Exists(directoryName))
            {
                // Try to create directory
                Directory.CreateDirectory(directoryName);
            }

            return Path.Combine(directoryName, fileName);
        }

        #endregion Private methods

        #region Public methods

        /// <summary>
        /// Builds path for authorization file, parses and returns access tokens from it
        /// </summary>
        /// <param name="storageName">Name of file containing tokens</param>
        /// <param name="key">Decryption key</param>
        /// <returns>Array containing required tokens</returns>
        public static string[] LoadTokens(string storageName, string key)
        {
            D.Func(storageName);
            // A missing file returns null rather than an empty array, so callers can tell "never
            // saved" apart from "saved empty".
            byte[] storedData = LoadData(storageName, key);
            if (storedData == null)
            {
                return null;
            }

            string line = Encoding.Unicode.GetString(storedData);
            // StringSplitOptions.None keeps empty tokens, so their positions match what was saved;
            // an empty stored string comes back as one empty element.
            return line.Split(new string[] { EOL }, StringSplitOptions.None);
        }

        /// <summary>
        /// Reads and decrypts the data of an authentication file; null when there is none
        /// </summary>
        /// <param name="storageName">Name of file containing the data</param>
        /// <param name="key">Decryption key</param>
        public static byte[] LoadData(string storageName, string key)
        {
            string storagePath = GetStoragePath(storageName + ".auth");
            byte[] encryptedData = File.Exists(storagePath) ? File.ReadAllBytes(storagePath) : null;
            if (encryptedData == null)
            {
                return null;
            }

            // The key acts as DPAPI entropy and must match the key used by SaveTokens, or
            // Unprotect throws CryptographicException.
            byte[] entropy = Encoding.Unicode.GetBytes(key);
            // Only the same Windows user can decrypt, because the data is bound to
            // DataProtectionScope.CurrentUser.
            return ProtectedData.Unprotect(encryptedData, entropy, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Serialises tokens to a local authentication file
        /// </summary>
        /// <param name="storageName">Name of file containg tokens</param>
        /// <param name="key">Encryption key</param>
        /// <param name="tokens">Array of tokens</param>
        public static void SaveTokens(string storageName, string key, string[] tokens)
        {
            D.Func(storageName);
            var builder = new StringBuilder();
            int i = 0;
            // The tokens are joined with CRLF and no trailing separator, so ["a","b"] becomes
            // "a\r\nb". A token that itself contains CRLF would split into two on load.
            for (; i < tokens.Length; i++)
            {
                builder.Append(tokens[i]);
                if (i != tokens.Length - 1)
                {
                    builder.Append(EOL);
                }
            }
            string data = builder.ToString();

            byte[] entropy = Encoding.Unicode.GetBytes(key);
            //encrypted data
            byte[] encryptedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(data), entropy, DataProtectionScope.CurrentUser);
            string storagePath = GetStoragePath(storageName + ".auth");
            // This overwrites any existing file.
            File.WriteAllBytes(storagePath, encryptedData);
        }

        /// <summary>
        /// Deletes local authentication file
        /// </summary>
        /// <param name="storageName">Name of file containing tokens</param>
        public static void DeleteTokens(string storageName)
        {
            D.Func(storageName);
            string storagePath = GetStoragePath(storageName + ".auth");
            // File.Delete does not throw when the file is absent.
            File.Delete(storagePath);
        }

        #endregion Public methods
    }
}
