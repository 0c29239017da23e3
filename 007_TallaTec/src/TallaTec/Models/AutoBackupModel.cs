/*
 * Backs the loaded databases up into Settings.BackupLocation every Settings.BackupInterval days
 * (0: never). Started once the program is unlocked, it looks at once and then every hour whether a
 * backup is due, and copies the database files in a database task, each under its name with the
 * date. LastBackupTime and LastBackupFailed keep the outcome for the options and the info dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TallaTec.Database;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Models
{
    public class AutoBackupModel
    {
        public static AutoBackupModel Instance { get; } = new AutoBackupModel();

        public event Action<string> AutoBackupDatabaseCompleted;
        public event Action<string> AutoBackupDatabaseFailed;

        private Timer _timer;

        private AutoBackupModel() { }

        public void Start()
        {
            D.Func();
            _timer = _timer ?? new Timer(_ => BackupIfDue(), null, TimeSpan.Zero, TimeSpan.FromHours(1));
        }

        /// <summary>Default (DateTime.MinValue) while automatic backup is off; now if none was made yet.</summary>
        public DateTime GetNextBackupTime()
        {
            var days = Settings.Default.BackupInterval;
            if (days == 0)
            {
                return default;
            }

            var last = Settings.Default.LastBackupTime;
            return last == default ? DateTime.Now : last.AddDays(days);
        }

        public bool CanBackupNow()
        {
            return !string.IsNullOrEmpty(Settings.Default.BackupLocation) && DatabaseManager.MainDatabaseModel.IsLoaded;
        }

        public bool BackupNow()
        {
            D.Func();
            if (!CanBackupNow())
            {
                return false;
            }

            DatabaseService.Instance.PostTask(new AutoBackupTask());
            return true;
        }

        public void BackupIfDue()
        {
            var next = GetNextBackupTime();
            if (next != default && next <= DateTime.Now)
            {
                BackupNow();
            }
        }

        private class AutoBackupTask : DatabaseTask
        {
            public AutoBackupTask() : base(DatabaseManager.MAIN_DATABASE_NAME)
            {
                What = TaskConfig.AUTO_BACKUP_WHAT;
            }

            public override void Run()
            {
                D.Func();
                string fileName = null;
                var failed = false;
                foreach (var model in DatabaseManager.Instance.DatabaseModels.Where(m => m.IsLoaded))
                {
                    fileName = Path.Combine(Settings.Default.BackupLocation, DatabaseUtils.GetFileNameWithDate(model.FileName));
                    failed |= !FileUtils.CopyFile(model.Path, fileName);
                }

                Settings.Default.LastBackupTime = DateTime.Now;
                Settings.Default.LastBackupFailed = failed;
                Settings.Default.Save();

                if (failed)
                {
                    NotifyUtils.Async(Instance.AutoBackupDatabaseFailed, $"Failed to back up into '{Settings.Default.BackupLocation}'");
                }
                else
                {
                    NotifyUtils.Async(Instance.AutoBackupDatabaseCompleted, fileName);
                }
            }
        }
    }
}
