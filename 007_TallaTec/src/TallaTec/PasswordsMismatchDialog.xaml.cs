/*
 * Asks how to settle a password mismatch with the cloud database and carries out the chosen action
 * through the DatabaseModel whose sync failed. OK stays disabled until a radio button is checked.
 * It then either overwrites the cloud database after a confirmation box, or changes the cloud
 * password after an EnterPasswordDialog. The dialog closes with true only if that step was not cancelled.
 */
using System.Windows;
using TallaTec.Database;
using TallaTec.Strings;
using WPFCustomMessageBox;

namespace TallaTec
{
    public partial class PasswordsMismatchDialog
    {
        public DatabaseModel DatabaseModel { get; set; }

        public PasswordsMismatchDialog()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            # pragma warning disable CS0618
            this.HideMinimizeAndMaximizeButtons();
            # pragma warning restore CS0618
        }

        private void OnDialogActivated(object sender, System.EventArgs e)
        {
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            var result = true;

            if (_overwriteCloudRadioButton.IsChecked == true)
            {
                result = OnOverwriteCloudDatabase();
            }
            else if (_setPcPasswordRadioButton.IsChecked == true)
            {
                result = OnSetPcPasswordToCloud();
            }

            // If the user backs out of the confirmation or the password prompt, the dialog stays
            // open so another choice can be made.
            if (result)
            {
                DialogResult = true;
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private bool OnOverwriteCloudDatabase()
        {
            if(CustomMessageBox.ShowOKCancel(
                   StringModel.GetString("delete_cloud_database_query"),
                   "TallaTec",
                   StringModel.GetString("delete_command"),
                   StringModel.GetString("cancel_button"),
                   MessageBoxImage.Question)
               == MessageBoxResult.OK)
            {
                DatabaseModel.OverwriteCloudDatabase();
                return true;
            }
            return false;
        }

        private bool OnSetPcPasswordToCloud()
        {
            var enterPasswordDialog = new EnterPasswordDialog
                                      {
                                          Owner = GetWindow(this),
                                          Prompt = StringModel.GetString("enter_cloud_password_prompt"),
                                          IsOwnPassword = false,
                                          DatabaseModel = DatabaseModel
                                      };

            var result = enterPasswordDialog.ShowDialog();
            if (result == true)
            {
                // The entered password reaches ChangeCloudPassword only on an OK result from the
                // prompt.
                DatabaseModel.ChangeCloudPassword(enterPasswordDialog.Password);
                return true;
            }
            return false;
        }

        private void OnRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Checking either button is enough, and a checked radio button cannot be cleared by
            // clicking, so OK stays enabled from then on.
            _okButton.IsEnabled = true;
        }
    }
}
