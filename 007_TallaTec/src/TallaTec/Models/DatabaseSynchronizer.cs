/*
 * Moves the password-protected database file TallaTec.db between the local database path and the
 * cloud held by CloudModel in three ways. It can replace the local file with the cloud copy or
 * replace the cloud copy with the local file. It can also run a two-way sync, which downloads and
 * merges when the cloud copy changed and uploads when the local file changed. Change is detected
 * by comparing current revisions with Settings.Default.CloudFileRevision and LocalFileRevision,
 * which each path rewrites after it succeeds. Every entry calls cloud.Prepare() first and signals
 * problems by throwing, leaving event reporting to the caller.
 */
using System;
using System.Windows;
using TallaTec.Support;
using TallaTec.Properties;

namespace TallaTec.Models
{
    public static class DatabaseSynchronizer
    {
        public static void RestoreDatabaseFromCloud()
        {
            D.Func();
            Log.Message("Restoring cloud database...");

            Cloud cloud = CloudModel.Instance.Cloud;
            cloud.Prepare();

            var cloudRevision = cloud.GetFileRevision("TallaTec.db");
            D.Print("    cloudRevision=" + cloudRevision);
            Log.Argument("cloudRevision: ", cloudRevision);
            // A null revision means there is no cloud file; error code 4 is reported by SyncModel
            // as "Database not found".
            if (cloudRevision == null)
            {
                throw new SyncException(4, null);
            }

            var data = cloud.DownloadFile("TallaTec.db");
            if (data == null)
            {
                throw new SyncException(4, null);
            }
            
            D.Print("Database downloaded");
            Log.Argument("Database size: ", data.Length.ToString());
            
            if (FileUtils.SaveFile(DatabaseModel.Instance.DatabasePath, data))
            {
                D.Print("Cloud database restored");
                Log.Message("Cloud database restored");
                
                var localRevision = FileUtils.GetFileRevision(DatabaseModel.Instance.DatabasePath);
                D.Print("localRevision=" + localRevision);
                Log.Argument("localRevision: ", localRevision);

                // Recording both revisions after the save means the next SyncDatabase sees neither
                // side as changed. It then neither downloads nor uploads unless more than 7 days
                // have passed or a cloud password is given.
                Settings.Default.CloudFileRevision = cloudRevision;
                Settings.Default.LocalFileRevision = localRevision;
                Settings.Default.Save();
            }
            else
            {
                throw new SyncException("Failed to save database");
            }
        }

        /// <summary>
        /// Sends the local file to the cloud: loads the local database bytes, overwrites
        /// TallaTec.db with them, and stores the returned cloud revision together with the local
        /// one.
        /// </summary>
        public static void OverwriteDatabaseFromCloud()
        {
            D.Func();
            Log.Message("Overwriting cloud database...");

            Cloud cloud = CloudModel.Instance.Cloud;
            cloud.Prepare();
            
            // The local revision is read before the upload, so it describes the same bytes that
            // are sent.
            var localRevision = FileUtils.GetFileRevision(DatabaseModel.Instance.DatabasePath);
            D.Print("    localRevision=" + localRevision);
            Log.Argument("localRevision: ", localRevision);
            
            var data = FileUtils.LoadFile(DatabaseModel.Instance.DatabasePath);
            if (data == null)
            {
                throw new SyncException("Failed to load database");
            }
            
            D.Print("Cloud database overwritten");
            Log.Message("Cloud database overwritten");
            
            var cloudRevision = cloud.OverwriteFile("TallaTec.db", data);
            D.Print("    cloudRevision=" + cloudRevision);
            Log.Argument("cloudRevision: ", cloudRevision);

            Settings.Default.CloudFileRevision = cloudRevision;
            Settings.Default.LocalFileRevision = localRevision;
            Settings.Default.Save();
        }

