/*
 * Shows a progress bar while the current database syncs, or its sync error or warning with a Resolve button,
 * and hides itself otherwise. Every sync and cloud event of the current database, and a switch to another
 * database, simply re-runs Update, which reads the state from the DatabaseModel, so the control keeps no state
 * of its own. Resolving the error (the button, or the main window after unlocking) goes to ResolveErrorUtils.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Ui;

namespace TallaTec
{
    public partial class SyncProgressControl : UserControl
    {
        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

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
            // long-lived proxies from holding this control and updating it after it leaves the
            // tree; Loaded can fire again when the control is re-added.
            DS.DatabaseModelProxy.SyncDatabaseStarted += Update;
            DS.DatabaseModelProxy.SyncDatabaseCompleted += Update;
            DS.DatabaseModelProxy.SyncDatabaseFailed += Update;
            DS.DatabaseModelProxy.CloudUpdated += Update;
            DS.DatabaseModelProxy.CloudStateUpdated += Update;
            DatabaseManager.Instance.CurrentDatabaseUpdated += Update;
            Update();
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            D.Func();

            DS.DatabaseModelProxy.SyncDatabaseStarted -= Update;
            DS.DatabaseModelProxy.SyncDatabaseCompleted -= Update;
            DS.DatabaseModelProxy.SyncDatabaseFailed -= Update;
            DS.DatabaseModelProxy.CloudUpdated -= Update;
            DS.DatabaseModelProxy.CloudStateUpdated -= Update;
            DatabaseManager.Instance.CurrentDatabaseUpdated -= Update;
        }

        private void Update()
        {
            D.Func();

            var databaseModel = DS.DatabaseModel;

            // A running sync takes priority over any stored error.
            if (databaseModel.IsSyncing)
            {
                _progressPanel.Visibility = Visibility.Visible;
                _errorPanel.Visibility = Visibility.Collapsed;
                Visibility = Visibility.Visible;
            }
            else if (databaseModel.HasSyncError)
            {
                // A cloud that is not signed in or should be switched has no error code: the generic
                // warning text stands for it.
                _errorTextBlock.Text = databaseModel.LastSyncError != 0
                    ? databaseModel.SyncErrorText
                    : StringModel.GetString("warning_title");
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

        public void OnResolveButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            ResolveError();
        }

        /// <summary>
        /// Settles the current database's sync error or warning with the user, in dialogs owned by the window
        /// hosting this control.
        /// </summary>
        public void ResolveError()
        {
            D.Func();

            ResolveErrorUtils.ResolveError(Window.GetWindow(this), DS.DatabaseModel);
        }
    }
}
