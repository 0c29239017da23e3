/*
 * Locates and manages encrypted database and config files in one data directory chosen once when
 * the class is first used. A Data folder next to the running assembly makes the app portable and
 * holds the files; otherwise a folder under local application data is used and created if needed.
 * Names follow prefix + suffix + extension, which the validation and suffix helpers take apart
 * again. Loading and saving are mirror pipelines: saving compresses with zlib and then encrypts,
 * loading decrypts and then decompresses, and both report failure by returning false rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Ionic.Zlib;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Database
{
    public static class DatabaseUtils
    {
        private const string WIN_DATA_FOLDER = "TallaTec";
        private const string UWP_DATA_FOLDER = "Packages\\51041TallaTec.PasswordManagerTallaTec_wh7zearnzvtm6\\LocalCache\\Local\\TallaTec";
        private const string PORTABLE_DATA_FOLDER = "Data";
        public const string PREFIX = "TallaTec";
        public const string DATABASE_EXT = ".db";
        public const string CONFIG_EXT = ".cfg";

        public static bool IsPortable { get; private set; }

        /// <summary>
        /// Folder used by GetPath and therefore by listing, existence checks, load, save, rename
        /// and delete.
        /// </summary>
        public static string Dir { get; private set; }
        
        /// <summary>
        /// Same as Dir except on UWP, where it points to the package cache folder if that folder
        /// exists; only GetTruePath uses it.
        /// </summary>
        public static string TrueDir { get; private set; }

        static DatabaseUtils()
        {
            D.Func();
            
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A portable install is detected only by the presence of the Data folder; the folder
            // is never created here.
            IsPortable = Directory.Exists(Path.Combine(dir, PORTABLE_DATA_FOLDER));
            
            if (IsPortable)
            {
                Dir = TrueDir = Path.Combine(dir, PORTABLE_DATA_FOLDER);
                return;
            }
            
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            var realDir = Path.Combine(localAppData, WIN_DATA_FOLDER);
            if (!Directory.Exists(realDir))
            {
                Directory.CreateDirectory(realDir);
            }

            Dir = TrueDir = realDir;

            if (MiscUtils.IsUwp())
            {
                realDir = Path.Combine(localAppData, UWP_DATA_FOLDER);
                if (Directory.Exists(realDir))
                {
                    TrueDir = realDir;
                }
            }
        }

        /// <summary>
        /// Accepts names of the form prefix + suffix + ".db" where the suffix has only letters,
        /// digits and spaces; an empty suffix is accepted.
        /// </summary>
        public static bool ValidateDatabaseFileName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) &&
                fileName.StartsWith(PREFIX) &&
                fileName.EndsWith(DATABASE_EXT) &&
                ValidateFileNameSuffix(GetSuffix(fileName));
        }

        public static bool ValidateFileNameSuffix(string suffix)
        {
            D.Assert(suffix != null);
            
            for (var i = 0; i < suffix.Length; i++)
            {
                var c = suffix[i];
                // Any other character, such as a dot, dash or path separator, makes the suffix
                // invalid.
                if (!char.IsLetterOrDigit(c) && c != ' ')
                {
                    return false;
                }
            }

            return true;
        }

        public static string GetSuffix(string fileName)
        {
            // Requires a name at least as long as the prefix, since the prefix length is cut off
            // without checking its text.
            D.Assert(fileName.Length >= PREFIX.Length);

            var suffix = fileName.Substring(PREFIX.Length);
            // Only the last dot starts the extension: prefix + "Work.old.db" gives the suffix
            // "Work.old"; with no dot the whole remainder is returned.
            var lastDotPos = suffix.LastIndexOf(".");
            if (lastDotPos == -1)
            {
                lastDotPos = suffix.Length;
            }

            suffix = suffix.Substring(0, lastDotPos);
            return suffix;
        }
        
        public static string GetDatabaseFileName(string suffix)
        {
            return GetFileName(PREFIX, suffix, DATABASE_EXT);
        }

        public static string GetConfigFileName(string suffix)
        {
            return GetFileName(PREFIX, suffix, CONFIG_EXT);
        }

        public static string GetFileName(string prefix, string suffix, string ext)
        {
            return prefix + suffix + ext;
        }

        public static List<string> ListDatabases()
        {
            var list = new List<string>();
            // Lists only files in Dir that match the prefix and database extension, and returns
            // bare file names, not paths, in sorted order.
            foreach (var path in Directory.GetFiles(Dir, PREFIX + "*" + DATABASE_EXT))
            {
                var fileName = Path.GetFileName(path);
                list.Add(fileName);
            }
            list.Sort();
            return list;
        }

        public static string GetFileNameWithDate(string fileName)
        {
            return GetFileNameWithDate(fileName, 0);
        }

        /// <summary>
        /// Inserts today's date as year-month-day, with month and day padded to two digits, before
        /// the last dot: "a.db" becomes "a_&lt;date&gt;.db", and with copy 2 "a_&lt;date&gt;_2.db".
        /// A copy value of 0 adds no number.
        /// </summary>
        public static string GetFileNameWithDate(string fileName, int copy)
        {
            var now = DateTime.Now;
            var prefix = string.Format("{0}-{1,2:D2}-{2,2:D2}", now.Year, now.Month, now.Day);

            var lastDotPos = fileName.LastIndexOf(".");
            if (lastDotPos == -1)
            {
                lastDotPos = fileName.Length;
            }

            if (copy == 0)
            {
                return fileName.Substring(0, lastDotPos) + "_" + prefix + fileName.Substring(lastDotPos);
            }

            return fileName.Substring(0, lastDotPos) + "_" + prefix + "_" + copy + fileName.Substring(lastDotPos);
        }

        public static string GetPath(string fileName)
        {
            return Path.Combine(Dir, fileName);
        }

        public static string GetTruePath(string fileName)
        {
            return Path.Combine(TrueDir, fileName);
        }

        public static bool Exists(string fileName)
        {
            return File.Exists(GetPath(fileName));
        }

        /// <summary>
        /// Returns 0 both for an empty file and when the size cannot be read.
        /// </summary>
        public static long GetSize(string fileName)
        {
            try
            {
                var info = new FileInfo(GetPath(fileName));
                return info.Length;
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return 0;
        }

        public static bool Delete(string fileName)
        {
            D.Func(fileName);
            
            return FileUtils.DeleteFile(GetPath(fileName));
        }

        /// <summary>
        /// Done as copy then delete; if the copy fails the old file is left in place and false is
        /// returned, but a failing delete throws.
        /// </summary>
        public static bool Rename(string oldFileName, string newFileName)
        {
            D.Func(oldFileName, newFileName);

            if (FileUtils.CopyFile(GetPath(oldFileName), GetPath(newFileName)))
            {
                File.Delete(GetPath(oldFileName));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the whole decrypt-decompress-parse pipeline finished without
        /// throwing; the database may be partly filled when it returns false.
        /// </summary>
        public static bool LoadDatabase(string fileName, XDatabase database, ProtectedString password)
        {
            D.Func(fileName);
            
            D.Assert(!ProtectedString.IsNullOrEmpty(password));
            var path = GetPath(fileName);
            try
            {
                using (var input = File.OpenRead(path))
                {
                    LoadDatabase(input, database, password);
                    return true;
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return false;
        }

        public static bool LoadDatabase(byte[] data, XDatabase database, ProtectedString password)
        {
            D.Func(data.Length);
            
            D.Assert(!ProtectedString.IsNullOrEmpty(password));
            try
            {
                using (var input = new MemoryStream(data))
                {
                    LoadDatabase(input, database, password);
                    return true;
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return false;
        }

        static void LoadDatabase(Stream inputStream, XDatabase database,
            ProtectedString password)
        {
            D.Func();
            
            D.Assert(!ProtectedString.IsNullOrEmpty(password));

            // Decryption wraps the raw stream and decompression wraps the decrypted stream, the
            // reverse of the order used by SaveDatabase.
            using (var cs = DatabaseCipher.GetDecryptStream(inputStream, password))
            using (var zlib = new ZlibStream(cs, CompressionMode.Decompress))
            {
                database.Load(zlib);
            }
        }

        public static bool SaveDatabase(string fileName, ProtectedString password, byte[] data)
        {
            D.Func(fileName);
            
            D.Assert(!ProtectedString.IsNullOrEmpty(password));

            var path = GetPath(fileName);
            string tmpFileName = null;
            try
            {
                // do this weird thing to write all the file at once
                tmpFileName = Path.GetTempFileName();
                using (var outputStream = File.OpenWrite(tmpFileName))
                using (var cs = DatabaseCipher.GetEncryptStream(outputStream, password))
                using (var zlib = new ZlibStream(cs, CompressionMode.Compress))
                {
                    // The nested using blocks dispose in reverse order, so zlib flushes its last
                    // compressed bytes into the cipher stream before the cipher and the file are
                    // closed.
                    zlib.Write(data, 0, data.Length);
                }

                // Creates the target folder if it is missing so the copy does not fail for a new
                // location.
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                var succeeded = FileUtils.CopyFile(tmpFileName, path);
                // The temporary file is deleted whether or not the copy succeeded; the copy result
                // alone decides the return value.
                File.Delete(tmpFileName);

                return succeeded;
            }
            catch (Exception e)
            {
                D.Error(e);
                // Removes the temporary file on failure too, ignoring any error from that cleanup
                // so the method still returns false.
                if (tmpFileName != null)
                {
                    try { File.Delete(tmpFileName); }
                    catch (Exception) { }
                }
            }

            return false;
        }
    }
}
