/*
 * Copies the application database file out to a chosen path (backup) or back over the live
 * database path (restore), wrapping each operation in a task for DatabaseService. Each operation
 * has three events: Started with the file name, then either Completed with the file name or Failed
 * with the exception message. Each task's Run catches any exception itself. A restore also resets
 * DatabaseModel and erases the sync state held by SyncModel, so the restored file is not compared
 * against revisions recorded for the file it replaced.
 */
using System;
using System.Windows;
using TallaTec.Support;

namespace TallaTec.Models
{
    public class BackupRestoreModel
    {
        /// <summary>
        /// Single shared instance, created on first access through the Lazy field at the end of the
        /// class; the nested tasks report their progress through it.
        /// </summary>
        public static BackupRestoreModel Instance => lazy.Value;
        
        public event Action<string> BackupDatabaseStarted;
        public event Action<string> BackupDatabaseCompleted;
        public event Action<string> BackupDatabaseFailed;
        public event Action<string> RestoreDatabaseStarted;
        public event Action<string> RestoreDatabaseCompleted;
        public event Action<string> RestoreDatabaseFailed;
        
        private BackupRestoreModel()
        {
            D.Func();
        }

        public void BackupDatabase(string fileName)
        {
            D.Func(fileName);
            DatabaseService.Instance.PostTask(new BackupTask(fileName));
        }

        /// <summary>
        /// When async is false the restore runs on the caller's thread, and its events are raised
        /// before this method returns; otherwise it is posted like a backup.
        /// </summary>
        public void RestoreDatabase(string fileName, bool async)
        {
            D.Func(fileName);
            if (async)
            {
                DatabaseService.Instance.PostTask(new RestoreTask(fileName));
            }
            else
            {
                new RestoreTask(fileName).Run();
            }
        }

        private class BackupTask : DatabaseService.Task
        {
            private string _fileName;

            public override int What => 6;

            public BackupTask(string fileName)
            {
                _fileName = fileName;
            }

            public override void Run()
            {
                D.Func();
                try
                {
                    Instance.OnBackupDatabaseStarted(_fileName);
                    // Source is the live database path and destination is the chosen file; any
                    // copy failure lands in the catch below and is reported as
                    // BackupDatabaseFailed.
                    FileUtils.CopyFile(DatabaseModel.Instance.DatabasePath, _fileName);
                    Instance.OnBackupDatabaseCompleted(_fileName);
                }
                catch (Exception ex)
                {
                    D.Error(ex);
                    Instance.OnBackupDatabaseFailed(ex.Message);
                }
            }
        }
        
        private class RestoreTask : DatabaseService.Task
        {
            private string _fileName;

            public override int What => 5;

            public RestoreTask(string fileName)
            {
                _fileName = fileName;
            }

            public override void Run()
            {
                D.Func();
                try
                {
                    Instance.OnRestoreDatabaseStarted(_fileName);
                    // Order matters: the file is replaced first, then DatabaseModel is reset, then
                    // sync data is erased; if the copy throws, neither the reset nor the erase
                    // runs.
                    FileUtils.CopyFile(_fileName, DatabaseModel.Instance.DatabasePath);
                    DatabaseModel.Instance.Reset();
                    // Clears the stored cloud and local revisions, the last-sync times and any
                    // pending cloud password, so the next sync treats the restored file as unknown
                    // instead of matching the old revisions.
                    SyncModel.Instance.EraseData();
                    Instance.OnRestoreDatabaseCompleted(_fileName);
                }
                catch (Exception ex)
                {
                    D.Error(ex);
                    // Subscribers receive only ex.Message, not the exception object.
                    Instance.OnRestoreDatabaseFailed(ex.Message);
                }
            }
        }
        
        #region Events

        private void OnBackupDatabaseStarted(string fileName)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.BackupDatabaseStarted, fileName);
        }
        
        private void OnBackupDatabaseCompleted(string fileName)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.BackupDatabaseCompleted, fileName);
        }

        private void OnBackupDatabaseFailed(string error)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.BackupDatabaseFailed, error);
        }

        private void OnRestoreDatabaseStarted(string fileName)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.RestoreDatabaseStarted, fileName);
        }
        
        private void OnRestoreDatabaseCompleted(string fileName)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.RestoreDatabaseCompleted, fileName);
        }

        private void OnRestoreDatabaseFailed(string error)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.RestoreDatabaseFailed, error);
        }

        #endregion
        
        private static readonly Lazy<BackupRestoreModel> lazy = new Lazy<BackupRestoreModel>(() => new BackupRestoreModel());
    }
}
