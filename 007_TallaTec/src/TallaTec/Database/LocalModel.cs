/*
 * Holds one locally stored database: its file name, in-memory XDatabase, password, load state and
 * a config keyed by its name. Loading and saving are done by LoadTask and SaveTask, which are
 * posted to DatabaseService (or run inline for a synchronous load). Those tasks call back into the
 * On... methods, which set the state, persist the password, raise events and tell DatabaseManager.
 * Code reaches the XDatabase through GetDatabase and ReleaseDatabase, a spin-lock pair that must
 * always be matched. The nested Proxy forwards a model's events to its own subscribers.
 */
using System;
using System.Threading;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Support;
using TallaTec.Ui.Models;
using LoadTask = TallaTec.Database.LocalTasks.LoadTask;
using SaveTask = TallaTec.Database.LocalTasks.SaveTask;

namespace TallaTec.Database
{
    public class LocalModel
    {
        /// <summary>
        /// The name comes from the file name's suffix, and an empty name marks the main database.
        /// </summary>
        public string Name => DatabaseUtils.GetSuffix( FileName );
        public string DisplayName => MDatabase.GetDisplayName(Name);

        public long Size => DatabaseUtils.GetSize(FileName);

        public string FileName { get; protected set; }

        /// <summary>
        /// SpinLock is a mutable struct, and this field is not readonly, so Enter and Exit act on
        /// the field itself rather than on a copy.
        /// </summary>
        protected SpinLock _lock;
        protected XDatabase _database;

        /// <summary>
        /// The state holds one of the three constants below. LOADING is set either by an async
        /// LoadDatabase or by OnLoadDatabaseStarted. LOADED is set by CreateDatabase or a completed
        /// load. UNLOADED is set by a failed load, Reset or UnloadDatabase.
        /// </summary>
        protected int _loadState;

        protected const int UNLOADED_STATE = 0;
        protected const int LOADING_STATE = 1;
        protected const int LOADED_STATE = 2;

        public ProtectedString Password { get; protected set; }

        public string Path => DatabaseUtils.GetPath(FileName);

        public string TruePath => DatabaseUtils.GetTruePath(FileName);

        public bool DatabaseExists => DatabaseUtils.Exists( FileName );

        public bool IsMainDatabase => Name == "";

        public bool IsUnloaded => _loadState == UNLOADED_STATE;

        public bool IsLoaded => _loadState == LOADED_STATE;

        public bool IsLoading => _loadState == LOADING_STATE;

        public DatabaseConfig Config { get; internal set; }

        public event Action DatabaseUpdated;

        public event Action<LocalModel> LoadDatabaseStarted;
        public event Action<LocalModel> LoadDatabaseCompleted;
        public event Action<LocalModel> LoadDatabaseFailed;

        public LocalModel( string fileName )
        {
            D.Func( fileName );

            FileName = fileName;
            Password = null;

            _lock = new SpinLock();
            _database = new XDatabase();
            _loadState = UNLOADED_STATE;
            // Config is keyed by Name, which is why SetFileName renames it.
            Config = new DatabaseConfig( Name );
        }

        public void SetFileName( string fileName )
        {
            D.Func( fileName );

            FileName = fileName;

            Config.RenameConfig( Name );
        }

        public bool ValidatePassword( ProtectedString password )
        {
            D.Func();
            D.NoDebug();

            D.Assert( !ProtectedString.IsNullOrEmpty( password ) );

            // An unloaded model returns false whatever password is given.
            return _loadState == LOADED_STATE && password == Password;
        }

        public XDatabase GetDatabase()
        {
            D.Func();
            // The lock must not be taken twice on one thread, hence the assert.
            D.Assert( !_lock.IsHeldByCurrentThread );

            var lockTaken = false;
            // The method spins until the lock is taken. The caller owns the returned XDatabase
            // until it calls ReleaseDatabase on the same thread.
            while ( !lockTaken )
                _lock.Enter( ref lockTaken );

            return _database;
        }

