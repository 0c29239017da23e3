/*
 * First page of sync setup: the user picks cloud sync or import, and Next is enabled after a
 * choice. The page pushes a title when created and pops it on either Next path. The cloud path
 * sets a password, sets the UiConfigureCloudSync flag, shows a message, resumes and closes the
 * host window; the import path navigates to ImportOptionsPage.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Properties;
using Page = System.Windows.Controls.Page;

namespace App.Ui
{
    public sealed partial class SyncSetupPage : Page, INotifyPropertyChanged
    {
        private bool isNextEnabled;

        public SyncSetupPage()
        {
            Log.Trace();

            InitializeComponent();

            // Next starts disabled, and Option_Checked enables it when any radio is checked.
            IsNextEnabled = false;
            DataContext = this;

            AccountContext.Instance().PushTitle(StringTable.Get(-30537327));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsNextEnabled
        {
            get { return isNextEnabled; }
            private set
            {
                // Notifies only on a real change, so setting the same value again raises nothing.
                if (isNextEnabled != value)
                {
                    isNextEnabled = value;
                    OnPropertyChanged(StringTable.Get(-30537945));
                }
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Trace();

            if (cloudRadio.IsChecked == true)
                SetupCloudSync();
            else if (importRadio.IsChecked == true) OpenImportOptions();
        }

        private void SetupCloudSync()
        {
            Log.Trace();

            // The title is popped before the password dialog opens, so it is gone even if that
            // dialog is cancelled.
            AccountContext.Instance().PopTitle();

            var dlg = new PasswordSetupWindow
            {
                Owner = Window.GetWindow(this),
                Title = Localizer.Translate(StringTable.Get(-30442047))
            };
            if (dlg.ShowDialog() == true)
            {
                // Runs only after the password dialog returns true; MainWindow.RunStartupChecks
                // later reads and clears the flag set here.
                CloudSettings.Instance().SetPassword(dlg.Password);
                Settings.Default.UiConfigureCloudSync = true;
                AppUnlock.Instance().Reconfigure();

                MessageBox.Show(
                    Localizer.Translate(StringTable.Get(-30442024)) + StringTable.Get(-30446648) +
                    Localizer.Translate(StringTable.Get(-30442179)),
                    StringTable.Get(-30529754), MessageBoxButton.OK, MessageBoxImage.Information);

                LicenseManager.Instance().Resume();
                // Closes whichever window hosts this page.
                Window.GetWindow(this).Close();
            }
        }

        private void OpenImportOptions()
        {
            Log.Trace();

            AccountContext.Instance().PopTitle();

            var navPage = new ImportOptionsPage();
            NavigationService.Navigate(navPage);
        }

        private void Option_Checked(object sender, RoutedEventArgs e)
        {
            IsNextEnabled = true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
