/*
 * A panel that shows when the compromised-password check last ran and offers a button that opens
 * CompromisedPasswordsDialog. While loaded, it listens to CompromisedPasswordsModel data updates,
 * which refresh LastCheckText. It also listens to current-label changes in LabelListModel, which
 * decide its visibility. It shows itself only when the current label id equals -13 and collapses
 * for any other label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Ui.Models;

namespace TallaTec
{
    public partial class CompromisedPasswordsControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public const string LAST_CHECK_TEXT_PROPERTY = "LastCheckText";

        public string LastCheckText
        {
            get
            {
                var time = CompromisedPasswordsModel.Instance.LastCheckTime;

                // A default time means no check has been recorded; otherwise the time is passed
                // through ToLocalTime and formatted with the short "g" pattern.
                if (time != default(DateTime))
                    return string.Format("{0} {1}", StringModel.GetString("last_check_completed_text"), time.ToLocalTime().ToString("g"));

                return StringModel.GetString("not_checked_text");
            }
        }

        public CompromisedPasswordsControl()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            CompromisedPasswordsModel.Instance.DataUpdated += OnDataUpdated;
            LabelListModel.Instance.CurrentLabelUpdated += OnLabelListCurrentLabelUpdated;
            // Called directly once so the visibility matches the current label at load time
            // instead of waiting for the next change event.
            OnLabelListCurrentLabelUpdated();
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            // Detaching here stops the model singletons from holding this control and calling it
            // after it is removed.
            CompromisedPasswordsModel.Instance.DataUpdated -= OnDataUpdated;
            LabelListModel.Instance.CurrentLabelUpdated -= OnLabelListCurrentLabelUpdated;
        }

        private void OnDataUpdated()
        {
            NotifyPropertyChanged(LAST_CHECK_TEXT_PROPERTY);
        }

        private void OnLabelListCurrentLabelUpdated()
        {
            D.Func();
            Visibility = (LabelListModel.Instance.CurrentLabelId == -13) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCheckPasswordsButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            CheckPasswords();
        }

        public void CheckPasswords()
        {
            D.Func();
            var dlg = new CompromisedPasswordsDialog();
            dlg.Owner = Window.GetWindow(this);
            // ShowDialog blocks until the dialog closes; setting Owner ties the dialog to the
            // window that hosts this control.
            dlg.ShowDialog();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