        public void ReleaseDatabase( bool notifyUpdate )
        {
            D.Func();
            D.Assert( _lock.IsHeldByCurrentThread );

            _lock.Exit();

            // The update event is raised only when asked and only when a WPF Application exists.
            if ( notifyUpdate && System.Windows.Application.Current != null )
                NotifyDataUpdated();
        }

        public void CreateDatabase( ProtectedString password )
        {
            D.Func();
            D.NoDebug();

            Log.Argument( "Database created: ", DisplayName );

            D.Assert( !ProtectedString.IsNullOrEmpty( password ) );

            _database = new XDatabase();
            _database.Populate();

            // The model is marked loaded before SaveDatabase, because SaveTask does nothing for a
            // model that is not loaded.
            _loadState = LOADED_STATE;
            Password = password;

            NotifyDataUpdated();
            NotifyDatabaseManager();

            SavePassword( password );
            SaveDatabase();
        }

        protected void SavePassword( ProtectedString password )
        {
            D.Func();

            // A null or empty password erases the stored entry. This is how Reset and a failed
            // load forget it.
            if ( ProtectedString.IsNullOrEmpty( password ) )
            {
                PasswordStore.EraseData( Name );
                return;
            }

            if ( IsMainDatabase )
                UnlockModel.SavePassword();
            else
                PasswordStore.SavePassword( GetPasswordStoreKey(), password, Name );
        }

        public ProtectedString GetPasswordStoreKey()
        {
            // The main database derives its key from the current Password through UnlockModel. Any
            // other database uses its file name as the key.
            return IsMainDatabase ? UnlockModel.GetPasswordStoreKey( Password ) : ProtectedString.FromString( FileName );
        }

        public bool LoadDatabase( bool async )
        {
            D.Func();

            // The in-memory password is preferred. Otherwise the stored one is used, and the
            // method returns false when neither exists.
            var password = !ProtectedString.IsNullOrEmpty( Password )
                ? Password
                : PasswordStore.LoadPassword( GetPasswordStoreKey(), Name );

            return !ProtectedString.IsNullOrEmpty( password ) && LoadDatabase( password, async );
        }

        public bool LoadDatabase( ProtectedString password, bool async )
        {
            D.Func();
            D.NoDebug();

            // The method returns false for an already loaded model, so a second call starts no
            // task.
            if ( IsLoaded )
                return false;

            Log.Argument( "Loading database: ", DisplayName );

            D.Assert( !ProtectedString.IsNullOrEmpty( password ) );

            var task = new LoadTask(Name, password);

            if ( async )
            {
                // In async mode the model is marked as loading and true is returned at once. True
                // means the load was queued, not that it finished.
                _loadState = LOADING_STATE;
                DatabaseService.Instance.PostTask( task );
                    return true;
            }
            else
            {
                // In sync mode the task runs on the calling thread, and the result is whatever
                // load state the task left.
                task.Run();
                return IsLoaded;
            }
        }

        public void SaveDatabase()
        {
            D.Func();
            DatabaseService.Instance.PostTask(new SaveTask(Name));
        }

        /// <summary>
        /// Reset differs from UnloadDatabase because it also forgets the password, erases the
        /// stored copy and resets the config. SyncModel overrides it to rebuild its cloud
        /// afterwards.
        /// </summary>
        public virtual void Reset()
        {
            D.Func();

            _loadState = UNLOADED_STATE;
            _database = new XDatabase();
            Password = null;

            SavePassword( null );

            Config.Reset();

            NotifyDataUpdated();
        }

        public void UnloadDatabase()
        {
            D.Func();

            // Password and the stored password are kept, so LoadDatabase(bool) can reload without
            // asking the user again.
            _database = new XDatabase();
            _loadState = UNLOADED_STATE;

            NotifyDataUpdated();
        }

        public void DeleteDatabase()
        {
            D.Func();

            // The files are deleted first, then the in-memory state is reset, and the config is
            // deleted last.
            DeleteFiles(Name);

            Reset();

            Config.DeleteConfig();

            Log.Argument( "Database deleted: ", DisplayName );
        }

