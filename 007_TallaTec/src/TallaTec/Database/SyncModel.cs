/*
 * Adds cloud sync to a database model. The model owns a Cloud built from its per-database config
 * and posts sync-related tasks to DatabaseService. It keeps sync results in the config: the last
 * error code, the error text, the last attempt time and the last success time. Tasks report back
 * through OnSyncDatabaseStarted, Completed and Failed, which update the running flag and the
 * stored values, raise events and tell DatabaseManager. The cloud is rebuilt in the constructor,
 * in Reset and in SetCloud, and the nested Proxy adds the cloud and sync events to the base proxy.
 */
using System;
using TallaTec.Clouds;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using SyncTasks = TallaTec.Database.SyncTasks;

namespace TallaTec.Database
{
    public class SyncModel : ExportImportModel
    {
        /// <summary>
        /// Holds IDLE or RUNNING. It is set to running by OnSyncDatabaseStarted, and back to idle
        /// by completion, failure or Reset.
        /// </summary>
        protected int _syncState;
        /// <summary>
        /// The cloud password is set by ChangeCloudPassword and attached to each sync task posted
        /// afterwards. Only a completed sync or Reset clears it.
        /// </summary>
        protected ProtectedString _cloudPassword;

        public Cloud Cloud { get; protected set; }

        /// <summary>
        /// Sync needs both a cloud that can sync and a loaded database.
        /// </summary>
        public bool CanSync => Cloud.CanSync && IsLoaded;

        public bool IsSyncing => _syncState == RUNNING_SYNC_STATE;

        public int LastSyncError
        {
            // The value is stored in Config, so it survives restarts, and 0 means no error.
            get => Config.GetValue( LAST_SYNC_ERROR_SETTING, 0 );
            private set => Config.SetValue( LAST_SYNC_ERROR_SETTING, value );
        }

        public string LastSyncErrorInfo
        {
            get => Config.GetValue( LAST_SYNC_ERROR_INFO_SETTING, ( string ) null );
            private set => Config.SetValue( LAST_SYNC_ERROR_INFO_SETTING, value );
        }

        public DateTime LastSyncTime
        {
            get
            {
                // Times are stored as milliseconds. The stored value 0 reads back as
                // default(DateTime), meaning never. LastSyncTime is set on every success or
                // failure, while LastSyncCompletion is set only on success.
                var millis = Config.GetValue( LAST_SYNC_TIME_SETTING, 0L );

                return 0 == millis ? default : MiscUtils.FromMillis( millis );
            }

            private set => Config.SetValue( LAST_SYNC_TIME_SETTING, MiscUtils.ToMillis( value ) );
        }

        public DateTime LastSyncCompletion
        {
            get
            {
                var millis = Config.GetValue( LAST_SYNC_COMPLETION_SETTING, 0L );

                return 0 == millis ? default : MiscUtils.FromMillis( millis );
            }

            private set => Config.SetValue( LAST_SYNC_COMPLETION_SETTING, MiscUtils.ToMillis( value ) );
        }

        public bool HasSyncError
        {
            get
            {
                // This is true in three cases: a cloud other than the none cloud has not
                // authenticated, an error is stored and no sync is running, or the cloud asks to
                // be switched. For example, a stored error 4 during a running sync with an
                // authenticated cloud gives false.
                if (!CloudFactory.IsNoneCloud(Cloud.Name) && !Cloud.WasAuthenticated)
                    return true;

                if (LastSyncError != 0 && !IsSyncing)
                    return true;

                if (Cloud.ShouldSwitch)
                    return true;

                return false;
            }
        }

        public string SyncErrorText
        {
            get
            {
                // Codes 2 to 4 get specific texts, and any other code gets the generic sync error
                // text.
                switch ( LastSyncError )
                {
                    case 2:
                        return StringModel.GetString("authentication_error_state");

                    case 3:
                        return StringModel.GetString("passwords_mismatch_error");

                    case 4:
                        return StringModel.GetString("database_not_fond_error");
                }

                return StringModel.GetString("sync_error");
            }
        }

        private string CloudName
        {
            // When no cloud is set, the name falls back to "none", and CreateCloud passes it to
            // the factory.
            get => Config.GetValue( CLOUD_SETTING, "none" );
            set => Config.SetValue( CLOUD_SETTING, value );
        }

        protected const int IDLE_SYNC_STATE = 0;
        protected const int RUNNING_SYNC_STATE = 1;

        protected const string CLOUD_SETTING = "cloud";

        protected const string LAST_SYNC_ERROR_SETTING = "last_sync_error";
        protected const string LAST_SYNC_ERROR_INFO_SETTING = "last_sync_error_info";
        protected const string LAST_SYNC_TIME_SETTING = "last_sync_time";
        protected const string LAST_SYNC_COMPLETION_SETTING = "last_sync_completion";

        protected const int WARN_OUT_OF_SYNC_DAYS = 3;

