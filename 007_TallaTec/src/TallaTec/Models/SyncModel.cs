/*
 * Starts cloud synchronization by posting sync tasks to DatabaseService, and tracks their outcome
 * in Settings.Default and the IsSynchronizing flag. Each task derives from SyncTask, which skips
 * work when offline or when the cloud cannot sync. Otherwise it runs one DatabaseSynchronizer
 * operation and raises Started, then Completed or Failed. A cloud password from
 * ChangeCloudPassword is held until a sync completes and is copied into the two-way tasks as they
 * are posted. Backoff tasks repost themselves after unknown errors with growing delays, and the
 * constructor hooks the unlock and cloud-change events.
 */
using System;
using System.Windows;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Models
{
    public class SyncModel
    {
        /// <summary>
        /// Set by ChangeCloudPassword and cleared after a successful sync or by EraseData. While it
        /// is set, each posted two-way sync carries it and therefore uploads.
        /// </summary>
        private ProtectedString _cloudPassword;
        
        public static SyncModel Instance => lazy.Value;
        
        public event Action SyncDatabaseStarted;
        public event Action SyncDatabaseCompleted;
        public event Action SyncDatabaseFailed;

        public bool IsSynchronizing { get; private set; }

        private SyncModel()
        {
            D.Func();
            
            IsSynchronizing = false;
            
            // These subscriptions are made only once the singleton is first created, which happens
            // when Instance is first read, for example through Instance.Init().
            CloudModel.Instance.CloudChanged += OnCloudChanged;
            UnlockModel.Instance.Unlocked += OnUnlocked;
        }
        
        public void Init()
        {
            D.Func();
        }
        
        private void OnUnlocked()
        {
            D.Func();
            if (CloudModel.Instance.Cloud.CanSync())
            {
                SyncDatabaseWithBackoff();
            }
        }

        /// <summary>
        /// Forgetting both revisions makes the next two-way sync download any cloud file and upload
        /// the local one.
        /// </summary>
        private void OnCloudChanged()
        {
            D.Func();
            
            EraseFileRevisions();
        }

        public void RestoreDatabase()
        {
            D.Func();
            DatabaseService.Instance.PostTask(new RestoreDatabaseTask());
        }

        public void SyncDatabase()
        {
            D.Func();
            DatabaseService.Instance.PostTask(new TwoWaySyncTask {CloudPassword = _cloudPassword});
        }

        public void SyncDatabaseWithBackoff()
        {
            D.Func();
            DatabaseService.Instance.PostTask(new BackoffSyncTask {CloudPassword = _cloudPassword});
        }
        
        public void SyncDatabaseAfterDelay()
        {
            D.Func();
            DatabaseService.Instance.PostTask(new DelayedSyncTask {CloudPassword = _cloudPassword});
        }

        public void ChangeCloudPassword(ProtectedString cloudPassword)
        {
            D.Func();
            _cloudPassword = cloudPassword;
            DatabaseService.Instance.PostTask(new ChangePasswordTask {CloudPassword = _cloudPassword});
        }
        
        public void OverwriteCloudDatabase()
        {
            D.Func();
            DatabaseService.Instance.PostTask(new OverwriteDatabaseTask());
        }
        
        /// <summary>
        /// True only after a failed sync when the last success is at least 3 days old. Example:
        /// error 2 with the last completion 4 days ago gives true; no completion ever recorded
        /// gives false.
        /// </summary>
        public bool ShouldWarnOutOfSync()
        {
            var error = Settings.Default.LastSyncError;
            var lastCompletion = Settings.Default.LastSyncCompletion;

            return error != 0 && lastCompletion != default(DateTime)
                              && (DateTime.Now - lastCompletion).TotalDays >= WARN_OUT_OF_SYNC_DAYS;
        }

        private abstract class SyncTask : DatabaseService.Task
        {
            public override int What => 4;

            public override int RemoveDuplicatesStrategy => 1;
            
            public override void Run()
            {
                D.Func();
                try
                {
                    // Offline and non-syncable states return quietly: no events fire and
                    // LastSyncError is left unchanged.
                    if (!ConnectivityUtils.IsConnected())
                    {
                        D.Print("No connection");
                        return;
                    }
                    
                    if (!CloudModel.Instance.Cloud.CanSync())
                    {
                        D.Print("Cannot sync");
                        return;
                    }

                    Instance.OnSyncDatabaseStarted();
                    try
                    {
                        Sync();
                        Instance.OnSyncDatabaseCompleted();
                    }
                    catch (SyncException ex)
                    {
                        D.Error(ex);
                        // Among SyncExceptions only code 1 triggers OnUnknownError, which is a
                        // retry for the backoff tasks. Codes such as 3 or 4 fail without a retry,
                        // while any other exception is treated as unknown and wrapped.
                        if (ex.Error == 1)
                        {
                            OnUnknownError();
                        }
                        
                        Instance.OnSyncDatabaseFailed(ex);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                        OnUnknownError();
                        Instance.OnSyncDatabaseFailed(new SyncException(ex));
                    }
                }
                catch (Exception ex2)
                {
                    // Catches failures from the checks or the event handlers, so nothing escapes
                    // Run.
                    D.Error(ex2);
                }
            }

            protected virtual void OnUnknownError() {}

            protected abstract void Sync();
        }
        
        private class TwoWaySyncTask : SyncTask
        {
            /// <summary>
            /// Copied from _cloudPassword when the task is posted. When it is null, the task
            /// decrypts with the local password only and uploads only on a change.
            /// </summary>
            public ProtectedString CloudPassword { get; set; } = null;

            protected override void Sync()
            {
                D.Func();
                DatabaseSynchronizer.SyncDatabase(CloudPassword);
            }
        }
        
        /// <summary>
        /// Adds no behaviour; with a non-null CloudPassword, SyncDatabase tries that password first
        /// and always uploads.
        /// </summary>
        private class ChangePasswordTask : TwoWaySyncTask
        {
        }
        
        private class RestoreDatabaseTask : SyncTask
        {
            protected override void Sync()
            {
                D.Func();
                DatabaseSynchronizer.RestoreDatabaseFromCloud();
            }
        }
        
        private class OverwriteDatabaseTask : SyncTask
        {
            protected override void Sync()
            {
                D.Func();
                DatabaseSynchronizer.OverwriteDatabaseFromCloud();
            }
        }
        
        private class BackoffSyncTask : TwoWaySyncTask
        {
            private int _attempt;
            protected int _attemptCount = 5;

            public BackoffSyncTask()
            {
                _attempt = 0;
                _attemptCount = 5;
            }

            /// <summary>
            /// Reposts the same task object up to _attemptCount times unless DatabaseService is
            /// terminating. _attempt is increased first, so Delay grows with each repost.
            /// </summary>
            protected override void OnUnknownError()
            {
                D.Func();
                if (_attempt < _attemptCount && !DatabaseService.Instance.IsTerminating)
                {
                    ++_attempt;
                    DatabaseService.Instance.PostTask(this);
                }
            }

            /// <summary>
            /// 2^_attempt * 1000: 1000 for the first post, then 2000, 4000, 8000, 16000 and 32000
            /// for the five retries.
            /// </summary>
            public override int Delay => (int) Math.Pow(2, _attempt)*1000;
        }
        
        private class DelayedSyncTask : BackoffSyncTask
        {
            private const int SYNC_DELAY = 60000;

            public DelayedSyncTask()
            {
                // The base constructor runs first and sets 5, so this lowers the retry limit to 2;
                // every post, retries included, uses the fixed delay below.
                _attemptCount = 2;
            }

            public override int Delay => SYNC_DELAY;

            public override int RemoveDuplicatesStrategy => 1;
        }
        
        public static void EraseFileRevisions()
        {
            D.Func();
            Settings.Default.CloudFileRevision = null;
            Settings.Default.LocalFileRevision = null;
            Settings.Default.Save();
        }

        /// <summary>
        /// Also called after a local restore. It clears the pending password, the error, the times
        /// and both revisions, so the next sync starts as if none had ever run.
        /// </summary>
        public void EraseData()
        {
            D.Func();
            _cloudPassword = null;
            Settings.Default.LastSyncError = 0;
            Settings.Default.LastSyncErrorInfo = null;
            Settings.Default.LastSyncTime = default(DateTime);
            Settings.Default.LastSyncCompletion = default(DateTime);
            EraseFileRevisions();
        }
        
        private static readonly Lazy<SyncModel> lazy = new Lazy<SyncModel>(() => new SyncModel());
        
        #region Events
        
        private const int WARN_OUT_OF_SYNC_DAYS = 3;

        private void OnSyncDatabaseStarted()
        {
            D.Func();
            Log.Argument("Cloud sync started: ",  CloudModel.Instance.Cloud.Title());
            IsSynchronizing = true;
            ObservableUtils.NotifyUpdateAsync(this.SyncDatabaseStarted);
        }

        private void OnSyncDatabaseCompleted()
        {
            D.Func();
            Log.Message("Cloud sync completed");
            IsSynchronizing = false;
            // Dropping the password here stops later syncs from carrying it and forcing uploads.
            _cloudPassword = null;
            Settings.Default.LastSyncError = 0;
            Settings.Default.LastSyncErrorInfo = null;
            Settings.Default.LastSyncTime = DateTime.Now;
            Settings.Default.LastSyncCompletion = DateTime.Now;
            Settings.Default.Save();
            ObservableUtils.NotifyUpdateAsync(this.SyncDatabaseCompleted);
        }

        private void OnSyncDatabaseFailed(SyncException ex)
        {
            D.Func(ex.Error);
            Log.Argument("Cloud sync failed: ", GetErrorString(ex.Error));
            Log.Error(ex);
            
            IsSynchronizing = false;
            // LastSyncCompletion is not changed on failure, so daysPassed and ShouldWarnOutOfSync
            // keep measuring from the last success.
            Settings.Default.LastSyncError = ex.Error;
            Settings.Default.LastSyncErrorInfo = ex.ToString();
            Settings.Default.LastSyncTime = DateTime.Now;
            Settings.Default.Save();
            ObservableUtils.NotifyUpdateAsync(this.SyncDatabaseFailed);
        }

        /// <summary>
        /// Code 1 and any value not listed return "Unknown error".
        /// </summary>
        private string GetErrorString(int error)
        {
            switch (error)
            {
                case 2:
                    return "Authentication error";
                case 3:
                    return "Passwords mismatch";
                case 4:
                    return "Database not found";
                default:
                    return "Unknown error";
            }
        }

        #endregion
    }
}
