/*
 * Background tasks that load, save and rename a local database. Each task looks up its model by
 * name when it runs and returns quietly if none is found. Load and save hold the model's database
 * lock only while they touch the in-memory XDatabase, and they release it in finally. They report
 * through the model's On... callbacks only after the lock is released.
 */
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Database
{
    public static class LocalTasks
    {
        public class LoadTask : DatabaseTask
        {
            private readonly ProtectedString _password;

            public LoadTask( string databaseName, ProtectedString password ) : base( databaseName )
            {
                D.Func( databaseName );

                _password = password;

                What = 2;
            }

            public override void Run()
            {
                D.Func();

                var databaseModel = GetDatabaseModel();
                // The task skips when the model is gone or already loaded, so a duplicate queued
                // load does nothing.
                if ( databaseModel == null || databaseModel.IsLoaded )
                    return;

                databaseModel.OnLoadDatabaseStarted();

                // The file is read into the model's existing XDatabase instance, and the lock is
                // held for the whole read and the scoring.
                var newDatabase = databaseModel.GetDatabase();

                var success = false;
                var scored = false;
                try
                {
                    success = DatabaseUtils.LoadDatabase( databaseModel.FileName, newDatabase, _password );
                    if ( success )
                        scored = newDatabase.Score();
                }
                finally
                {
                    // The lock is released without an update event, because
                    // OnLoadDatabaseCompleted raises its own. It is released before the callbacks,
                    // since completion may post a SaveTask that takes the same lock.
                    databaseModel.ReleaseDatabase( false );
                }

                if ( success )
                {
                    D.Print("Database loaded");
                    databaseModel.OnLoadDatabaseCompleted( _password, scored );
                }
                else
                {
                    D.Print("Failed to load database");
                    databaseModel.OnLoadDatabaseFailed();
                }
            }
        }

        public class SaveTask : DatabaseTask
        {
            public SaveTask( string databaseName ) : base( databaseName )
            {
                D.Func( databaseName );

                What = 3;
            }

            public override void Run()
            {
                D.Func();

                var databaseModel = GetDatabaseModel();
                // Only a loaded database is saved. An unloaded model would hold an empty
                // XDatabase.
                if ( databaseModel == null || !databaseModel.IsLoaded  )
                    return;

                var database = databaseModel.GetDatabase();

                byte[] buffer = null;

                try
                {
                    // The database is serialized under the lock, and the file is written after
                    // release so the lock isn't held during file I/O.
                    buffer = database.ToByteArray();
                }
                finally
                {
                    databaseModel.ReleaseDatabase( false );
                }

                // The file is written with the model's current Password. A failure is only
                // printed, so neither the model nor DatabaseManager is told.
                var success = DatabaseUtils.SaveDatabase( databaseModel.FileName, databaseModel.Password, buffer );
                if ( success )
                {
                    D.Print("Database saved");
                    databaseModel.OnSaveDatabaseCompleted();
                }
                else
                {
                    D.Print("Failed to save database");
                }
            }
        }

        public class RenameTask : DatabaseTask
        {
            private readonly string _newName;

            public RenameTask( string databaseName, string newName ) : base( databaseName )
            {
                D.Func( databaseName );

                _newName = newName;

                What = 10;
            }

            public override void Run()
            {
                D.Func();

                var databaseModel = GetDatabaseModel();
                if ( databaseModel == null  )
                    return;

                // The target file name is built from the new database name.
                var newFileName = DatabaseUtils.GetDatabaseFileName( _newName );

                var success = DatabaseUtils.Rename( databaseModel.FileName, newFileName );
                if ( success )
                {
                    databaseModel.OnRenameDatabaseCompleted( newFileName );
                }
                else
                {
                    // On failure the model receives a message that names both paths.
                    var msg = GetFileCopyErrorMessage( databaseModel.FileName, newFileName );
                    databaseModel.OnRenameDatabaseFailed( msg );
                }
            }
        }

        private static string GetFileCopyErrorMessage( string src, string dst )
        {
            return $"Failed to copy file from '{src}' to '{dst}'";
        }
    }
}