        public event Action CloudUpdated;
        public event Action CloudStateUpdated;
        public event Action UserInfoUpdated;

        public event Action SyncDatabaseStarted;
        public event Action SyncDatabaseCompleted;
        public event Action SyncDatabaseFailed;

        protected SyncModel( string fileName ) : base( fileName )
        {
            D.Func();

            _syncState = IDLE_SYNC_STATE;

            CreateCloud();
        }

        private void CreateCloud()
        {
            D.Func();

            var shouldAuthMigrate = false;

            // The raw setting is read with a null default, which tells apart a value never set
            // from "none". Migration is tried only for the main database when the setting is
            // missing.
            var cloudName = Config.GetValue<string>( CLOUD_SETTING, null );
            if ( IsMainDatabase && cloudName == null )
                shouldAuthMigrate = Migrate();

            // The CloudName getter now sees the migrated name or falls back to "none".
            Cloud = CloudFactory.CreateCloud( CloudName, this, shouldAuthMigrate );
        }

        private bool Migrate()
        {
            // Values are copied once from the application settings into this config. CloudName2 is
            // then cleared so migration does not repeat. The result is passed to the factory as
            // shouldAuthMigrate.
            var cloudName = Settings.Default.CloudName2;
            if ( cloudName != null )
            {
                Settings.Default.CloudName2 = null;

                Config.SetValue( CLOUD_SETTING, cloudName );
                Config.SetValue( LAST_SYNC_ERROR_SETTING, Settings.Default.LastSyncError );
                Config.SetValue( LAST_SYNC_ERROR_INFO_SETTING, Settings.Default.LastSyncErrorInfo );
                Config.SetValue( LAST_SYNC_TIME_SETTING, MiscUtils.ToMillis( Settings.Default.LastSyncTime ) );
                Config.SetValue( LAST_SYNC_COMPLETION_SETTING, MiscUtils.ToMillis( Settings.Default.LastSyncCompletion ) );
            }

            return cloudName != null;
        }

        public override void Reset()
        {
            D.Func();

            // The base reset clears the database, the password and the config, and then a new
            // cloud is built from the reset config.
            base.Reset();

            _syncState = IDLE_SYNC_STATE;
            _cloudPassword = null;

            CreateCloud();
        }

        public void SetCloud( string cloudName )
        {
            D.Func( cloudName );

            // Choosing the cloud already in use does nothing.
            if ( Cloud.Name != cloudName )
            {
                // The old cloud is reset and the sync history cleared before the new name is
                // stored. CreateCloud reads that stored name, so it must run after.
                Cloud.Reset();

                LastSyncError = 0;
                LastSyncErrorInfo = null;
                LastSyncCompletion = default;

                LastSyncTime = default;

                CloudName = cloudName;

                CreateCloud();

                Log.Argument( "Cloud selected: ", Cloud.Title );

                NotifyUtils.Async( CloudUpdated );
                NotifyDatabaseManager();
            }
        }

        public void RestoreFromCloud()
        {
            D.Func();

            DatabaseService.Instance.PostTask(new SyncTasks.RestoreFromCloudTask(Name));
        }

        public void DeleteCloudDatabase()
        {
            D.Func();

            DatabaseService.Instance.PostTask(new SyncTasks.DeleteCloudDatabaseTask(Name));
        }

        public void SyncDatabase()
        {
            D.Func();

            // Each sync variant carries the cloud password currently held in memory.
            var task = new SyncTasks.TwoWaySyncTask( Name ) {CloudPassword = _cloudPassword};

            DatabaseService.Instance.PostTask( task );
        }

        public void SyncDatabaseWithBackoff()
        {
            D.Func();

            var task = new SyncTasks.BackoffSyncTask( Name ) {CloudPassword = _cloudPassword};

            DatabaseService.Instance.PostTask( task );
        }

        public void SyncDatabaseAfterDelay()
        {
            D.Func();

            var task = new SyncTasks.DelayedSyncTask( Name ) {CloudPassword = _cloudPassword};

            DatabaseService.Instance.PostTask( task );
        }

        public void ChangeCloudPassword( ProtectedString cloudPassword )
        {
            D.Func();

            // The password is stored before the task is posted, so later syncs reuse it until one
            // completes.
            _cloudPassword = cloudPassword;

            var task = new SyncTasks.ChangePasswordTask( Name ) {CloudPassword = _cloudPassword};

            DatabaseService.Instance.PostTask( task );
        }

        public void OverwriteCloudDatabase()
        {
            D.Func();

            // Overwrite, restore and delete tasks carry no cloud password.
            DatabaseService.Instance.PostTask(new SyncTasks.OverwriteDatabaseTask(Name));
        }

        public void OnSyncDatabaseStarted()
        {
            D.Func();

            Log.Argument( "Cloud sync started: ", Cloud.Title );

            _syncState = RUNNING_SYNC_STATE;

            NotifyUtils.Async( SyncDatabaseStarted );
            NotifyDatabaseManager();
        }

