using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Ui.Dialogs
{
    /// <summary>
    /// The versions newer than the running one, with their features, and the way to download them. Opened by the
    /// user it checks the update feed first; after the check at startup it shows what that check found.
    /// </summary>
    public partial class CheckForUpdatesDialog : Window, INotifyPropertyChanged
    {
        private readonly bool _checkOnLoad;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsChecking => UpdateModel.Instance.IsChecking;

        public bool CanDownload => !IsChecking && UpdateModel.Instance.IsUpdateAvailable;

        public string VersionsText
        {
            get
            {
                if (IsChecking)
                {
                    return StringModel.GetString("checking_for_updates_message");
                }

                if (!UpdateModel.Instance.IsUpdateAvailable)
                {
                    return StringModel.GetString("no_updates_message");
                }

                var builder = new StringBuilder(StringModel.GetString("updates_available_message"));
                foreach (var version in UpdateModel.Instance.Versions)
                {
                    builder.Append($"\n\n{MiscUtils.GetAppName()} {version.Major}.{version.Minor}.{version.Build}");
                    foreach (var feature in version.Features)
                    {
                        builder.Append("\n◆ ").Append(feature);
                    }
                }
                return builder.ToString();
            }
        }

        public CheckForUpdatesDialog(bool checkOnLoad)
        {
            D.Func(checkOnLoad);
            _checkOnLoad = checkOnLoad;
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            UpdateModel.Instance.CheckForUpdatesCompleted += OnCheckForUpdatesCompleted;
            if (_checkOnLoad)
            {
                UpdateModel.Instance.CheckForUpdates(true);
                OnCheckForUpdatesCompleted();
            }
            ThemeUtils.OnWindowLoaded(this);
        }

        private void OnDialogClosing(object sender, CancelEventArgs e)
        {
            D.Func();
            UpdateModel.Instance.CheckForUpdatesCompleted -= OnCheckForUpdatesCompleted;
        }

        private void OnCheckForUpdatesCompleted()
        {
            D.Func();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        private void OnDownloadButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            MiscUtils.OpenUrl(UpdateModel.Instance.DownloadLink);
            Close();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            Close();
        }
    }
}
