/*
 * First-run setup page offering three ways to obtain the main database: create one with a new
 * password, restore from a cloud, or restore from a local .db file. The constructor sets the main
 * database's cloud to none. Next stays disabled until a radio button is checked. Creating or
 * restoring from a file flags cloud sync setup in settings and calls SetupModel.Instance.UndoAll.
 * It then changes the lock state through WindowModel and closes the hosting window; cloud restore
 * continues on RestoreDatabasePage.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using TallaTec.Clouds;
using TallaTec.Database;
using TallaTec.Models;
using Microsoft.Win32;
using TallaTec.Strings;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for SetupDatabasePage.xaml
    /// </summary>
    public partial class SetupDatabasePage : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        public const String IS_NEXT_ENABLED_PROPERTY = "IsNextEnabled";
        private bool _isNextEnabled;

        public bool IsNextEnabled
        {
            get { return _isNextEnabled; }
            private set {
                if (_isNextEnabled != value) {
                    _isNextEnabled = value;
                    NotifyPropertyChanged(IS_NEXT_ENABLED_PROPERTY);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SetupDatabasePage()
        {
            D.Func();
            InitializeComponent();
            // The field is set directly, so no notification is raised before DataContext exists.
            _isNextEnabled = false;
            DataContext = this;
            DatabaseManager.MainDatabaseModel.SetCloud(CloudFactory.NONE_NAME);
        }

        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // Radio buttons are tested in this order; with none checked nothing happens.
            if (_createNewDatabaseRadioButton.IsChecked == true) CreateNewDatabase();
            else if (_restoreDatabaseFromCloudRadioButton.IsChecked == true) RestoreDatabaseFromCloud();
            else if (_restoreDatabaseFromFileRadioButton.IsChecked == true) RestoreDatabaseFromFile();
        }

        private void CreateNewDatabase()
        {
            D.Func();
            // The cloud is reset before the dialog opens, so it stays reset even if the user
            // cancels.
            DatabaseManager.MainDatabaseModel.Cloud.Reset();
            SetPasswordDialog dialog = new SetPasswordDialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.Title = StringModel.GetString("set_password_title");
            if (dialog.ShowDialog() == true) {
                DatabaseManager.MainDatabaseModel.CreateDatabase(dialog.Password);
                Properties.Settings.Default.UiConfigureCloudSync = true;
                SetupModel.Instance.UndoAll();
                MessageBox.Show(StringModel.GetString("new_database_created_message") + "\n\n" + StringModel.GetString("password_restore_warning"), "TallaTec", MessageBoxButton.OK, MessageBoxImage.Information);
                // Unlike the file restore path, which calls Lock(false), a newly created database
                // is unlocked here.
                WindowModel.Instance.Unlock();
                Window.GetWindow(this).Close();
            }
        }

        private void RestoreDatabaseFromCloud()
        {
            D.Func();
            DatabaseManager.MainDatabaseModel.Cloud.Reset();
            RestoreDatabasePage page = new RestoreDatabasePage();
            NavigationService.Navigate(page);
        }

        private void RestoreDatabaseFromFile()
        {
            D.Func();
            OpenFileDialog fd = new OpenFileDialog();
            fd.DefaultExt = ".db";
            fd.Filter = "TallaTec databases (.db)|*.db";
            if (fd.ShowDialog() == true) {
                // The file header is checked before asking for confirmation; a file that fails the
                // check only shows an error and changes nothing.
                if (DatabaseCipher.CheckFileMagic(fd.FileName)) {
                    if (MessageBox.Show(StringModel.GetString("confirm_restore_query"), "TallaTec", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK) {
                        DatabaseManager.MainDatabaseModel.RestoreDatabase(fd.FileName, false);
                        // Setup finishes only if the restore left a database in place; otherwise
                        // the page stays open for another try.
                        if (DatabaseManager.MainDatabaseModel.DatabaseExists) {
                            Properties.Settings.Default.UiConfigureCloudSync = true;
                            SetupModel.Instance.UndoAll();
                            WindowModel.Instance.Lock(false);
                            Window.GetWindow(this).Close();
                        }
                    }
                }
                else {
                    MessageBox.Show(StringModel.GetString("wrong_database_format_error"), StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        private void OnRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Shared handler for all three radio buttons; Next is never disabled again once any is
            // checked.
            IsNextEnabled = true;
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
