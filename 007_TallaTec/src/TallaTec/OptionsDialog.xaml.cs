/*
 * An options window with a tab control that opens on a tab chosen by the caller, using the tab
 * index constants below. On load it subscribes to cloud state changes, and under UWP it drops the
 * last tab. The tab selection is deferred through the Dispatcher. When the cloud reports an
 * authenticated state, the window comes to the front and a database sync starts. Closing
 * unsubscribes from the cloud event and saves the application settings.
 */
using TallaTec.Models;
using TallaTec.Support;
using System;
using System.ComponentModel;
using System.Windows;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window
    {
        public OptionsDialog(int initialTab = CLOUD_SYNC_TAB)
        {
            D.Func();
            _initialTab = initialTab;
            InitializeComponent();
        }

        void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            Close();
        }

        void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            CloudModel.Instance.CloudStateChanged += OnCloudStateChanged;

            if (MiscUtils.IsUwp())
            {
                // When MiscUtils.IsUwp is true, the last tab is removed before the initial tab is
                // selected.
                _tabControl.Items.RemoveAt(_tabControl.Items.Count - 1);
            }

            // Use Dispatcher to perform UI reload 
            Dispatcher.BeginInvoke((Action)(() =>
            {
                _tabControl.SelectedIndex = _initialTab;
            }));
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
        }

        void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        void OnDialogClosing(object sender, CancelEventArgs e)
        {
            D.Func();
            // Closing unsubscribes from the singleton's event so the closed window no longer
            // reacts to it, then saves the settings.
            CloudModel.Instance.CloudStateChanged -= OnCloudStateChanged;
            Properties.Settings.Default.Save();
        }

        public const int CLOUD_SYNC_TAB = 0;
        public const int SECURITY_TAB = 1;
        public const int PREFERENCES_TAB = 2;
        public const int APPEARANCE_TAB = 3;
        public const int AUTOFILL_TAB = 4;
        public const int AUTO_BACKUP_TAB = 5;

        void OnCloudStateChanged()
        {
            D.Func();
            // Only a change that leaves the cloud authenticated brings this window to the front
            // and starts a backoff sync.
            if (CloudModel.Instance.Cloud.IsAuthenticated())
            {
                Activate();
                SyncModel.Instance.SyncDatabaseWithBackoff();
            }
        }

        private int _initialTab;
    }
}
