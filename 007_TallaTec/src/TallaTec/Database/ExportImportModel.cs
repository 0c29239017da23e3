/*
 * Adds export and import to the database model hierarchy. ExportCards and ImportDatabase only post
 * tasks to DatabaseService. The tasks report progress by calling the public On* methods, which
 * raise this model's events through NotifyUtils.Async. The nested Proxy subscribes to those events
 * on whichever model it observes and re-raises them through NotifyUtils.Sync, so listeners
 * attached to a proxy keep receiving them when the proxy's model is swapped.
 */
using System;
using System.Collections.Generic;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Database
{
    public class ExportImportModel : BackupRestoreModel
    {
        /// <summary>
        /// ObserveModel and UnobserveModel must attach and detach the same six handlers. A handler
        /// left attached would keep forwarding events from a model the proxy no longer observes.
        /// </summary>
        public class Proxy : BackupRestoreModel.Proxy
        {
            public event Action<string> ExportDatabaseStarted;
            public event Action<string> ExportDatabaseCompleted;
            public event Action<string> ExportDatabaseFailed;

            public event Action ImportDatabaseStarted;
            public event Action ImportDatabaseCompleted;
            public event Action<string> ImportDatabaseFailed;

            protected override void ObserveModel(DatabaseModel databaseModel)
            {
                // The base call keeps the base proxy's own subscriptions in place before the
                // export and import ones are added.
                base.ObserveModel(databaseModel);

                databaseModel.ExportDatabaseStarted   += OnExportDatabaseStarted;
                databaseModel.ExportDatabaseCompleted += OnExportDatabaseCompleted;
                databaseModel.ExportDatabaseFailed    += OnExportDatabaseFailed;

                databaseModel.ImportDatabaseStarted   += OnImportDatabaseStarted;
                databaseModel.ImportDatabaseCompleted += OnImportDatabaseCompleted;
                databaseModel.ImportDatabaseFailed    += OnImportDatabaseFailed;
            }

            protected override void UnobserveModel(DatabaseModel databaseModel)
            {
                base.UnobserveModel(databaseModel);

                databaseModel.ExportDatabaseStarted   -= OnExportDatabaseStarted;
                databaseModel.ExportDatabaseCompleted -= OnExportDatabaseCompleted;
                databaseModel.ExportDatabaseFailed    -= OnExportDatabaseFailed;

                databaseModel.ImportDatabaseStarted   -= OnImportDatabaseStarted;
                databaseModel.ImportDatabaseCompleted -= OnImportDatabaseCompleted;
                databaseModel.ImportDatabaseFailed    -= OnImportDatabaseFailed;
            }

            /// <summary>
            /// Each handler forwards its argument unchanged: export start and completion carry a
            /// file name, and both failure events carry an error text.
            /// </summary>
            private void OnImportDatabaseFailed(string error)
            {
                NotifyUtils.Sync(this.ImportDatabaseFailed, error);
            }

            private void OnImportDatabaseCompleted()
            {
                NotifyUtils.Sync(this.ImportDatabaseCompleted);
            }

            private void OnImportDatabaseStarted()
            {
                NotifyUtils.Sync(this.ImportDatabaseStarted);
            }

            private void OnExportDatabaseFailed(string error)
            {
                NotifyUtils.Sync(this.ExportDatabaseFailed, error);
            }

            private void OnExportDatabaseCompleted(string fileName)
            {
                NotifyUtils.Sync(this.ExportDatabaseCompleted, fileName);
            }

            private void OnExportDatabaseStarted(string fileName)
            {
                NotifyUtils.Sync(this.ExportDatabaseStarted, fileName);
            }
        }



        public event Action<string> ExportDatabaseStarted;
        public event Action<string> ExportDatabaseCompleted;
        public event Action<string> ExportDatabaseFailed;

        public event Action ImportDatabaseStarted;
        public event Action ImportDatabaseCompleted;
        public event Action<string> ImportDatabaseFailed;



        /// <summary>
        /// Protected, so only derived types create instances; the file name goes straight to
        /// BackupRestoreModel.
        /// </summary>
        protected ExportImportModel(string fileName) : base(fileName)
        {
        }

        public void ExportCards(string fileName, string ext, IEnumerable<XCard> cards)
        {
            D.Func(fileName, ext);

            // No export work happens here; the posted task gets this model cast to DatabaseModel,
            // the target name, the extension and the cards to write.
            DatabaseService.Instance.PostTask(new ExportImportTasks.ExportTask(this as DatabaseModel, fileName, ext, cards));
        }

        public void ImportDatabase(XDatabase database)
        {
            D.Func();

            // The import task identifies its target by Name instead of by model reference.
            DatabaseService.Instance.PostTask(new ExportImportTasks.ImportTask(Name, database));
        }

        /// <summary>
        /// Called with the export file name; a failure is reported instead through
        /// OnExportDatabaseFailed with an error text.
        /// </summary>
        public void OnExportDatabaseStarted(string fileName)
        {
            D.Func();

            NotifyUtils.Async(this.ExportDatabaseStarted, fileName);
        }

        public void OnExportDatabaseCompleted(string fileName)
        {
            D.Func();

            NotifyUtils.Async(this.ExportDatabaseCompleted, fileName);
        }

        public void OnExportDatabaseFailed(string error)
        {
            D.Func();

            NotifyUtils.Async(this.ExportDatabaseFailed, error);
        }

        public void OnImportDatabaseStarted()
        {
            D.Func();

            NotifyUtils.Async(this.ImportDatabaseStarted);
        }

        public void OnImportDatabaseCompleted()
        {
            D.Func();

            NotifyUtils.Async(this.ImportDatabaseCompleted);
        }

        public void OnImportDatabaseFailed(string error)
        {
            D.Func();

            NotifyUtils.Async(this.ImportDatabaseFailed, error);
        }
    }
}