        public static void SyncDatabase(ProtectedString cloudPassword)
        {
            D.Func();
            Log.Message("Synchronizing...");
            
            Cloud cloud = CloudModel.Instance.Cloud;
            cloud.Prepare();

            var lastCompletion = Settings.Default.LastSyncCompletion;
            // Whole days since the last successful sync, truncated: 8.6 days gives 8. With no
            // recorded completion, 999 is used, which forces a download below.
            int daysPassed = lastCompletion != default(DateTime)
                                 ? (int) (DateTime.Now - lastCompletion).TotalDays
                                 : 999;
            D.Print("daysPassed=" + daysPassed);

            var cloudRevision = cloud.GetFileRevision("TallaTec.db");
            D.Print("    cloudRevision=" + cloudRevision);
            Log.Argument("cloudRevision: ", cloudRevision);

            var prevCloudRevision = Settings.Default.CloudFileRevision;
            D.Print("prevCloudRevision=" + prevCloudRevision);
            Log.Argument("prevCloudRevision: ", prevCloudRevision);
            
            XDatabase cloudDatabase = null;
            // Downloads only when a cloud file exists and either no revision was recorded, the
            // revision changed, or more than 7 days passed. Example: stored and current revision
            // both R1 and 3 days passed, so nothing is downloaded.
            if (cloudRevision != null && (prevCloudRevision == null || cloudRevision != prevCloudRevision || daysPassed > 7))
            {
                var encoded = cloud.DownloadFile("TallaTec.db");
                // A null download is not an error here: cloudDatabase stays null and the sync
                // continues to the upload check.
                if (encoded != null)
                {
                    D.Print("Database downloaded");
                    Log.Message("Database downloaded");
                    Log.Argument("Database size: ", encoded.Length.ToString());

                    cloudDatabase = DecryptAndParseDatabase(encoded, cloudPassword);
                    // Null means neither the supplied cloud password nor the local password opened
                    // the file; code 3 maps to "Passwords mismatch".
                    if (cloudDatabase == null)
                    {
                        D.Print("Passwords mismatch");
                        throw new SyncException(3, null);
                    }
                    
                    D.Print("Database decrypted");
                    Log.Message("Database decrypted");
                }
            }
            
            if (cloudDatabase != null)
            {
                MergeAndSaveDatabase(cloudDatabase);
                
                // Stored only after the merge returns, so a merge or save that throws leaves the
                // old revision and the next sync downloads again.
                Settings.Default.CloudFileRevision = cloudRevision;
                Settings.Default.Save();
            }

            // Read after the merge step, so it reflects any file that MergeAndSaveDatabase wrote.
            string localRevision = FileUtils.GetFileRevision(DatabaseModel.Instance.DatabasePath);
            D.Print("    localRevision=" + localRevision);
            Log.Argument("localRevision: ", localRevision);
            
            var prevLocalRevision = Settings.Default.LocalFileRevision;
            D.Print("prevLocalRevision=" + prevLocalRevision);
            Log.Argument("prevLocalRevision: ", prevLocalRevision);

            // Uploads when a cloud password is given, when the cloud has no file, when no local
            // revision was recorded, or when the local file changed since it was recorded. The
            // current cloud revision is passed along with the upload.
            if (cloudPassword != null || cloudRevision == null || prevLocalRevision == null || prevLocalRevision != localRevision)
            {
                var data = FileUtils.LoadFile(DatabaseModel.Instance.DatabasePath);
                if (data == null)
                {
                    throw new SyncException("Failed to load database");
                }
                
                var revision = cloud.UploadFile("TallaTec.db", data, cloudRevision);

                D.Print("Database uploaded");
                Log.Message("Database uploaded");

                D.Print("   cloudRevision=" + revision);
                Log.Argument("cloudRevision: ", revision);
                Log.Argument("Database size: ", data.Length.ToString());
                
                Settings.Default.CloudFileRevision = revision;
                Settings.Default.LocalFileRevision = localRevision;
                Settings.Default.Save();
            }
        }
        
        /// <summary>
        /// Tries the supplied cloud password first, then the local database password. The fallback
        /// uses a fresh XDatabase so nothing loaded by the failed attempt carries over. Returns
        /// null when both fail, or when no cloud password is given and the local one fails.
        /// </summary>
        private static XDatabase DecryptAndParseDatabase(byte[] encodedData, ProtectedString cloudPassword)
        {
            D.Func();
            
            bool decoded = false;
            XDatabase xdatabase = new XDatabase();
            
            if (cloudPassword != null)
            {
                decoded = DatabaseUtils.LoadDatabase(encodedData, xdatabase, cloudPassword);
            }
            
            if (!decoded)
            {
                xdatabase = new XDatabase();
                decoded = DatabaseUtils.LoadDatabase(encodedData, xdatabase, DatabaseModel.Instance.Password);
            }
            
            if (decoded)
            {
                D.Print("Database decrypted & parsed");
                return xdatabase;
            }
            
            return null;
        }
        
        /// <summary>
        /// Merges the cloud copy into the live database and writes the file only when Merge reports
        /// a change. The database from GetDatabase is released in finally, with true only when
        /// merged bytes were produced, and the file save happens after the release. A save failure
        /// throws a plain Exception, which SyncTask treats as an unknown error.
        /// </summary>
        private static void MergeAndSaveDatabase(XDatabase cloudDatabase)
        {
            D.Func();
            Log.Message("Merging databases...");
            
            byte[] encryptedData = null;
            var database = DatabaseModel.Instance.GetDatabase();
            try
            {
                var merged = database.Merge(cloudDatabase);
                if (merged)
                {
                    D.Print("Databases merged");
                    Log.Message("Databases merged");

                    encryptedData = database.ToByteArray();
                }
                else
                {
                    D.Print("Nothing to merge");
                    Log.Message("Nothing to merge");
                }
            }
            finally
            {
                DatabaseModel.Instance.ReleaseDatabase(encryptedData != null);
            }

            if (encryptedData != null)
            {
                if (!DatabaseUtils.SaveDatabase(DatabaseModel.Instance.DatabasePath, DatabaseModel.Instance.Password, encryptedData))
                {
                    throw new Exception("Failed to save database");
                }
                D.Print("Database saved");
            }
        }
    }
}
