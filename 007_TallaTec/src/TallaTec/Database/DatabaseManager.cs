/*
 * Singleton that holds the list of database models, with the main database at index 0 followed by
 * extra databases found on disk, and tracks which one is current by name. UI code binds to
 * long-lived proxies; switching or rebuilding the list swaps models inside those proxies instead
 * of replacing them. Init must run before other use: it builds the list and hooks the unlock
 * event, after which databases sync, expiring cards refresh and auto backup starts. Changes to the
 * list raise DataUpdated, and changes to the current database also raise CurrentDatabaseUpdated.
 */
using System;
using System.Collections.Generic;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Database
{
    public class DatabaseManager
    {
        public const string MAIN_DATABASE_FILE_NAME = "TallaTec.db";
        public const string MAIN_DATABASE_NAME      = "";


        public static DatabaseManager Instance => LAZY.Value;


        /// <summary>
        /// Starts at DateTime.MinValue, so the first check after unlock passes the 12-hour test.
        /// </summary>
        private DateTime   _lastExpiringCardsUpdate;


        /// <summary>
        /// The proxies are created once in the constructor and kept for the singleton's life; only
        /// the models inside them change.
        /// </summary>
        private DatabaseModel.Proxy _mainDatabaseModelProxy;
        private DatabaseModel.Proxy _currentDatabaseModelProxy;
        private Model.Proxy         _mainModelProxy;
        private Model.Proxy         _currentModelProxy;
        private Model.Proxy         _allModelsProxy;

        /// <summary>
        /// Also serves as the lock object for every read or write of the list.
        /// </summary>
        private List<DatabaseModel> _databaseModels;
        private string              _currentDatabaseName;
        /// <summary>
        /// Number of extra-database loads still pending. LoadExtraDatabases sets it, and the
        /// completion and failure handler decrements it.
        /// </summary>
        private int                 _loadingExtraDatabases;

        public static DatabaseModel.Proxy MainDatabaseModelProxy    => Instance._mainDatabaseModelProxy;
        public static DatabaseModel.Proxy CurrentDatabaseModelProxy => Instance._currentDatabaseModelProxy;

        public static Model.Proxy MainModelProxy    => Instance._mainModelProxy;
        public static Model.Proxy CurrentModelProxy => Instance._currentModelProxy;
        public static Model.Proxy AllModelsProxy    => Instance._allModelsProxy;


        public event Action DataUpdated;
        public event Action CurrentDatabaseUpdated;


        public List<DatabaseModel> DatabaseModels
        {
            get
            {
                // Callers receive a copy, so iterating it is unaffected by later adds or removes.
                lock (this._databaseModels)
                {
                    return new List<DatabaseModel>(this._databaseModels);
                }
            }
        }

        /// <summary>
        /// Relies on the main model being first, and throws while the list is empty, such as before
        /// Init.
        /// </summary>
        public static DatabaseModel MainDatabaseModel => Instance.DatabaseModels[0];

        public static DatabaseModel CurrentDatabaseModel => Instance.GetCurrentDatabaseModel();

        public string CurrentDatabaseName => this._currentDatabaseName;

        public bool IsLoadingExtraDatabases => this._loadingExtraDatabases != 0;


        private DatabaseManager()
        {
            D.Func();

            this._currentDatabaseName     = MAIN_DATABASE_NAME;
            this._databaseModels          = new List<DatabaseModel>();
            this._mainDatabaseModelProxy  = new DatabaseModel.Proxy();
            this._currentDatabaseModelProxy = new DatabaseModel.Proxy();
            this._mainModelProxy          = new Model.Proxy();
            this._currentModelProxy       = new Model.Proxy();
            this._allModelsProxy          = new Model.Proxy();
        }

        public void Init()
        {
            D.Func();

            // The list is built before subscribing, so the unlock handler finds models to sync.
            UpdateDatabaseModels();

            UnlockModel.Instance.Unlocked += OnUnlocked;
        }

        private void UpdateDatabaseModels()
        {
            D.Func();

            var databaseModels = new List<DatabaseModel>();

            var mainDatabaseModel = new DatabaseModel(MAIN_DATABASE_FILE_NAME);
            databaseModels.Add(mainDatabaseModel);

            // Skipping the main file name keeps the main database from appearing twice.
            foreach (var databaseName in DatabaseUtils.ListDatabases())
            {
                if (databaseName != MAIN_DATABASE_FILE_NAME)
                {
                    var databaseModel = new DatabaseModel(databaseName);
                    databaseModels.Add(databaseModel);
                }
            }

            // The new list is built outside the lock and swapped in under it, so a copy taken by
            // DatabaseModels is either the old or the new list, never a partial one.
            lock (this._databaseModels)
            {
                this._databaseModels.Clear();
                this._databaseModels.AddRange(databaseModels);
            }

            var updateCurrentDatabase = false;
            // A rebuild makes the main database current again; CurrentDatabaseUpdated is raised
            // only if a different database was current before.
            if (this._currentDatabaseName != MAIN_DATABASE_NAME)
            {
                updateCurrentDatabase     = true;
                this._currentDatabaseName = MAIN_DATABASE_NAME;
            }

            // Each proxy gets its model with false, and the all-models proxy is notified once
            // after every model has been added.
            this._mainDatabaseModelProxy.SetModel(MainDatabaseModel, false);
            this._currentDatabaseModelProxy.SetModel(CurrentDatabaseModel, false);
            this._mainModelProxy.SetModel(MainDatabaseModel.Model, false);
            this._currentModelProxy.SetModel(CurrentDatabaseModel.Model, false);
            this._allModelsProxy.Reset();
            foreach (var databaseModel in databaseModels)
            {
                this._allModelsProxy.AddModel(databaseModel.Model, false);
            }
            this._allModelsProxy.NotifyUpdate();

            NotifyUtils.Async(this.DataUpdated);
            if (updateCurrentDatabase)
            {
                NotifyUtils.Async(CurrentDatabaseUpdated);
            }
        }
        
        private void OnUnlocked()
        {
            D.Func();

            SyncDatabases();

            UpdateExpiringCards();

            AutoBackupModel.Instance.Start();
        }

        private void UpdateExpiringCards()
        {
            D.Func();

            // Example: at the first unlock the gap from DateTime.MinValue is huge, so cards
            // refresh; a second unlock three hours later is skipped.
            if (DateTime.Now.Subtract(this._lastExpiringCardsUpdate).TotalHours > 12)
            {
                CurrentDatabaseModel.Model.SimulateUpdate();
                this._lastExpiringCardsUpdate = DateTime.Now;
            }
        }

        public void EraseData()
        {
            D.Func();

            // Iterates a snapshot, so deletions do not disturb the loop; the rebuild then creates
            // a fresh main model and lists databases again.
            foreach (var databaseModel in DatabaseModels)
            {
                databaseModel.DeleteDatabase();
            }

            UpdateDatabaseModels();
        }

        public DatabaseModel GetDatabaseModel(string databaseName)
        {
            foreach (var databaseModel in DatabaseModels)
            {
                if (databaseModel.Name == databaseName)
                {
                    return databaseModel;
                }
            }

            return null;
        }

        private DatabaseModel GetCurrentDatabaseModel()
        {
            foreach (var databaseModel in DatabaseModels)
            {
                if (databaseModel.Name == this._currentDatabaseName)
                {
                    return databaseModel;
                }
            }

            // An unknown current name falls back to the main database.
            return DatabaseModels[0];
        }

        public bool SetCurrentDatabaseModel(string databaseName)
        {
            return SetCurrentDatabaseModel(databaseName, true);
        }

        /// <summary>
        /// The index is 1-based. With three databases, 1 selects the main one, 3 selects
        /// DatabaseModels[2], and 0 or 4 return false.
        /// </summary>
        public bool SetCurrentDatabaseModel(int index)
        {
            if (index < 1 || index > DatabaseModels.Count)
            {
                return false;
            }

            return SetCurrentDatabaseModel(DatabaseModels[index - 1].Name);
        }

        private bool SetCurrentDatabaseModel(string databaseName, bool notifyUpdate)
        {
            D.Func(databaseName);

            D.Assert(databaseName != null);

            var databaseModel = GetDatabaseModel(databaseName);
            // Returns false for an unknown name and for the name already current, so no event
            // fires without a change.
            if (databaseModel == null || databaseName == CurrentDatabaseName)
            {
                return false;
            }

            this._currentDatabaseName = databaseName;
            this._currentDatabaseModelProxy.SetModel(databaseModel);
            this._currentModelProxy.SetModel(databaseModel.Model);

            if (notifyUpdate)
            {
                NotifyUtils.Async(this.CurrentDatabaseUpdated);
            }

            return true;
        }

        public void OnDatabaseUpdate(string databaseName)
        {
            D.Func();

            if (GetDatabaseModel(databaseName) != null)
            {
                NotifyUtils.Async(this.DataUpdated);
            }
        }

        public void CreateExtraDatabase(string databaseName, ProtectedString password)
        {
            D.Func(databaseName);

            // Leftover files under the name are removed before a model is created for it.
            LocalModel.DeleteFiles(databaseName);
            
            var databaseModel = GetDatabaseModel(databaseName);
            // The caller must pass a name not yet in the list.
            D.Assert(databaseModel == null);

            databaseModel = new DatabaseModel(DatabaseUtils.GetDatabaseFileName(databaseName));
            lock (this._databaseModels)
            {
                this._databaseModels.Add(databaseModel);
            }

            // Without a password the model is only added to the list; no database is created for
            // it here.
            if (!ProtectedString.IsNullOrEmpty(password))
            {
                databaseModel.CreateDatabase(password);
            }

            NotifyUtils.Async(this.DataUpdated);

            AllModelsProxy.AddModel(databaseModel.Model);
        }

        public void DeleteExtraDatabase(string databaseName)
        {
            D.Func(databaseName);

            var databaseModel = GetDatabaseModel(databaseName);
            D.Assert(databaseModel != null);

            // This has to be checked before removal, because afterwards CurrentDatabaseModel falls
            // back to the main database and the comparison would no longer match.
            var currentChanged = databaseModel == CurrentDatabaseModel;
            databaseModel.DeleteDatabase();

            lock (this._databaseModels)
            {
                this._databaseModels.Remove(databaseModel);
            }

            if (currentChanged)
            {
                // Switches without its own event; CurrentDatabaseUpdated is requested below, after
                // DataUpdated.
                SetCurrentDatabaseModel(MAIN_DATABASE_NAME, false);
            }

            NotifyUtils.Async(this.DataUpdated);

            if (currentChanged)
            {
                NotifyUtils.Async(CurrentDatabaseUpdated);
            }

            AllModelsProxy.DeleteModel(databaseModel.Model);
        }

        public bool LoadExtraDatabases(bool async)
        {
            D.Func();

            // The count restarts at zero on each call.
            this._loadingExtraDatabases = 0;
            foreach (var databaseModel in DatabaseModels)
            {
                if (!databaseModel.IsMainDatabase && databaseModel.IsUnloaded)
                {
                    // Handlers are attached before LoadDatabase so an event raised during the call
                    // is not missed, and they are detached again if the load does not start.
                    // Example: two unloaded extras that both start leave the count at 2, and it
                    // drops to 0 once each has completed or failed.
                    databaseModel.LoadDatabaseCompleted += OnLoadDatabaseCompletedOrFailed;
                    databaseModel.LoadDatabaseFailed += OnLoadDatabaseCompletedOrFailed;
                        
                    if (databaseModel.LoadDatabase(async))
                    {
                        this._loadingExtraDatabases++;
                    }
                    else
                    {
                        databaseModel.LoadDatabaseCompleted -= OnLoadDatabaseCompletedOrFailed;
                        databaseModel.LoadDatabaseFailed -= OnLoadDatabaseCompletedOrFailed;
                    }
                }
            }

            // True when at least one load was started.
            return this._loadingExtraDatabases != 0;
        }

        private void OnLoadDatabaseCompletedOrFailed(LocalModel databaseModel)
        {
            D.Func();

            // Completion and failure are counted the same way. The handler detaches itself so that
            // a later load of the same model is not counted twice.
            this._loadingExtraDatabases--;

            databaseModel.LoadDatabaseCompleted -= OnLoadDatabaseCompletedOrFailed;
            databaseModel.LoadDatabaseFailed -= OnLoadDatabaseCompletedOrFailed;
        }

        public void UnloadAllDatabases()
        {
            D.Func();

            foreach (var databaseModel in DatabaseModels)
            {
                if (databaseModel.IsLoaded)
                {
                    databaseModel.UnloadDatabase();
                }
            }
        }

        public void SyncDatabases()
        {
            D.Func();

            foreach (var databaseModel in DatabaseModels)
            {
                // Databases already syncing are skipped, so calls such as the one on each unlock
                // do not start a second sync for them.
                if (databaseModel.CanSync && !databaseModel.IsSyncing)
                {
                    databaseModel.SyncDatabase();
                }
            }
        }

        public void OnDatabaseRenamed(string oldName, string newName)
        {
            D.Func(oldName, newName);

            // Compared before switching, since SetCurrentDatabaseModel updates
            // CurrentDatabaseName.
            var updateCurrent = CurrentDatabaseName == oldName;
            if (updateCurrent)
            {
                // The renamed model must already report newName; otherwise GetDatabaseModel finds
                // nothing and the current name stays oldName.
                SetCurrentDatabaseModel(newName, false);
            }

            NotifyUtils.Async(this.DataUpdated);

            if (updateCurrent)
            {
                NotifyUtils.Async(this.CurrentDatabaseUpdated);
            }
        }

        /// <summary>
        /// Lazy's default mode runs the constructor once, even when several threads reach Instance
        /// together.
        /// </summary>
        private static readonly Lazy<DatabaseManager> LAZY =
            new Lazy<DatabaseManager>(delegate { return new DatabaseManager(); } );
    }
}
