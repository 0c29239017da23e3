/*
 * Settings editor that can pre-fill fields from a bundled JSON table of named profiles. Every
 * control edit is written straight into an AppSettings instance, and the window's state is then
 * recomputed. Pressing OK opens a modal prompt; confirming it runs a connection check on a
 * background task, and the result is marshalled back to the UI thread to either close the dialog
 * with success or report the error and re-enable OK. Three flags coordinate this flow: isShown,
 * isChecking and isCheckStarted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace App.Ui
{
    public sealed partial class SettingsWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public SettingsWindow()
        {
            Log.aty();
            Settings = new AppSettings();
            InitializeComponent();
            DataContext = this;
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        private AppSettings settings;

        public AppSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        private bool isOkEnabled;
        public bool IsOkEnabled
        {
            get
            {
                return isOkEnabled;
            }

            // Raises PropertyChanged only on a real change, so repeated UpdateState calls do not
            // spam bindings.
            private set
            {
                if (isOkEnabled != value)
                {
                    isOkEnabled = value;
                    OnPropertyChanged(StringTable.ano(-30538020));
                }
            }
        }

        #endregion

        #region Dialog actions

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.aty();

            LoadProfiles();
            LoadSettings();
            // isShown is set last on purpose. Selection changes raised while the controls are
            // being filled are then ignored by the handlers, so loading cannot write half-filled
            // controls back into Settings or apply a profile over stored values.
            UpdateState();

            isShown = true;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Log.aty();
            isShown = false;
        }

        private void LoadProfiles()
        {
            Log.aty();

            System.IO.StreamReader reader = new System.IO.StreamReader(Application.GetResourceStream(new Uri(StringTable.ano(-30454299), UriKind.Relative)).Stream, System.Text.Encoding.UTF8);
            string json = reader.ReadToEnd();
            reader.Close();
            // The JSON must be a flat object of string to string, with profile names as keys.
            profiles = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(json);  
            var names = System.Linq.Enumerable.ToList(profiles.Keys);
            names.Sort();
            var placeholder = StringTable.ano(-30495017) + Localizer.btb(StringTable.ano(-30454329)) + StringTable.ano(-30495192);
            // The placeholder sits at index 0 and is not a dictionary key, so selecting it means
            // "no profile" in both ApplySelectedProfile and SaveSettings.
            names.Insert(0, placeholder);
            profileComboBox.ItemsSource = names;
            profileComboBox.SelectedItem = placeholder;
        }
        private void ApplySelectedProfile()
        {
            Log.aty();
            if (profiles.ContainsKey((string)profileComboBox.SelectedItem))
            {
                // Choosing a profile forces the second authentication option.
                authComboBox.SelectedIndex = 1;

                // Drops the first 8 characters of the profile value and splits the rest at the
                // first slash. Example: for "ABCDEFGHowner/a/b", the owner becomes "owner" and the
                // repo becomes "a/b". With no slash the whole remainder is the owner and the repo
                // is empty. A value shorter than 8 characters throws.
                var address = profiles[(string)profileComboBox.SelectedItem].Substring(8);
                var slash = address.IndexOf('/');
                ownerTextBox.Text = slash != -1 ? address.Substring(0, slash) : address;
                extraTextBox.Text = string.Empty;
                repoTextBox.Text = slash != -1 ? address.Substring(slash + 1) : string.Empty;
            }
        }

        private void OnTextKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Not gated by isShown, because key presses can only happen once the window is loaded.
            SaveSettings();
            UpdateState();
        }

        private void OnProfileChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.aty();
            if(isShown)
            {
                ApplySelectedProfile();
                SaveSettings();
                UpdateState();
            }
        }

        private void OnAuthChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Log.aty();
            if (isShown)
            {
                SaveSettings();
                UpdateState();
            }
        }

        private void LoadSettings()
        {
            Log.aty();
            // A stored profile name is restored only if it is still a key in the loaded table;
            // otherwise the placeholder stays selected.
            if (!string.IsNullOrEmpty(Settings.bne()) && System.Linq.Enumerable.Contains(profiles.Keys, Settings.bne()))
            {
                profileComboBox.SelectedItem = Settings.bne();
            }
            // The two known stored strings map to indexes 0 and 1, and anything else gives -1,
            // which leaves no option selected. SaveSettings applies the reverse mapping and stores
            // null for -1.
            authComboBox.SelectedIndex = Settings.bmz() == StringTable.ano(-30454312) ? 0 : (Settings.bmz() == StringTable.ano(-30454491) ? 1 : -1);
            ownerTextBox.Text = Settings.bna();
            extraTextBox.Text = Settings.bnb();
            repoTextBox.Text = Settings.bnc();
            secretTextBox.Text = Settings.bnd();
            passwordField.SetPasswordText(Settings.Password);
        }

        private void SaveSettings()
        {
            // Stores an empty string rather than the placeholder text, so LoadSettings never tries
            // to reselect the placeholder.
            Settings.bne(profiles.ContainsKey((string)profileComboBox.SelectedItem) ? (string)profileComboBox.SelectedItem : string.Empty);
            Settings.bmz(authComboBox.SelectedIndex == 0 ? StringTable.ano(-30454312) : (authComboBox.SelectedIndex == 1 ? StringTable.ano(-30454491) : null));
            Settings.bna(ownerTextBox.Text);
            Settings.bnb(extraTextBox.Text);
            Settings.bnc(repoTextBox.Text);
            Settings.bnd(secretTextBox.Text);
            Settings.Password = passwordField.GetPasswordText();
        }

        

        private void UpdateState()
        {
            // OK stays disabled while a check is running, so a second check cannot start on top of
            // the first.
            IsOkEnabled = Settings.eny() && !isChecking;

            // A null URI from the settings means the current values cannot form an address, and
            // the status line then shows a localized message in red instead.
            Uri uri = Settings.eob(StringTable.ano(-30461657));
            if (uri != null)
            {
                statusText.Text = uri.ToString();
                statusText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            }
            else
            {
                statusText.Text = Localizer.btb(StringTable.ano(-30454479));
                statusText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
            }
        }
        #endregion

        private bool isShown;
        private PromptWindow promptWindow;
        private bool isChecking;
        private bool isCheckStarted;
        private System.Collections.Generic.Dictionary<string, string> profiles;

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Log.aty();

            SaveSettings();

            isChecking = true;
            isCheckStarted = false;
            UpdateState();
            promptWindow = new PromptWindow() { Prompt = Localizer.btb(StringTable.ano(-30454518)) };
            promptWindow.SetOkCallback(OnPromptOk);
            promptWindow.Owner = Window.GetWindow(this);
            // Blocks until the prompt closes. If OnPromptOk ran, the background check now owns the
            // reset of isChecking. If the prompt was dismissed without it, the state is restored
            // right here.
            promptWindow.ShowDialog();
            if (!isCheckStarted)
            {
                isChecking = false;
                UpdateState();
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            DialogResult = false;
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region Connection check

        void ClosePrompt()
        {
            Log.aty();

            // Nulling the field makes a second call a no-op. Closing the prompt also lets the
            // blocked ShowDialog in OnOkClick return.
            if (promptWindow != null)
            {
                promptWindow.Close();
                promptWindow = null;
            }
        }

        void CheckConnection()
        {
            Log.aty();

            SettingsExporter exporter = new SettingsExporter(Settings);

            // Runs on the background task, so it must not touch UI elements.
            bool succeeded = exporter.avb(out string error);

            // If the window has already closed, the result is dropped rather than being dispatched
            // to a dead dialog.
            if (isShown)
            {
                // Marshals back to the UI thread, because the result handlers close windows, show
                // message boxes and set DialogResult.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => {
                    if (succeeded)
                    {
                        OnCheckSucceeded();
                    }
                    else
                    {
                        OnCheckFailed(error);
                    }
                }));
            }
        }

        void OnPromptOk()
        {
            // Set before the task starts, so OnOkClick sees it once ShowDialog returns and does
            // not reset isChecking while the check is still running.
            isCheckStarted = true;
            // LongRunning hints to the scheduler to use a dedicated thread, so a slow check does
            // not tie up a pool thread.
            System.Threading.Tasks.Task.Factory.StartNew(RunCheck, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        void RunCheck()
        {
            CheckConnection();
        }

        void OnCheckSucceeded()
        {
            Log.aty();

            ClosePrompt();
            MessageBox.Show(Localizer.btb(StringTable.ano(-30454432)), StringTable.ano(-30529754), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Closes this dialog with a positive result; this is valid because the window is
            // expected to be shown with ShowDialog.
            DialogResult = true;
        }

        void OnCheckFailed(string message)
        {
            Log.aty();

            ClosePrompt();
            MessageBox.Show(message, Localizer.btb(StringTable.ano(-30524465)), MessageBoxButton.OK, MessageBoxImage.Hand);
            // Clearing isChecking and then calling UpdateState re-enables OK, so the user can
            // correct the values and try again.
            isChecking = false;
            UpdateState();
        }

        #endregion
    }
}
