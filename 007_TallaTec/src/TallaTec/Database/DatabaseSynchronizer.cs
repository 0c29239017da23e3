/*
 * Moves an encrypted database file between its local path and the cloud store named by the model,
 * using the stored cloud and local revision values to decide what to transfer. SyncDatabase is the
 * two-way path: it downloads and merges the cloud copy when it may differ from what was last seen,
 * then uploads the local file when it may have changed since the last recorded upload.
 * RestoreFromCloud, OverwriteDatabase and DeleteCloudDatabase are one-way operations that update
 * the same recorded revisions so the next sync compares against the new state. Every entry point
 * calls Prepare on the cloud before any other cloud call. Local revisions are the file's
 * last-write time as an invariant-culture string.
 */
using System;
using TallaTec.Clouds;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Database
{
    public static class DatabaseSynchronizer
    {
        public static void DeleteCloudDatabase(DatabaseModel databaseModel)
        {
            D.Func();

            Log.Argument("Deleting cloud database: ", databaseModel.DisplayName);

            var cloud = databaseModel.Cloud;
            cloud.Prepare();

            var cloudRevision = cloud.GetFileRevision(databaseModel.FileName);
            D.Print("    cloudRevision=" + cloudRevision);
            Log.Argument("cloudRevision: ", cloudRevision);
            // A missing cloud file is not an error when deleting; the method returns without
            // touching the recorded revisions.
            if (cloudRevision == null)
            {
                D.Print("Database not found");
                return;
            }

            cloud.DeleteFile(databaseModel.FileName);
            D.Print("Cloud database deleted");
            Log.Argument("Cloud database deleted: ", databaseModel.DisplayName);

            // Clearing the recorded cloud revision makes the next sync treat the cloud copy as
            // unknown; the recorded local revision is left as it was.
            cloud.CloudFileRevision = null;
        }

        public static void RestoreFromCloud(DatabaseModel databaseModel)
        {
            D.Func();

            Log.Argument("Restoring cloud database: ", databaseModel.DisplayName);

            var cloud = databaseModel.Cloud;
            cloud.Prepare();

            var cloudRevision = cloud.GetFileRevision(databaseModel.FileName);
            D.Print("    cloudRevision=" + cloudRevision);
            Log.Argument("cloudRevision: ", cloudRevision);
            if (cloudRevision == null)
            {
                // Both a missing cloud file and a failed download end in the same exception code.
                throw new SyncException(4);
            }

            var encodedData = cloud.DownloadFile(databaseModel.FileName);
            if (encodedData == null)
            {
                throw new SyncException(4);
            }

            D.Print("Database downloaded");
            Log.Argument("Database size: ", encodedData.Length.ToString());

            // The downloaded bytes are written as they are, still encrypted, to the model's local
            // path.
            if (FileUtils.SaveFile(databaseModel.Path, encodedData))
            {
                D.Print("Cloud database restored");
                Log.Argument("Cloud database restored: ", databaseModel.DisplayName);

                var localRevision = GetLocalFileRevision(databaseModel.Path);
                D.Print("localRevision=" + localRevision);
                Log.Argument("localRevision: ", localRevision);

                // Recording both revisions after a successful save means an immediate sync sees no
                // change on either side and transfers nothing.
                cloud.CloudFileRevision = cloudRevision;
                cloud.LocalFileRevision = localRevision;
            }
            else
            {
                throw new SyncException("Failed to save database");
            }
        }

        /// <summary>
        /// Returns null when the file does not exist or its time cannot be read, and callers treat
        /// null as "unknown", which forces an upload in SyncDatabase.
        /// </summary>
        private static string GetLocalFileRevision(string path)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    var modificationData = System.IO.File.GetLastWriteTime(path);
                    return modificationData.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            } catch (Exception e)
            {
                D.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Replaces the cloud copy with the local file without comparing revisions or downloading
        /// first.
        /// </summary>
        public static void OverwriteDatabase(DatabaseModel databaseModel)
        {
            D.Func();

            Log.Argument("Overwriting cloud database: ", databaseModel.DisplayName);

            var cloud = databaseModel.Cloud;
            cloud.Prepare();

            // Read before the upload so the recorded local revision matches the bytes that were
            // sent.
            var localRevision = GetLocalFileRevision(databaseModel.Path);
            D.Print("    localRevision=" + localRevision);
            Log.Argument("localRevision: ", localRevision);

            var encodedData = FileUtils.LoadFile(databaseModel.Path);
            if (encodedData == null)
            {
                throw new SyncException("Failed to load database");
            }

            D.Print("Cloud database overwritten");
            Log.Argument("Cloud database overwritten: ", databaseModel.DisplayName);

            var cloudRevision = cloud.OverwriteFile(databaseModel.FileName, encodedData);
            D.Print("    cloudRevision=" + cloudRevision);
            Log.Argument("cloudRevision: ", cloudRevision);

            cloud.CloudFileRevision = cloudRevision;
            cloud.LocalFileRevision = localRevision;
        }

        public static void SyncDatabase(DatabaseModel databaseModel, ProtectedString cloudPassword)
        {
            D.Func();

            Log.Argument("Synchronizing: ", databaseModel.DisplayName);

            var cloud = databaseModel.Cloud;
            cloud.Prepare();

            var lastSyncCompletion = databaseModel.LastSyncCompletion;
            // A model that has never completed a sync gets 999 days, well past the 7-day threshold
            // below; otherwise partial days are truncated, so 7 days 23 hours counts as 7.
            int daysPassed = lastSyncCompletion == default(DateTime) ? 999 : (int) (DateTime.Now - lastSyncCompletion).TotalDays;
            D.Print("daysPassed=" + daysPassed);

            var cloudRevision = cloud.GetFileRevision(databaseModel.FileName);
            D.Print("    cloudRevision=" + cloudRevision);
            Log.Argument("cloudRevision: ", cloudRevision);

            var prevCloudRevision = cloud.CloudFileRevision;
            D.Print("prevCloudRevision=" + prevCloudRevision);
            Log.Argument("prevCloudRevision: ", prevCloudRevision);

            // Downloading cloud database if we need it
            XDatabase cloudDatabase = null;
            // Downloads only when a cloud file exists and either no cloud revision was recorded,
            // the cloud revision differs from the recorded one, or more than 7 days have passed;
            // with a matching revision synced 3 days ago nothing is downloaded.
            if ((cloudRevision != null) && (prevCloudRevision == null || cloudRevision != prevCloudRevision || daysPassed > 7))
            {
                var encodedData = cloud.DownloadFile(databaseModel.FileName);
                // A null download leaves cloudDatabase null, so the merge is skipped and the
                // method goes on to the upload check.
                if (encodedData != null)
                {
                    D.Print("Database downloaded");
                    Log.Argument("Database downloaded: ", databaseModel.DisplayName);
                    Log.Argument("Database size: ", encodedData.Length.ToString());

                    cloudDatabase = DecryptAndParseDatabase(encodedData, cloudPassword, databaseModel.Password);
                    if (cloudDatabase == null)
                    {
                        D.Print("Passwords mismatch");
                        // Reached when neither the given cloud password nor the model's own
                        // password decrypts the download.
                        throw new SyncException(3);
                    }

                    D.Print("Database decrypted");
                    Log.Argument("Database decrypted: ", databaseModel.DisplayName);
                }
            }

            if (cloudDatabase != null)
            {
                MergeAndSaveDatabase(databaseModel, cloudDatabase);
                // The cloud revision is recorded only after the merge succeeded; if merging
                // throws, the old value stays and the next sync downloads again.
                cloud.CloudFileRevision = cloudRevision;
            }

            // Read after the merge, so a merge that rewrote the local file produces a new revision
            // and triggers the upload below.
            var localRevision = GetLocalFileRevision(databaseModel.Path);
            D.Print("    localRevision=" + localRevision);
            Log.Argument("localRevision: ", localRevision);
            
            var prevLocalRevision = cloud.LocalFileRevision;
            D.Print("prevLocalRevision=" + prevLocalRevision);
            Log.Argument("prevLocalRevision: ", prevLocalRevision);

            // Uploading local database if we need it
            if (cloudPassword != null || cloudRevision == null || prevLocalRevision == null || prevLocalRevision != localRevision)
            {
                var encodedData = FileUtils.LoadFile(databaseModel.Path);
                if (encodedData == null)
                {
                    throw new SyncException("Failed to load database");
                }

                // Passes the cloud revision read at the start of this sync, not one recorded
                // earlier.
                var newCloudRevision = cloud.UploadFile(databaseModel.FileName, encodedData, cloudRevision);
                D.Print("Database uploaded");
                Log.Argument("Database uploaded: ", databaseModel.DisplayName);
                D.Print("   cloudRevision=" + newCloudRevision);
                Log.Argument("cloudRevision: ", newCloudRevision);
                Log.Argument("Database size: ", encodedData.Length.ToString());

                cloud.CloudFileRevision = newCloudRevision;
                cloud.LocalFileRevision = localRevision;
            }
        }

        /// <summary>
        /// Tries the cloud password first when one is given, then the local password on a fresh
        /// XDatabase so nothing from the failed attempt carries over; returns null if both fail.
        /// </summary>
        private static XDatabase DecryptAndParseDatabase(byte[] encodedData, ProtectedString cloudPassword, ProtectedString localPassword)
        {
            D.Func();

            var decoded = false;
            var cloudDatabase = new XDatabase();

            if (cloudPassword != null)
            {
                // first try to decrypt using cloud password
                decoded = DatabaseUtils.LoadDatabase(encodedData, cloudDatabase, cloudPassword);
            }

            if (!decoded)
            {
                // if failed try the local
                cloudDatabase = new XDatabase();
                decoded = DatabaseUtils.LoadDatabase(encodedData, cloudDatabase, localPassword);
            }

            if (decoded)
            {
                D.Print("Database decrypted & parsed");
                return cloudDatabase;
            }

            return null;
        }

        /// <summary>
        /// Merges the downloaded copy into the loaded in-memory database and, only when the merge
        /// changed something, re-encrypts and saves the result under the model's password.
        /// </summary>
        private static void MergeAndSaveDatabase(DatabaseModel databaseModel, XDatabase cloudDatabase)
        {
            D.Func();

            Log.Argument("Merging databases: ", databaseModel.DisplayName);

            if (!databaseModel.IsLoaded)
            {
                // The merge works on the in-memory database, so a model that is not loaded cannot
                // be merged.
                throw new SyncException("Database is not loaded");
            }

            byte[] byteArray = null;
            var database = databaseModel.GetDatabase();
            try
            {
                var merged = database.Merge(cloudDatabase);
                if (merged)
                {
                    D.Print("Databases merged");
                    Log.Argument("Databases merged: ", databaseModel.DisplayName);
                    // Serialized before ReleaseDatabase runs so the saved bytes match the merged
                    // state.
                    byteArray = database.ToByteArray();
                }
                else
                {
                    D.Print("Nothing to merge");
                    Log.Argument("Nothing to merge: ", databaseModel.DisplayName);
                }
            }
            finally
            {
                // Runs whether or not Merge throws, so each GetDatabase call is paired with a
                // release; the flag is true only when a merged byte array was produced.
                databaseModel.ReleaseDatabase(byteArray != null);
            }

            if (byteArray != null)
            {
                if (!DatabaseUtils.SaveDatabase(databaseModel.FileName, databaseModel.Password, byteArray))
                {
                    throw new Exception("Failed to save database");
                }

                D.Print("Database saved");
            }
        }
    }
}
