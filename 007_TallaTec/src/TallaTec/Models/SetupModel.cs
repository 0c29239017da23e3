using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using TallaTec.Database;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Dialogs;
using TallaTec.Ui.Options;
using Window = System.Windows.Window;

namespace TallaTec.Models
{
    /// <summary>
    /// Process-wide singleton holding the first-run checklist; completion state lives in the user's
    /// settings as a JSON list of open task ids.
    /// </summary>
    public class SetupModel
    {
        public class Task
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string IconName { get; set; }
            public Action<Window> Do { get; set; }

            public string IconSource
            {
                get { return string.Format("/Images/{0}", IconName); }
            }

            /// <summary>
            /// Delegates to the singleton, so each set writes the settings file and raises
            /// TasksUpdated.
            /// </summary>
            public bool IsDone
            {
                // A task counts as done whenever its id is absent from TasksToDo, so unknown or
                // newly added ids start as done.
                get { return Instance.IsTaskDone(Id); }
                set { Instance.SetTaskDone(Id, value); }
            }
        }

        private static readonly Lazy<SetupModel> LAZY = new Lazy<SetupModel>(() => new SetupModel());

        public const string CLOUD_SYNC_TASK = "cloud_sync_task";

        public static SetupModel Instance
        {
            get { return LAZY.Value; }
        }

        private bool _isShowTasks;

        public event Action TasksUpdated;

        public event Action IsShowTasksChanged;

        public bool IsShowTasks
        {
            get { return _isShowTasks; }
            set
            {
                _isShowTasks = value;
                if (IsShowTasksChanged != null)
                    IsShowTasksChanged();
            }
        }

        public List<Task> Tasks { get; private set; }

        public List<string> TasksToDo { get; private set; }

        public int Done
        {
            // Recomputed on each read; cost grows with Tasks times TasksToDo because every IsDone
            // does a list lookup.
            get { return Tasks.Where(t => t.IsDone).Count(); }
        }

        public int Total
        {
            get { return Tasks.Count(); }
        }

        private SetupModel()
        {
            Tasks = new List<Task>();

            // The stored list must be loaded before tasks exist, since IsDone reads TasksToDo from
            // the singleton.
            LoadTasksToDo();
            PopulateTasks();
        }

        /// <summary>
        /// Reopens every task by writing all known ids, replacing any ids saved earlier.
        /// </summary>
        public void UndoAll()
        {
            D.Func();
            TasksToDo.Clear();
            foreach (var item in Tasks)
                TasksToDo.Add(item.Id);
            // Listeners are notified before the save, so they see the new state even if saving
            // throws.
            if(TasksUpdated != null)
                TasksUpdated();
            SaveTasksToDo();
        }

        public void DoAll()
        {
            D.Func();
            TasksToDo.Clear();
            if (TasksUpdated != null)
                TasksUpdated();
            SaveTasksToDo();
        }

        public bool IsTaskDone(string taskId)
        {
            return !TasksToDo.Contains(taskId);
        }

        /// <summary>
        /// Marking undone never adds a duplicate id; marking done removes only the first occurrence
        /// of the id.
        /// </summary>
        public void SetTaskDone(string taskId, bool done)
        {
            D.Func(taskId);

            if (done)
                TasksToDo.Remove(taskId);
            else if (!TasksToDo.Contains(taskId))
                TasksToDo.Add(taskId);

            if (TasksUpdated != null)
                TasksUpdated();
            SaveTasksToDo();
        }

        /// <summary>
        /// Clears the open list without raising TasksUpdated, so bound views are not refreshed.
        /// </summary>
        public void EraseData()
        {
            D.Func();
            TasksToDo.Clear();
            SaveTasksToDo();
        }

        private void LoadTasksToDo()
        {
            D.Func();
            TasksToDo = new List<string>();
            try
            {
                // A missing, empty or malformed setting leaves an empty list, which reads as every
                // task done.
                var tasks = JsonConvert.DeserializeObject<List<string>>(Settings.Default.SetupTasksToDo);
                // JSON "null" deserializes to null and would otherwise replace the empty list.
                if (tasks != null)
                    TasksToDo = tasks;
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        private void SaveTasksToDo()
        {
            D.Func();
            // Every change rewrites the whole list and saves the settings immediately.
            var json = JsonConvert.SerializeObject(TasksToDo);
            Settings.Default.SetupTasksToDo = json;
            Settings.Default.Save();
        }

        /// <summary>
        /// Tasks show in the checklist in the order they are added here.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void PopulateTasks()
        {
            D.Func();
            Tasks.Add(new Task
            {
                Id = "import_passwords_task",
                Name = StringModel.GetString("import_passwords_task"),
                IconName = "import_passwords_task.png",
                Do = w => DoImportPasswords(w)
            });
            Tasks.Add(new Task
            {
                Id = CLOUD_SYNC_TASK,
                Name = StringModel.GetString(CLOUD_SYNC_TASK),
                IconName = "cloud_sync_task.png",
                Do = w => DoConfigureCloud(w)
            });
            Tasks.Add(new Task
            {
                Id = "security_settings_task",
                Name = StringModel.GetString("security_settings_task"),
                IconName = "security_settings_task.png",
                Do = w => DoOptions(w, 1)
            });
            Tasks.Add(new Task
            {
                Id = "autofill_task",
                Name = StringModel.GetString("autofill_task"),
                IconName = "autofill_task.png",
                Do = w => DoOptions(w, 4)
            });
            Tasks.Add(new Task
            {
                Id = "ui_preferences_task",
                Name = StringModel.GetString("ui_preferences_task"),
                IconName = "ui_preferences_task.png",
                Do = w => DoOptions(w, 2)
            });
            Tasks.Add(new Task
            {
                Id = "auto_backup_task",
                Name = StringModel.GetString("auto_backup_task"),
                IconName = "auto_backup_task.png",
                Do = w => DoOptions(w, 5)
            });
            Tasks.Add(new Task
            {
                Id = "install_on_mobile_task",
                Name = StringModel.GetString("install_on_mobile_task"),
                IconName = "install_on_mobile_task.png",
                Do = w => MiscUtils.OpenUrl("https://vendor.example/download")
            });
            // This task exists only under UWP, so Total and Done differ between builds.
            if (MiscUtils.IsUwp())
            {
                Tasks.Add(new Task
                {
                    Id = "hello_task",
                    Name = StringModel.GetString("hello_task"),
                    IconName = "hello_task.png",
                    Do = w => DoOptions(w, 1)
                });
            }
        }

        private void DoImportPasswords(Window window)
        {
            D.Func();

            var dlg = new ImportDialog { Owner = window };
            // Blocks until the dialog closes; the task is not marked done here.
            dlg.ShowDialog();
        }

        public void DoOptions(Window window, int tab)
        {
            D.Func();

            var dlg = new OptionsDialog(tab) {Owner = window};
            dlg.ShowDialog();
        }

        public void DoConfigureCloud(Window window)
        {
            D.Func();

            // The false argument is passed through to ConfigureCloudDialog as given.
            var dlg = new ConfigureCloudDialog(DatabaseManager.CurrentDatabaseModel, false) {Owner = window};
            dlg.ShowDialog();
        }
    }
}
