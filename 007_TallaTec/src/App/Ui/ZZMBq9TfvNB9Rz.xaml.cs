/*
 * Dialog for choosing how the sync password is set. The existing account password can be reused
 * after a confirmation, or a separate password can be typed into a prompt and handed to
 * DataService. A declined confirmation or cancelled prompt keeps the dialog open.
 */
using System;
using System.Windows;

namespace App.Ui
{
    public sealed partial class PasswordChoiceDialog
    {
        public PasswordChoiceDialog()
        {
            Log.Trace();

            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.Trace();

            base.OnSourceInitialized(e);
            WindowHelper.ApplyDialogStyle(this);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            Log.Trace();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Trace();

            var result = true;
            // The second option reuses the account password and the first asks for a new one. If
            // neither radio is checked, the result stays true and the dialog closes with true.
            if (secondOptionRadio.IsChecked == true)
                result = ConfirmSamePassword();
            else if (firstOptionRadio.IsChecked == true) result = AskForPassword();


            if (result)
                DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private bool ConfirmSamePassword()
        {
            Log.Trace();

            if (MessageBoxHelper.Show(Localizer.Translate(StringTable.Get(-30446996)), StringTable.Get(-30529754),
                Localizer.Translate(StringTable.Get(-30525742)), Localizer.Translate(StringTable.Get(-30525911)), MessageBoxImage.Question) ==
                MessageBoxResult.OK)
            {
                // Applied only after OK on the confirmation.
                DataService.Instance().UseAccountPassword();
                return true;
            }
            return false;
        }

        private bool AskForPassword()
        {
            Log.Trace();

            var typePasswordDialog = new PasswordPromptWindow
            {
                Owner = Window.GetWindow(this),
                Prompt = Localizer.Translate(StringTable.Get(-30447026)),
                IsOwnPassword = false
            };
            // The typed password is passed on only when the prompt returns true.
            if (typePasswordDialog.ShowDialog() == true)
            {
                DataService.Instance().UseSyncPassword(typePasswordDialog.Password);
                return true;
            }

            return false;
        }

        private void Option_Checked(object sender, RoutedEventArgs e)
        {
            Log.Trace();

            // Checking any option turns the OK button on.
            okButton.IsEnabled = true;
        }
    }
}
