/*
 * Backs the password generator options dialog, which binds to its own properties and restores and
 * saves application settings. The restore button only changes the in-memory settings, and every
 * close of the window then saves all settings, whichever button ended the dialog.
 */
using System.Windows;

namespace TallaTec
{
    public partial class PasswordOptionsDialog : Window
    {
        /// <summary>
        /// The localized prompt is followed by sample character pairs so the user can see which
        /// characters the option excludes.
        /// </summary>
        public string ExcludeSimilarCharactersPrompt => Strings.StringModel.GetString("exclude_similar_characters_prompt") + " 1-l-I, 0-O";

        public PasswordOptionsDialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
        }

        void OnDialogActivated(object sender, System.EventArgs e)
        {
            D.Func();
        }

        /// <summary>
        /// Runs on every close, so changes made by the restore button are saved too.
        /// </summary>
        void OnDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            D.Func();
            Properties.Settings.Default.Save();
        }

        void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            DialogResult = true;
        }

        void OnRestoreButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // The symbol and separator alphabets are both reset to the same character set.
            Properties.Settings.Default.ExcludeSimilarCharacters = false;
            Properties.Settings.Default.SymbolsAlphabet = "@#$&*-+!?%^._:'\\/{}[]=()<>";
            Properties.Settings.Default.SeparatorAlphabet = "@#$&*-+!?%^._:'\\/{}[]=()<>";
        }
    }
}
