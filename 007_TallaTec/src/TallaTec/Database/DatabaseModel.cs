/*
 * Ties one store file, handled by SyncModel, to the Model that edits its contents, and adds
 * renaming and password change. A rename erases the password kept under the old name and posts a
 * rename task to DatabaseService. That task reports back through OnRenameDatabaseCompleted or
 * OnRenameDatabaseFailed, which raise events that the nested Proxy passes on to its subscribers.
 */
using System;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Database
{
    public class DatabaseModel : SyncModel
    {
        public event Action<string> RenameDatabaseCompleted;
        public event Action<string> RenameDatabaseFailed;
        
        public Model Model { get; private set; }

        public DatabaseModel(string fileName) : base(fileName)
        {
            D.Func();
            Model = new Model(this);
        }
        
        public override void Reset()
        {
            D.Func();
            base.Reset();
            NotifyDataUpdated();
        }

        public void RenameDatabase(string newName)
        {
            D.Func(newName);
            PasswordStore.EraseData(Name);
            DatabaseService.Instance.PostTask(new LocalTasks.RenameTask(Name, newName));
        }
        
        /// <summary>
        /// Does nothing unless the database is loaded. The old password is kept so that, after the
        /// new one is stored and the database saved, ChangeCloudPassword can be given it when sync
        /// is possible.
        /// </summary>
        public void ChangePassword(ProtectedString password)
        {
            D.Func();
            if (IsLoaded)
            {
                Log.Argument("Password changed: ", DisplayName);
                D.NoDebug();
                D.Assert(!ProtectedString.IsNullOrEmpty(password));
                var oldPassword = Password;
                Password = password;
                SavePassword(password);
                SaveDatabase();
                if (CanSync)
                {
                    ChangeCloudPassword(oldPassword);
                }
            }
        }
        
        /// <summary>
        /// Name is read before FileName changes, so oldName holds the earlier name for
        /// DatabaseManager. The password is saved again because RenameDatabase erased it under the
        /// old name.
        /// </summary>
        public void OnRenameDatabaseCompleted(string newFileName)
        {
            D.Func(newFileName);
            
            var oldName = Name;
            
            FileName = newFileName;
            
            Config.RenameConfig(Name);
            SavePassword(Password);
            
            NotifyUtils.Async(RenameDatabaseCompleted, newFileName);
            DatabaseManager.Instance.OnDatabaseRenamed(oldName, Name);

            if (CanSync)
            {
                SyncDatabase();
            }
        }

        public void OnRenameDatabaseFailed(string error)
        {
            D.Func();
            SavePassword(Password);
            NotifyUtils.Async(RenameDatabaseFailed, error);
        }
        
        public new class Proxy : SyncModel.Proxy
        {
            public event Action<string> RenameDatabaseCompleted;
            public event Action<string> RenameDatabaseFailed;

            protected override void ObserveModel(DatabaseModel databaseModel)
            {
                base.ObserveModel(databaseModel);
                databaseModel.RenameDatabaseCompleted += OnRenameDatabaseCompleted;
                databaseModel.RenameDatabaseFailed += OnRenameDatabaseFailed;
            }

            protected override void UnobserveModel(DatabaseModel databaseModel)
            {
                base.UnobserveModel(databaseModel);
                databaseModel.RenameDatabaseCompleted -= OnRenameDatabaseCompleted;
                databaseModel.RenameDatabaseFailed -= OnRenameDatabaseFailed;
            }

            private void OnRenameDatabaseFailed(string error)
            {
                NotifyUtils.Sync(RenameDatabaseFailed, error);
            }

            private void OnRenameDatabaseCompleted(string fileName)
            {
                NotifyUtils.Sync(RenameDatabaseCompleted, fileName);
            }
        }
    }
}
