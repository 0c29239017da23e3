using System.Windows;
using TallaTec.Clouds.GDrive;
using TallaTec.Strings;

namespace TallaTec.Windows.GDrive
{
    /// <summary>
    /// Asks where Google Drive keeps the database: in the root folder, where the user sees it, or
    /// in the app's hidden folder. Location is GDriveDriver's root_folder or app_folder.
    /// </summary>
    public partial class GDriveDialog : Window
    {
        public string Location { get; set; }

        public GDriveDialog()
        {
            InitializeComponent();
            _rootFolderButton.Content = StringModel.GetString("root_folder_option");
            _appFolderButton.Content = StringModel.GetString("app_folder_option");
            _okButton.Content = StringModel.GetString("ok_button");
            _cancelButton.Content = StringModel.GetString("cancel_button");
            Loaded += (sender, e) =>
            {
                _rootFolderButton.IsChecked = Location != GDriveDriver.APP_FOLDER_LOCATION;
                _appFolderButton.IsChecked = Location == GDriveDriver.APP_FOLDER_LOCATION;
            };
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Location = _appFolderButton.IsChecked == true ? GDriveDriver.APP_FOLDER_LOCATION : GDriveDriver.ROOT_FOLDER_LOCATION;
            DialogResult = true;
        }
    }
}
