using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Ui.Dialogs;
using TallaTec.Ui.Models;
using WPFCustomMessageBox;

namespace TallaTec.Ui.Options
{
    /// <summary>The databases tab: the main and the extra databases, to add, rename, delete and sync through a cloud.</summary>
    public partial class DatabasesControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<MDatabase> Databases => ManageDatabasesModel.Instance.Databases;

        private DatabaseModel SelectedDatabase => _listView.SelectedItem is MDatabase database
            ? DatabaseManager.Instance.GetDatabaseModel(database.Name)
            : null;

        public DatabasesControl()
        {
            D.Func();
            DataContext = this;
            InitializeComponent();
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            ManageDatabasesModel.Instance.DataUpdated += OnDataUpdated;
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            ManageDatabasesModel.Instance.DataUpdated -= OnDataUpdated;
        }

        private void OnDataUpdated()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Databases)));
        }

        /// <summary>Asks for a new database name; null if cancelled or not valid (then says so).</summary>
        private string EnterName(string name)
        {
            var owner = Window.GetWindow(this);
            var dialog = new EditTextDialog {Prompt = StringModel.GetString("database_name_prompt"), Text = name, Owner = owner};
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            if (ManageDatabasesModel.ValidateDatabaseName(dialog.Text) && !ManageDatabasesModel.DatabaseAlreadyExists(dialog.Text))
            {
                return dialog.Text;
            }

            CustomMessageBox.Show(owner, StringModel.GetString("invalid_database_name_error"), StringModel.GetString("error_title"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var name = EnterName("");
            if (name == null)
            {
                return;
            }

            var dialog = new SetPasswordDialog {Title = name, Owner = Window.GetWindow(this)};
            if (dialog.ShowDialog() == true)
            {
                DatabaseManager.Instance.CreateExtraDatabase(name, dialog.Password);
                ExtraPasswordUtils.SavePassword(name, dialog.Password);
            }
        }

        private void OnRenameButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var database = SelectedDatabase;
            if (database != null && !database.IsMainDatabase)
            {
                var name = EnterName(database.Name);
                if (name != null)
                {
                    database.RenameDatabase(name);
                }
            }
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var database = SelectedDatabase;
            if (database != null && !database.IsMainDatabase
                && CustomMessageBox.Show(Window.GetWindow(this), StringModel.GetString("delete_database_query"), database.DisplayName,
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                DatabaseManager.Instance.DeleteExtraDatabase(database.Name);
            }
        }

        private void OnConfigureCloudButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var database = SelectedDatabase;
            if (database != null)
            {
                new ConfigureCloudDialog(database, false) {Owner = Window.GetWindow(this)}.ShowDialog();
            }
        }
    }
}
