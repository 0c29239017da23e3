/*
 * Runs sync operations for a named database. The shared Run checks for a model, a connection and a
 * cloud able to sync, then wraps one DatabaseSynchronizer call in started, completed or failed
 * notifications on the model. Subclasses pick the operation. Unexpected errors reach an
 * OnUnknownError hook, which the backoff tasks use to re-post the same instance with a growing or
 * fixed delay.
 */
using System;using System.Threading;using System.Diagnostics.CodeAnalysis; using TallaTec.Clouds; using TallaTec.Support;

namespace TallaTec.Database
{
    public static class SyncTasks
    {
        public abstract class SyncTask : DatabaseTask
        {
            protected abstract void Sync(DatabaseModel databaseModel);

            protected SyncTask(string databaseName) : base(databaseName)
            {
                D.Func(databaseName);
                // Every sync task reports the sync kind (4), whatever operation its subclass
                // performs.
                What = TaskConfig.SYNC_WHAT;
            }

            protected virtual void OnUnknownError()
            {
            }

            public override void Run()
            {
                D.Func();
                try
                {
                    DatabaseModel databaseModel = GetDatabaseModel();
                    // A missing model, no connection, or a cloud that cannot sync all return
                    // without notifying the model and without scheduling a retry.
                    if (databaseModel == null)
                    {
                        return;
                    }

                    if (!ConnectivityUtils.IsConnected())
                    {
                        D.Print("No connection");
                        return;
                    }

                    if (!databaseModel.Cloud.CanSync)
                    {
                        D.Print("Cannot sync");
                        return;
                    }

                    databaseModel.OnSyncDatabaseStarted();
                    try
                    {
                        Sync(databaseModel);
                        databaseModel.OnSyncDatabaseCompleted();
                    }
                    catch (SyncException ex)
                    {
                        D.Error(ex);
                        // Error code 1 is treated like an unexpected exception and triggers the
                        // retry hook, while other codes only report failure.
                        if (ex.Error == 1)
                        {
                            OnUnknownError();
                        }

                        // Failure is reported even when OnUnknownError has just queued a retry.
                        databaseModel.OnSyncDatabaseFailed(ex);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                        OnUnknownError();
                        databaseModel.OnSyncDatabaseFailed(new SyncException(ex));
                    }
                }
                catch (Exception ex)
                {
                    // Catches errors from the checks and from the model notifications themselves,
                    // so Run never throws to its caller.
                    D.Error(ex);
                }
            }
        }

        public class TwoWaySyncTask : SyncTask
        {
            public TwoWaySyncTask(string databaseName) : base(databaseName)
            {
            }

            public ProtectedString CloudPassword { get; set; }

            [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
            protected override void Sync(DatabaseModel databaseModel)
            {
                D.Func();
                DatabaseSynchronizer.SyncDatabase(databaseModel, CloudPassword);
            }
        }

        /// <summary>
        /// Adds no behaviour of its own: it runs the same two-way sync with CloudPassword and
        /// differs only by its type.
        /// </summary>
        public class ChangePasswordTask : TwoWaySyncTask
        {
            public ChangePasswordTask(string databaseName) : base(databaseName)
            {
            }
        }

        public class RestoreFromCloudTask : SyncTask
        {
            public RestoreFromCloudTask(string databaseName) : base(databaseName)
            {
            }

            [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
            protected override void Sync(DatabaseModel databaseModel)
            {
                D.Func();
                DatabaseSynchronizer.RestoreFromCloud(databaseModel);
            }
        }

        public class OverwriteDatabaseTask : SyncTask
        {
            public OverwriteDatabaseTask(string databaseName) : base(databaseName)
            {
            }

            [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
            protected override void Sync(DatabaseModel databaseModel)
            {
                D.Func();
                DatabaseSynchronizer.OverwriteDatabase(databaseModel);
            }
        }

        public class BackoffSyncTask : TwoWaySyncTask
        {
            /// <summary>
            /// Counts retries already queued. It persists on this instance because the same object
            /// is re-posted, and that is what makes the delay grow.
            /// </summary>
            private int _attempt;
            protected int _attemptCount = 5;

            public BackoffSyncTask(string databaseName) : base(databaseName)
            {
                _attempt = 0;
                _attemptCount = 5;
            }

            protected override void OnUnknownError()
            {
                D.Func();
                // Stops re-posting after _attemptCount retries or once the service is terminating,
                // so with the default of 5 the task runs at most six times.
                if (_attempt < _attemptCount && !DatabaseService.Instance.IsTerminating)
                {
                    ++_attempt;
                    DatabaseService.Instance.PostTask(this);
                }
            }

            /// <summary>
            /// Delay doubles per retry: 2^0*1000 = 1000 before any retry, then 2000, 4000, and up
            /// to 32000 after the fifth.
            /// </summary>
            public override int Delay => (int) Math.Pow(2, _attempt) * 1000;
        }

        public class DelayedSyncTask : BackoffSyncTask
        {
            public DelayedSyncTask(string databaseName) : base(databaseName)
            {
                // Replaces the count of 5 set by the base constructor, allowing only two retries.
                this._attemptCount = 2;
            }

            /// <summary>
            /// Uses a fixed delay whatever the attempt number, so retries are not spaced out
            /// further.
            /// </summary>
            public override int Delay => SYNC_DELAY;

            private const int SYNC_DELAY = 60000;
        }

        public class DeleteCloudDatabaseTask : SyncTask
        {
            public DeleteCloudDatabaseTask(string databaseName) : base(databaseName)
            {
            }

            [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
            protected override void Sync(DatabaseModel databaseModel)
            {
                D.Func();
                DatabaseSynchronizer.DeleteCloudDatabase(databaseModel);
            }
        }
    }

    /// <summary>
    /// Numeric kinds for a task's What, each value distinct from 1 to 10. Sync tasks set SYNC_WHAT.
    /// </summary>
    public static class TaskConfig
    {
        public const int ERASE_WHAT = 1;
        public const int LOAD_WHAT = 2;
        public const int SAVE_WHAT = 3;
        public const int SYNC_WHAT = 4;
        public const int RESTORE_WHAT = 5;
        public const int BACKUP_WHAT = 6;
        public const int IMPORT_WHAT = 7;
        public const int EXPORT_WHAT = 8;
        public const int AUTO_BACKUP_WHAT = 9;
        public const int RENAME_WHAT = 10;
    }
}