        public void OnSyncDatabaseCompleted()
        {
            D.Func();

            Log.Argument( "Cloud sync completed: ", DisplayName );

            _syncState = IDLE_SYNC_STATE;
            // Success clears the cloud password and the error, and sets both the attempt time and
            // the success time to now.
            _cloudPassword = null;

            LastSyncError = 0;
            LastSyncErrorInfo = null;
            LastSyncTime = DateTime.Now;
            LastSyncCompletion = DateTime.Now;

            NotifyUtils.Async( SyncDatabaseCompleted );
            NotifyDatabaseManager();
        }

        public void OnSyncDatabaseFailed( SyncException ex )
        {
            D.Func(ex.Error);

            Log.Argument( "Cloud sync failed: ", GetErrorString( ex.Error ) );
            Log.Error( ex );


            // Failure keeps the cloud password so a retry can use it. LastSyncCompletion is left
            // unchanged, so ShouldWarnOutOfSync counts from the last success.
            _syncState = IDLE_SYNC_STATE;

            LastSyncError = ex.Error;
            LastSyncErrorInfo = ex.ToString();
            LastSyncTime = DateTime.Now;

            NotifyUtils.Async( SyncDatabaseFailed );
            NotifyDatabaseManager();
        }

        private string GetErrorString( int error )
        {
            // English log texts for the same codes SyncErrorText maps.
            switch ( error )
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

        public void OnCloudStateChanged( Cloud cloud )
        {
            D.Func();

            // Callbacks from any cloud other than the current one are ignored, such as the old one
            // after SetCloud replaced it.
            if ( cloud == Cloud )
            {
                NotifyUtils.Async( CloudStateUpdated );
                NotifyDatabaseManager();
            }
        }

        public void OnUserInfoChanged( Cloud cloud )
        {
            D.Func();

            if ( cloud == Cloud )
            {
                NotifyUtils.Async( UserInfoUpdated );
                NotifyDatabaseManager();
            }
        }

        public bool ShouldWarnOutOfSync()
        {
            // The warning needs three things: an error is stored, a success has been recorded, and
            // at least WARN_OUT_OF_SYNC_DAYS have passed since it. For example, error 2 with the
            // last success 4 days ago gives true. A database that has never synced successfully
            // gives false.
            return LastSyncError != 0 && LastSyncCompletion != default &&
                   DateTime.Now.Subtract( LastSyncCompletion ).TotalDays >= WARN_OUT_OF_SYNC_DAYS;
        }

        /// <summary>
        /// This hides the base Proxy. The overrides call the base first, so the load and update
        /// events are still forwarded.
        /// </summary>
        public new class Proxy : ExportImportModel.Proxy
        {
            public event Action CloudUpdated;
            public event Action CloudStateUpdated;
            public event Action UserInfoUpdated;

            public event Action SyncDatabaseStarted;
            public event Action SyncDatabaseCompleted;
            public event Action SyncDatabaseFailed;

            protected override void ObserveModel( DatabaseModel databaseModel )
            {
                base.ObserveModel( databaseModel );

                databaseModel.UserInfoUpdated += OnUserInfoUpdated;
                databaseModel.CloudStateUpdated += OnCloudStateUpdated;
                databaseModel.CloudUpdated += OnCloudUpdated;

                databaseModel.SyncDatabaseStarted += OnSyncDatabaseStarted;
                databaseModel.SyncDatabaseCompleted += OnSyncDatabaseCompleted;
                databaseModel.SyncDatabaseFailed += OnSyncDatabaseFailed;
            }

            protected override void UnobserveModel( DatabaseModel databaseModel )
            {
                base.UnobserveModel( databaseModel );

                databaseModel.UserInfoUpdated -= OnUserInfoUpdated;
                databaseModel.CloudStateUpdated -= OnCloudStateUpdated;
                databaseModel.CloudUpdated -= OnCloudUpdated;

                databaseModel.SyncDatabaseStarted -= OnSyncDatabaseStarted;
                databaseModel.SyncDatabaseCompleted -= OnSyncDatabaseCompleted;
                databaseModel.SyncDatabaseFailed -= OnSyncDatabaseFailed;
            }

            private void OnSyncDatabaseFailed()
            {
                NotifyUtils.Sync( SyncDatabaseFailed );
            }

            private void OnSyncDatabaseCompleted()
            {
                NotifyUtils.Sync( SyncDatabaseCompleted );
            }

            private void OnSyncDatabaseStarted()
            {
                NotifyUtils.Sync( SyncDatabaseStarted );
            }

            private void OnCloudUpdated()
            {
                NotifyUtils.Sync( CloudUpdated );
            }

            private void OnCloudStateUpdated()
            {
                NotifyUtils.Sync( CloudStateUpdated );
            }

            private void OnUserInfoUpdated()
            {
                NotifyUtils.Sync( UserInfoUpdated );
            }
        }
    }
}
