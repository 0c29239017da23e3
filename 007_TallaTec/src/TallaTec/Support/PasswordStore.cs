/*
 * Keeps database passwords on this computer, one file per database beside it (TallaTec<name>.key),
 * so that a database can be opened without typing its password: extra databases when the main one
 * is unlocked, the main one by Windows Hello or fast unlock. The password is encrypted with the key
 * the caller gives (PBKDF2, AES and an HMAC that tells a wrong key), or with no key when Windows
 * Hello guards it, and then with the user's DPAPI key.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using TallaTec.Database;

namespace TallaTec.Support
{
    public static class PasswordStore
    {
        private const string KEY_EXT = ".key";
        private const int SALT_LENGTH = 16;
        private const int MAC_LENGTH = 32;
        private const int ITERATIONS = 10000;

        public static void SavePassword(ProtectedString key, ProtectedString password, string name)
        {
            D.Func(name);

            var data = password.GetUTF8Bytes();
            byte[] blob;
            if (key == null)
            {
                blob = new byte[] {0}.Concat(data).ToArray();
            }
            else
            {
                var salt = new byte[SALT_LENGTH];
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(salt);
                }

                DeriveKeys(key, salt, out var aesKey, out var macKey);
                byte[] encrypted;
                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.IV = salt;
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        encrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
                    }
                }

                using (var hmac = new HMACSHA256(macKey))
                {
                    blob = new byte[] {1}.Concat(salt).Concat(hmac.ComputeHash(encrypted)).Concat(encrypted).ToArray();
                }
            }

            Array.Clear(data, 0, data.Length);
            FileUtils.SaveFile(GetPath(name), ProtectedData.Protect(blob, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>Null when no password is kept for the database or the key is not the one it was kept with.</summary>
        public static ProtectedString LoadPassword(ProtectedString key, string name)
        {
            D.Func(name);

            var file = FileUtils.LoadFile(GetPath(name));
            if (file == null)
            {
                return null;
            }

            try
            {
                var blob = ProtectedData.Unprotect(file, null, DataProtectionScope.CurrentUser);
                if (blob[0] == 0)
                {
                    return key == null ? ProtectedString.FromUTF8Bytes(blob.Skip(1).ToArray()) : null;
                }

                if (key == null)
                {
                    return null;
                }

                var salt = blob.Skip(1).Take(SALT_LENGTH).ToArray();
                var mac = blob.Skip(1 + SALT_LENGTH).Take(MAC_LENGTH).ToArray();
                var encrypted = blob.Skip(1 + SALT_LENGTH + MAC_LENGTH).ToArray();
                DeriveKeys(key, salt, out var aesKey, out var macKey);
                using (var hmac = new HMACSHA256(macKey))
                {
                    if (!hmac.ComputeHash(encrypted).SequenceEqual(mac))
                    {
                        return null;
                    }
                }

                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.IV = salt;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return ProtectedString.FromUTF8Bytes(decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length));
                    }
                }
            }
            catch (Exception e)
            {
                D.Error(e);
                return null;
            }
        }

        public static bool HasPassword(string name)
        {
            return DatabaseUtils.Exists(GetFileName(name));
        }

        public static void EraseData(string name)
        {
            D.Func(name);
            DatabaseUtils.Delete(GetFileName(name));
        }

        private static void DeriveKeys(ProtectedString key, byte[] salt, out byte[] aesKey, out byte[] macKey)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(key.GetUnicodeBytes(), salt, ITERATIONS))
            {
                aesKey = pbkdf2.GetBytes(32);
                macKey = pbkdf2.GetBytes(32);
            }
        }

        private static string GetFileName(string name) => DatabaseUtils.GetFileName(DatabaseUtils.PREFIX, name, KEY_EXT);

        private static string GetPath(string name) => DatabaseUtils.GetPath(GetFileName(name));
    }
}
