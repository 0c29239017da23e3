/*
 * Shows a progress bar during database sync, or an error text with a Resolve button when the last
 * sync failed or the cloud setup needs attention, and hides itself otherwise. Every sync, cloud
 * and setup event simply re-runs Update, which reads the current state from the singleton models
 * and the saved LastSyncError, so the control keeps no state of its own. Resolve routes first by
 * authentication and then by error code to the options dialog, a password mismatch dialog or a
 * retry prompt.
 */
using System.Windows;
using System.Windows.Controls;
using TallaTec.Strings;
using WPFCustomMessageBox;

namespace TallaTec
{
    public partial class SyncProgressControl : UserControl
    {
        public SyncProgressControl()
        {
            D.Func();

            InitializeComponent();

            DataContext = this;

            Update();
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();

            // Subscribing on Loaded and removing the same handlers on Unloaded keeps the
            // long-lived singletons from holding this control and updating it after it leaves the
            // tree; Loaded can fire again when the control is re-added.
            Models.SyncModel.Instance.SyncDatabaseStarted += OnSyncDatabaseStarted;
            Models.SyncModel.Instance.SyncDatabaseCompleted += OnSyncDatabaseCompleted;
            Models.SyncModel.Instance.SyncDatabaseFailed += OnSyncDatabaseFailed;
            Models.CloudModel.Instance.CloudChanged += OnCloudChanged;
            Models.CloudModel.Instance.CloudStateChanged += OnCloudStateChanged;
            Models.SetupModel.Instance.TasksUpdated += OnSetupTasksUpdated;
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            D.Func();

            Models.SyncModel.Instance.SyncDatabaseStarted -= OnSyncDatabaseStarted;
            Models.SyncModel.Instance.SyncDatabaseCompleted -= OnSyncDatabaseCompleted;
            Models.SyncModel.Instance.SyncDatabaseFailed -= OnSyncDatabaseFailed;
            Models.CloudModel.Instance.CloudChanged -= OnCloudChanged;
            Models.CloudModel.Instance.CloudStateChanged -= OnCloudStateChanged;
            Models.SetupModel.Instance.TasksUpdated -= OnSetupTasksUpdated;
        }

        void OnCloudStateChanged()
        {
            D.Func();

            Update();
        }

        private void OnCloudChanged()
        {
            D.Func();

            Update();
        }

        private void OnSyncDatabaseStarted()
        {
            D.Func();

            Update();
        }

        private void OnSyncDatabaseCompleted()
        {
            D.Func();

            Update();
        }

        private void OnSyncDatabaseFailed()
        {
            D.Func();

            Update();
        }

        private void OnSetupTasksUpdated()
        {
            D.Func();

            Update();
        }

        private void Update()
        {
            D.Func();

            // A running sync takes priority over any stored error.
            if (Models.SyncModel.Instance.IsSynchronizing)
            {
                _progressPanel.Visibility = Visibility.Visible;
                _errorPanel.Visibility = Visibility.Collapsed;
                Visibility = Visibility.Visible;
            }
            else
            {
                // Any nonzero LastSyncError counts as a failure; GetErrorText picks the text.
                if (Properties.Settings.Default.LastSyncError != 0)
                {
                    _errorTextBlock.Text = GetErrorText();
                    _progressPanel.Visibility = Visibility.Collapsed;
                    _errorPanel.Visibility = Visibility.Visible;
                    Visibility = Visibility.Visible;
                }
                else 
                {
                    // && binds tighter than ||, so this reads as (a cloud is set but not
                    // authenticated) or (the cloud is "none" but the cloud_sync_task setup task is
                    // done); both cases show the generic warning text.
                    if (Models.CloudModel.Instance.Cloud.Name != "none" &&
                        !Models.CloudModel.Instance.Cloud.IsAuthenticated() || Models.CloudModel.Instance.Cloud.Name == "none" && Models.SetupModel.Instance.IsTaskDone("cloud_sync_task"))
                    {
                        _errorTextBlock.Text = StringModel.GetString("warning_title");
                        _progressPanel.Visibility = Visibility.Collapsed;
                        _errorPanel.Visibility = Visibility.Visible;
                        Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Collapsed rather than Hidden, so the control takes no layout space.
                        Visibility = Visibility.Collapsed;
                    }
                } 
            }
        }

        string GetErrorText()
        {
            // Codes 2 and 3 get their own text; every other nonzero code falls through to the
            // generic error text.
            switch (Properties.Settings.Default.LastSyncError)
            {
                case 2:
                    return StringModel.GetString("authentication_error_state");
                case 3:
                    return StringModel.GetString("passwords_mismatch_error");
                default:
                    return StringModel.GetString("error_title");
            }
        }

        public void OnResolveButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            // Authentication is checked before the error code, so an unauthenticated cloud always
            // leads to the warning and the options dialog, whatever LastSyncError holds.
            if (!Models.CloudModel.Instance.Cloud.IsAuthenticated())
            {
                OnNotAuthentciated();
                return;
            }

            switch (Properties.Settings.Default.LastSyncError)
            {
                case 2:
                    OnAuthenticationError();
                    return;
                case 3:
                    OnPasswordsMismatchError();
                    return;
                default:
                    OnUnknownError();
                    return;
            }
        }

        void OnNotAuthentciated()
        {
            D.Func();

            MessageBox.Show(StringModel.GetString("not_synchronizing_warning"), "TallaTec", MessageBoxButton.OK, MessageBoxImage.Warning);
            ShowOptions();
        }

        void OnPasswordsMismatchError()
        {
            D.Func();

            var dlg = new PasswordsMismatchDialog { Owner = Window.GetWindow(this) };

            dlg.ShowDialog();
        }

        void OnAuthenticationError()
        {
            D.Func();

            ShowOptions();
        }

        void OnUnknownError()
        {
            D.Func();

            // Yes, labelled with the OK text, retries the sync. No, labelled repair, sets the
            // cloud to "none", shows an explanation and opens options. Cancel or closing the box
            // does nothing.
            var result = CustomMessageBox.ShowYesNoCancel(StringModel.GetString("sync_error_query"), "TallaTec",
                StringModel.GetString("ok_button"),
                StringModel.GetString("repair_button"),
 		StringModel.GetString("cancel_button"),
                MessageBoxImage.Question);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    Models.SyncModel.Instance.SyncDatabase();
                    break;
                case MessageBoxResult.No:
                    Models.CloudModel.Instance.SetCloud("none");
                    MessageBox.Show(StringModel.GetString("reconfigure_cloud_sync_message"), "TallaTec",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    ShowOptions();
                    break;
            }
        }

        /// <summary>
        /// Opens options modally, owned by the window hosting this control, so that window is
        /// blocked until the dialog closes.
        /// </summary>
        void ShowOptions()
        {
            D.Func();

            var dlg = new OptionsDialog(0) { Owner = Window.GetWindow(this) };

            dlg.ShowDialog();
        }
    }
}
