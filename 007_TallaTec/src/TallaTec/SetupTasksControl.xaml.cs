/*
 * Shows the setup checklist with a title of done/total counts and its own copy of the SetupModel
 * task list, bound to the control itself. Visibility follows SetupModel.Instance.IsShowTasks: it
 * is applied once in the constructor, then through events attached on Loaded and detached on
 * Unloaded. When the model reports updated tasks, the list is copied again and change
 * notifications make bindings re-read Title and Tasks. Buttons hide the panel, run the task
 * matching a button's Tag, or ask the model to do every task.
 */
using TallaTec.Models;
using TallaTec.Strings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for SetupTasksControl.xaml
    /// </summary>
    public partial class SetupTasksControl : UserControl, INotifyPropertyChanged
    {
        public const string TITLE_PROPERTY = "Title";

        public const string TASKS_PROPERTY = "Tasks";

        public string Title
        {
            // Recomputed on every read, for example the "setup_text" string followed by "2/5" when
            // two of five tasks are done; the UI re-reads it only when TITLE_PROPERTY is raised.
            get => $"{StringModel.GetString("setup_text")} {SetupModel.Instance.Done}/{SetupModel.Instance.Total}";
        }

        public List<SetupModel.Task> Tasks
        {
            get;
            private set;
        }

        public SetupTasksControl()
        {
            D.Func();
            InitializeComponent();

            DataContext = this;
            Tasks = new List<SetupModel.Task>(SetupModel.Instance.Tasks);

            // Needed because the IsShowTasksChanged handler is attached only on Loaded, so the
            // starting state would otherwise never be applied.
            OnIsShowTasksChanged();
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            SetupModel.Instance.TasksUpdated += OnTasksUpdated;
            SetupModel.Instance.IsShowTasksChanged += OnIsShowTasksChanged;
        }

        private void OnIsShowTasksChanged()
        {
            D.Func();
            Visibility = SetupModel.Instance.IsShowTasks ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnTasksUpdated()
        {
            // A new list instance is assigned because a plain List raises no change events, so
            // bindings refresh only through TASKS_PROPERTY.
            Tasks = new List<SetupModel.Task>(SetupModel.Instance.Tasks);

            NotifyPropertyChanged(TITLE_PROPERTY);
            NotifyPropertyChanged(TASKS_PROPERTY);
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            // Detaching here stops the long-lived SetupModel.Instance from keeping handlers of an
            // unloaded control.
            SetupModel.Instance.TasksUpdated -= OnTasksUpdated;
            SetupModel.Instance.IsShowTasksChanged -= OnIsShowTasksChanged;
        }

        private void OnHideButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            SetupModel.Instance.IsShowTasks = false;
        }

        private void OnDoButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            if (sender is Button button)
            {
                // Matches the clicked button's Tag against task Ids; with no match, Find returns
                // null and nothing runs.
                SetupModel.Task task = Tasks.Find(t => { return t.Id == button.Tag as string; });

                if (task is object)
                {
                    task.Do(Window.GetWindow(this));
                    task.IsDone = true;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged is object)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnCheckAllButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            SetupModel.Instance.DoAll();
        }
    }
}
