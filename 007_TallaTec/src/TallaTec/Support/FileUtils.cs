/*
 * Wraps common System.IO file and directory calls so that failures go to D.Error and come back as
 * return values instead of exceptions: false, null, -1, DateTime.MinValue or an empty array.
 * LoadFile reads through the StreamUtils ReadFully extension. CopyFile chooses File.Copy or a
 * manual stream copy depending on MiscUtils.IsUwp.
 */
using System;
using System.IO;

namespace TallaTec.Support
{
    public static class FileUtils
    {
        /// <summary>
        /// Creates the parent directory first if it is missing. An empty directory name means a
        /// bare file name relative to the current directory. File.Create truncates an existing
        /// file, and null data throws inside the try, so the method returns false.
        /// </summary>
        public static bool SaveFile(string path, byte[] data)
        {
            try
            {
                var dir = Path.GetDirectoryName(path);

                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }

                using (var file = File.Create(path))
                {
                    file.Write(data, 0, data.Length);
                }

                return true;
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue both for a missing file and on error, so callers cannot tell
        /// the two apart. The time comes back in local time.
        /// </summary>
        public static DateTime GetFileLastWriteTime(String path)
        {
            try
            {
                if (File.Exists(path)) {
                    return File.GetLastWriteTime(path);
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// -1 marks a missing file or an error, keeping it distinct from a real zero-length file.
        /// </summary>
        public static long GetFileSize(String path)
        {
            try
            {
                if (File.Exists(path)) {
                    FileInfo fileInfo = new FileInfo(path);
                    return fileInfo.Length;
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return -1;
        }

        /// <summary>
        /// Loads the whole file into memory and returns null on any failure, including a missing
        /// file.
        /// </summary>
        public static byte[] LoadFile(string path)
        {
            try
            {
                using (var file = File.OpenRead(path))
                {
                    return file.ReadFully();
                }
            }
            catch (Exception e)
            {
                D.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Returns true even when the file did not exist, since File.Delete does not throw when
        /// only the file is missing.
        /// </summary>
        public static bool DeleteFile(string path)
        {
            try
            {
                File.Delete(path);

                return true;
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also builds any missing parent folders, so true means the full
        /// path exists afterwards.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            D.Func(path);
            try
            {
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }

                return true;
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }

        /// <summary>
        /// An empty array on failure, such as a missing directory, lets callers loop without a null
        /// check. Only files directly in the folder are listed.
        /// </summary>
        public static string[] GetFiles(string path)
        {
            try
            {
                return Directory.GetFiles(path);
            }
            catch (Exception e)
            {
                D.Error(e);
                return new System.String[] { };
            }
        }

        /// <summary>
        /// searchPattern is a wildcard filter such as "*.json", matched against file names in this
        /// folder only.
        /// </summary>
        public static string[] GetFiles(string path, string searchPattern)
        {
            try
            {
                return Directory.GetFiles(path, searchPattern);
            }
            catch (Exception e)
            {
                D.Error(e);
                return new System.String[] { };
            }
        }

        public static bool CopyFile(String srcPath, String dstPath)
        {
            if (MiscUtils.IsUwp()) {
                return CopyFileUwp(srcPath, dstPath);
            }
            else {
                return CopyFileWin(srcPath, dstPath);
            }
        }

        private static bool CopyFileWin(String srcPath, String dstPath)
        {
            try
            {
                // The third argument true overwrites an existing destination instead of failing.
                File.Copy(srcPath, dstPath, true);

                return true;
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }

        public static bool CopyFileUwp(String srcPath, String dstPath)
        {
            try
            {
                using (FileStream inputFile = File.OpenRead(srcPath))
                using (FileStream outputFile = File.OpenWrite(dstPath))
                {
                    // OpenWrite does not truncate, so without this a shorter source copied over a
                    // longer destination would leave its old trailing bytes.
                    outputFile.SetLength(0);
                    byte[] buffer = new byte[32768];
                    int i;

                    // Read returns 0 only at end of stream. Each pass writes just the i bytes
                    // actually read, which can be fewer than 32768.
                    while ((i = inputFile.Read(buffer, 0, buffer.Length)) > 0) {
                        outputFile.Write(buffer, 0, i);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }
    }
}
