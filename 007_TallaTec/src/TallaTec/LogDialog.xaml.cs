/*
 * Shows a snapshot of the application log with copy and close buttons, and keeps the window's
 * placement in settings between openings.
 */
using System.Windows;
using System.ComponentModel;
using TallaTec.Models;

namespace TallaTec
{
    /// <summary>
    /// Логика взаимодействия для LogDialog.xaml
    /// </summary>
    public partial class LogDialog : Window
    {
        public string Text { get; private set; }

        public LogDialog()
        {
            InitializeComponent();

            // Captured once, so log entries written later appear only after the dialog is
            // reopened.
            Text = LogModel.Instance.GetText();

            DataContext = this;
        }

        private void OnDialogClosing(object sender, CancelEventArgs e)
        {
            // Placement is captured during closing, while the window still exists, so the next
            // LogDialog can restore it.
            Properties.Settings.Default.LogDialogPlacement = WindowPlacement.GetPlacement(this);
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);

            this.HideMinimizeAndMaximizeButtons();

            // Restored here rather than in the constructor because the window's native source
            // exists by now.
            WindowPlacement.SetPlacement(this, Properties.Settings.Default.LogDialogPlacement);
        }

        private void OnDialogActivated(object sender, System.EventArgs e)
        {
        }

        private void OnCopyTextButtonClick(object sender, RoutedEventArgs e)
        {
            // Copies the same snapshot the dialog displays.
            Clipboard.SetText(Text);
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
