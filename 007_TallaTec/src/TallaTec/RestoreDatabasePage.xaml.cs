/*
 * The restore-from-cloud step of the first run: the user picks the cloud that holds the database,
 * signs in, and the database file is downloaded through SyncModel.RestoreFromCloud; the lock
 * window then asks for its password.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Clouds;
using TallaTec.Database;
using TallaTec.Models;

namespace TallaTec
{
    public partial class RestoreDatabasePage : Page
    {
        private static DatabaseModel DatabaseModel => DatabaseManager.MainDatabaseModel;

        public RestoreDatabasePage()
        {
            D.Func();
            InitializeComponent();

            var clouds = new List<KeyValuePair<string, string>>();
            for (var i = 0; i < CloudFactory.GetCloudCount(); i++)
            {
                var name = CloudFactory.GetCloudName(i);
                if (!CloudFactory.IsNoneCloud(name))
                {
                    clouds.Add(new KeyValuePair<string, string>(name, CloudFactory.GetCloudTitle(name)));
                }
            }
            _cloudComboBox.ItemsSource = clouds;
            _cloudComboBox.SelectedIndex = 0;

            DatabaseManager.MainDatabaseModelProxy.CloudStateUpdated += OnCloudStateUpdated;
            DatabaseManager.MainDatabaseModelProxy.SyncDatabaseCompleted += OnSyncDatabaseCompleted;
            DatabaseManager.MainDatabaseModelProxy.SyncDatabaseFailed += OnSyncDatabaseFailed;
        }

        private void OnRestoreButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            _restoreButton.IsEnabled = false;
            DatabaseModel.SetCloud((string) _cloudComboBox.SelectedValue);
            DatabaseModel.Cloud.Authenticate(Window.GetWindow(this));
        }

        private void OnCloudStateUpdated()
        {
            D.Func();
            var cloud = DatabaseModel.Cloud;
            _stateText.Text = cloud.StateText;
            if (cloud.CanSync)
            {
                DatabaseModel.RestoreFromCloud();
            }
            else if (!cloud.IsAuthenticating)
            {
                _restoreButton.IsEnabled = true;
            }
        }

        private void OnSyncDatabaseCompleted()
        {
            D.Func();
            if (DatabaseModel.DatabaseExists)
            {
                SetupModel.Instance.UndoAll();
                SetupModel.Instance.SetTaskDone(SetupModel.CLOUD_SYNC_TASK, true);
                WindowModel.Instance.Lock(false);
                Window.GetWindow(this)?.Close();
            }
        }

        private void OnSyncDatabaseFailed()
        {
            D.Func();
            _stateText.Text = DatabaseModel.SyncErrorText;
            _restoreButton.IsEnabled = true;
        }

        private void OnBackButtonClick(object sender, RoutedEventArgs e)
        {
            DatabaseModel.SetCloud(CloudFactory.NONE_NAME);
            NavigationService?.GoBack();
        }

        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            DatabaseManager.MainDatabaseModelProxy.CloudStateUpdated -= OnCloudStateUpdated;
            DatabaseManager.MainDatabaseModelProxy.SyncDatabaseCompleted -= OnSyncDatabaseCompleted;
            DatabaseManager.MainDatabaseModelProxy.SyncDatabaseFailed -= OnSyncDatabaseFailed;
        }
    }
}
