/*
 * Reads and writes encrypted database files by chaining streams. On save, bytes pass through zlib
 * compression and then DatabaseCipher encryption into a temporary file, which is then copied to
 * the target path. On load, the file or byte array passes through decryption and zlib
 * decompression into XDatabase.Load. Public methods catch every exception, log it and return
 * false, or 0 for the size.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using TallaTec.Support;
using Ionic.Zlib;

namespace TallaTec.Models
{
    public static class DatabaseUtils
    {
        /// <summary>
        /// FileInfo.Length throws for a missing file, so a missing or unreadable file reports 0.
        /// </summary>
        public static long GetDatabaseSize(string path)
        {
            try
            {
                FileInfo info = new FileInfo(path);
                return info.Length;
            }
            catch (Exception e)
            {
                D.Error(e);
                return 0;
            }
        }

        public static bool LoadDatabase(string path, XDatabase database, ProtectedString password)
        {
            D.Func(path);
            D.Assert(!ProtectedString.IsNullOrEmpty(password));

            try
            {
                using (var inputStream = File.OpenRead(path))
                {
                    LoadDatabase(inputStream, database, password);
                    return true;
                }
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }

        public static bool LoadDatabase(byte[] data, XDatabase database, ProtectedString password)
        {
            D.Func(data.Length);
            D.Assert(!ProtectedString.IsNullOrEmpty(password));

            try
            {
                using (var inputStream = new MemoryStream(data))
                {
                    LoadDatabase(inputStream, database, password);
                    return true;
                }
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }

        private static void LoadDatabase(Stream inputStream, XDatabase database, ProtectedString password)
        {
            D.Func();
            D.Assert(!ProtectedString.IsNullOrEmpty(password));

            // Decrypt first, then decompress, mirroring SaveDatabase; a wrong password throws here
            // and becomes false in the public overloads.
            using (CryptoStream cryptoStream = DatabaseCipher.GetDecryptStream(inputStream, password))
            using (ZlibStream zlibStream = new ZlibStream(cryptoStream, CompressionMode.Decompress))
                database.Load(zlibStream);
        }

        public static bool SaveDatabase(string path, ProtectedString password, byte[] data)
        {
            D.Func(path);
            D.Assert(!ProtectedString.IsNullOrEmpty(password));

            string tempFile = null;
            try
            {
                tempFile = Path.GetTempFileName();
                // Disposal runs innermost first: zlib flushes its tail, the crypto stream writes
                // its final block, then the file closes. GetTempFileName creates an empty file, so
                // OpenWrite has nothing left over.
                using (var outputStream = File.OpenWrite(tempFile))
                using (CryptoStream cryptoStream = DatabaseCipher.GetEncryptStream(outputStream, password))
                using (ZlibStream zlibStream = new ZlibStream(cryptoStream, CompressionMode.Compress))
                    zlibStream.Write(data, 0, data.Length);

                var dir = Path.GetDirectoryName(path);
                Directory.CreateDirectory(dir);
                // The target is written only after the encrypted file is complete, so a failure
                // while encrypting leaves the existing database as it was.
                FileUtils.CopyFile(tempFile, path);
                File.Delete(tempFile);

                return true;
            }
            catch (Exception e)
            {
                D.Error(e);
                if (tempFile != null)
                {
                    try { File.Delete(tempFile); }
                    catch (Exception) { }
                }
                return false;
            }
        }
    }
}
