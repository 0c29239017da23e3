using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TallaTec.Clouds;
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Ui.Dialogs
{
    /// <summary>
    /// The program's one place to choose a database's cloud: the clouds of CloudFactory with their logos; choosing
    /// one sets it, starts its sign-in, and once signed in syncs the database, or, to restore a database that is not
    /// on this computer yet, downloads it from the cloud. The sign-in button signs in again after a refused sign-in.
    /// </summary>
    public partial class ConfigureCloudDialog : Window
    {
        public class CloudItem
        {
            public string Name { get; set; }
            public string Title { get; set; }
            public string Logo { get; set; }
        }

        private readonly DatabaseModel _databaseModel;
        private readonly bool _restoreDatabase;
        private bool _signingIn;

        public ConfigureCloudDialog(DatabaseModel databaseModel, bool restoreDatabase)
        {
            D.Func(databaseModel.Name, restoreDatabase);

            _databaseModel = databaseModel;
            _restoreDatabase = restoreDatabase;

            InitializeComponent();
            Title = databaseModel.DisplayName;
            _cloudPrompt.Text = StringModel.GetString("cloud_prompt");
            _okButton.Content = StringModel.GetString("ok_button");
            _cloudList.ItemsSource = Enumerable.Range(0, CloudFactory.GetCloudCount()).Select(i => new CloudItem
            {
                Name = CloudFactory.GetCloudName(i),
                Title = CloudFactory.GetCloudTitle(i),
                Logo = "pack://application:,,,/TallaTec;component" + CloudFactory.GetCloudLogo(i)
            }).ToList();
            _cloudList.SelectedItem = _cloudList.Items.Cast<CloudItem>().FirstOrDefault(c => c.Name == databaseModel.Cloud.Name);

            _databaseModel.CloudStateUpdated += OnCloudStateUpdated;
            _databaseModel.SyncDatabaseCompleted += ShowState;
            _databaseModel.SyncDatabaseFailed += ShowState;
            Closed += (sender, e) =>
            {
                _databaseModel.CloudStateUpdated -= OnCloudStateUpdated;
                _databaseModel.SyncDatabaseCompleted -= ShowState;
                _databaseModel.SyncDatabaseFailed -= ShowState;
            };
            ShowState();
        }

        private void ShowState()
        {
            var cloud = _databaseModel.Cloud;
            var hasError = _databaseModel.LastSyncError != 0;
            _stateText.Text = hasError ? _databaseModel.SyncErrorText : cloud.StateText;
            _stateText.Foreground = (Brush) new BrushConverter().ConvertFrom(hasError ? ColorUtils.Warning() : cloud.StateColor);
            _signInButton.Content = cloud.ReauthenticateButton;
            _signInButton.Visibility = CloudFactory.IsNoneCloud(cloud.Name) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void SignIn()
        {
            D.Func();

            _signingIn = true;
            var cloud = _databaseModel.Cloud;
            if (cloud.WasAuthenticated)
            {
                cloud.Reauthenticate(this);
            }
            else
            {
                cloud.Authenticate(this);
            }
            ShowState();
        }

        private void OnCloudStateUpdated()
        {
            D.Func();

            if (_signingIn && !_databaseModel.Cloud.IsAuthenticating)
            {
                _signingIn = false;
                if (_databaseModel.Cloud.CanSync)
                {
                    if (_restoreDatabase)
                    {
                        _databaseModel.RestoreFromCloud();
                    }
                    else
                    {
                        _databaseModel.SyncDatabase();
                    }
                }
            }
            ShowState();
        }

        private void OnCloudSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = _cloudList.SelectedItem as CloudItem;
            if (item == null || item.Name == _databaseModel.Cloud.Name)
            {
                return;
            }

            D.Func(item.Name);
            _databaseModel.SetCloud(item.Name);
            if (!CloudFactory.IsNoneCloud(item.Name))
            {
                SignIn();
            }
            ShowState();
        }

        private void OnSignInButtonClick(object sender, RoutedEventArgs e)
        {
            SignIn();
        }
    }
}