        public static void DeleteFiles( string databaseName )
        {
            // This is static so files can be removed by database name without a model instance.
            D.Func( databaseName );

            DatabaseUtils.Delete( DatabaseUtils.GetDatabaseFileName( databaseName ) );
            DatabaseUtils.Delete( DatabaseUtils.GetConfigFileName( databaseName ) );
        }

        // Notifications

        public void OnLoadDatabaseStarted()
        {
            D.Func();

            // LoadTask calls this before it takes the database lock.
            _loadState = LOADING_STATE;

            NotifyUtils.Async( LoadDatabaseStarted, this );
        }

        public void OnLoadDatabaseCompleted( ProtectedString password, bool scored )
        {
            D.Func();

            Log.Argument( "Database loaded: ", DisplayName );

            // LoadTask calls this after a successful load and after releasing the lock. If scoring
            // reported a change, a save is posted.
            _loadState = LOADED_STATE;
            Password = password;

            SavePassword( password );

            NotifyDataUpdated();

            NotifyUtils.Async( LoadDatabaseCompleted, this );

            NotifyDatabaseManager();

            if ( scored )
                SaveDatabase();
        }

        public void OnLoadDatabaseFailed()
        {
            D.Func();

            Log.Argument( "Failed to load database: ", DisplayName );

            // After a failure the password is dropped from memory and from the store.
            // LoadDatabase(bool) then returns false until a password is supplied.
            _loadState = UNLOADED_STATE;
            Password = null;

            SavePassword( null );

            NotifyUtils.Async( LoadDatabaseFailed, this );

            NotifyDatabaseManager();
        }

        public void OnSaveDatabaseCompleted()
        {
            D.Func();

            // Only DatabaseManager is told about a save; no model event is raised.
            NotifyDatabaseManager();
        }

        protected void NotifyDataUpdated()
        {
            NotifyUtils.Async( DatabaseUpdated );
        }

        protected void NotifyDatabaseManager()
        {
            DatabaseManager.Instance.OnDatabaseUpdate( Name );
        }

        /// <summary>
        /// Subscribers attach to the proxy's events rather than to a model. ObserveModel and
        /// UnobserveModel attach and detach the forwarding handlers, so the two must stay
        /// symmetric.
        /// </summary>
        public class Proxy : ObservableProxy<DatabaseModel>
        {
            public event Action DatabaseUpdated;

            public event Action<LocalModel> LoadDatabaseStarted;
            public event Action<LocalModel> LoadDatabaseCompleted;
            public event Action<LocalModel> LoadDatabaseFailed;

            protected override void ObserveModel( DatabaseModel databaseModel )
            {
                databaseModel.DatabaseUpdated += OnDatabaseUpdated;

                databaseModel.LoadDatabaseStarted += OnLoadDatabaseStarted;
                databaseModel.LoadDatabaseCompleted += OnLoadDatabaseCompleted;
                databaseModel.LoadDatabaseFailed += OnLoadDatabaseFailed;
            }

            protected override void UnobserveModel( DatabaseModel databaseModel )
            {
                databaseModel.DatabaseUpdated -= OnDatabaseUpdated;

                databaseModel.LoadDatabaseStarted -= OnLoadDatabaseStarted;
                databaseModel.LoadDatabaseCompleted -= OnLoadDatabaseCompleted;
                databaseModel.LoadDatabaseFailed -= OnLoadDatabaseFailed;
            }

            public override void NotifyUpdate()
            {
                // This raises DatabaseUpdated without any model event, for callers that want
                // subscribers to refresh.
                NotifyUtils.Async(DatabaseUpdated);
            }

            private void OnDatabaseUpdated()
            {
                NotifyUtils.Sync( DatabaseUpdated );
            }

            private void OnLoadDatabaseStarted( LocalModel databaseModel )
            {
                NotifyUtils.Sync( LoadDatabaseStarted, databaseModel );
            }

            private void OnLoadDatabaseCompleted( LocalModel databaseModel )
            {
                NotifyUtils.Sync( LoadDatabaseCompleted, databaseModel );
            }

            private void OnLoadDatabaseFailed( LocalModel databaseModel )
            {
                NotifyUtils.Sync( LoadDatabaseFailed, databaseModel );
            }
        }
    }
}
