/*
 * A modal window that starts, follows and cancels the compromised-password check run by
 * CompromisedPasswordsModel. IsChecking reads the model's state directly, so the dialog raises
 * IS_CHECKING_PROPERTY itself after starting a check and when a failed or completed event arrives.
 * Progress events are turned into a whole percentage for the bound progress display. The model
 * events are attached in Loaded and detached in Closing, so only an open dialog reacts to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec
{
    public partial class CompromisedPasswordsDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public const string IS_CHECKING_PROPERTY = "IsChecking";

        /// <summary>
        /// There is no backing field, so the value is read from the model on each binding read,
        /// which is why changes must be announced by hand.
        /// </summary>
        public bool IsChecking => CompromisedPasswordsModel.Instance.IsChecking;

        public const string PROGRESS_PROPERTY = "Progress";

        private long _progress;

        public long Progress
        {
            get => _progress;
            private set
            {
                // An equal value raises nothing, so repeated events that give the same percentage
                // do not refresh the bindings.
                if (value != _progress)
                {
                    _progress = value;
                    NotifyPropertyChanged(PROGRESS_PROPERTY);
                }
            }
        }

        public CompromisedPasswordsDialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            CompromisedPasswordsModel.Instance.CheckPasswordsProgress += OnCheckPasswordsProgress;
            CompromisedPasswordsModel.Instance.CheckPasswordsFailed += OnCheckPasswordsFailed;
            CompromisedPasswordsModel.Instance.CheckPasswordsCompleted += OnCheckPasswordsCompleted;
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        private void OnDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            D.Func();
            // Detached when the window closes; closing does not call CancelCheck, so a running
            // check continues without this dialog listening.
            CompromisedPasswordsModel.Instance.CheckPasswordsProgress -= OnCheckPasswordsProgress;
            CompromisedPasswordsModel.Instance.CheckPasswordsFailed -= OnCheckPasswordsFailed;
            CompromisedPasswordsModel.Instance.CheckPasswordsCompleted -= OnCheckPasswordsCompleted;
        }

        private void OnCheckPasswordsProgress(long currentCard, long totalCards)
        {
            // Multiplying before dividing keeps integer precision: 3 of 8 gives 300 / 8 = 37,
            // while 3 / 8 * 100 would give 0.
            Progress = currentCard * 100 / totalCards;
        }

        private void OnCheckPasswordsFailed(string error)
        {
            D.Func();
            // Resets the bar and re-reads IsChecking before the modal message box blocks, so the
            // UI already shows the idle state behind it.
            Progress = 0;
            NotifyPropertyChanged(IS_CHECKING_PROPERTY);
            MessageBox.Show(error, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void OnCheckPasswordsCompleted(long found)
        {
            D.Func();
            Progress = 0;
            NotifyPropertyChanged(IS_CHECKING_PROPERTY);
            // The count is appended to the localized text; for example, 4 results give the text
            // followed by " 4".
            MessageBox.Show(string.Format("{0} {1}", StringModel.GetString("compromised_passwords_found_text"), found), "TallaTec", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void OnCheckPasswordsButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            CompromisedPasswordsModel.Instance.CheckPasswords();
            // Raised right after the start call so the bindings pick up the model's new IsChecking
            // value.
            NotifyPropertyChanged(IS_CHECKING_PROPERTY);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // No property change is raised here, so the shown checking state changes only when a
            // later failed or completed event arrives.
            CompromisedPasswordsModel.Instance.CancelCheck();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            Close();
        }

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link opens through MiscUtils; any exception is caught and passed to D.Error,
                // and the event is marked handled in both cases.
                MiscUtils.OpenUrl(((Hyperlink) sender).NavigateUri.ToString());
            }
            catch (Exception ex)
            {
                D.Error(ex);
            }

            e.Handled = true;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
