/*
 * Shows a compact "setup done/total" badge that hides itself once every setup task is done. Update
 * recomputes the text and visibility, both at construction and on each SetupModel TasksUpdated
 * event. That event is attached on Loaded and detached on Unloaded. The badge's button asks the
 * model to show the full task list.
 */
using TallaTec.Models;
using TallaTec.Strings;
using System.ComponentModel;
using System.Windows;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for SetupProgressControl.xaml
    /// </summary>
    public partial class SetupProgressControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public const string TEXT_PROPERTY = "Text";

        private string _text;

        public string Text
        {
            get => _text;

            private set
            {
                // Raising only on a real change avoids redundant binding refreshes.
                if (value != _text)
                {
                    _text = value;
                    NotifyPropertyChanged(TEXT_PROPERTY);
                }
            }
        }

        public SetupProgressControl()
        {
            D.Func();
            InitializeComponent();

            DataContext = this;
            Update();
        }

        private void Update()
        {
            D.Func();
            int done = SetupModel.Instance.Done;
            int total = SetupModel.Instance.Total;

            Text = $"{StringModel.GetString("setup_text")} {done}/{total}";
            // Equal counts collapse the badge, so 5/5 or 0/0 hides it and 3/5 shows it.
            Visibility = done == total ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            SetupModel.Instance.TasksUpdated += OnSetupTasksUpdated;
        }

        private void OnSetupTasksUpdated()
        {
            Update();
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            // Detaching keeps SetupModel.Instance from calling Update on an unloaded control.
            SetupModel.Instance.TasksUpdated -= OnSetupTasksUpdated;
        }

        private void OnShowButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // SetupTasksControl reads this flag in its IsShowTasksChanged handler to decide its
            // own visibility.
            SetupModel.Instance.IsShowTasks = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged is object)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
