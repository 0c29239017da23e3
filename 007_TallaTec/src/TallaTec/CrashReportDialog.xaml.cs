/*
 * Shows a crash dialog for one exception and builds a plain-text report from the app version, OS
 * version, current thread's culture language and the exception's full text. Sending copies that
 * report to the clipboard, then opens a mail link whose body asks the user to paste it, and closes
 * the dialog.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using TallaTec.Support;

namespace TallaTec {
    public partial class CrashReportDialog : Window {

        private readonly Exception _ex;

        public string ErrorText {
            get { 
                var version = Assembly.GetExecutingAssembly().GetName().Version;

                StringBuilder builder = new StringBuilder();
                builder.Append(string.Format("App version: {0}.{1}.{2}\n", version.Major, version.Minor, version.Build));
                builder.Append(string.Format("OS version: {0}\n", MiscUtils.GetOSVersion()));
                // Gives the two-letter culture code uppercased, so "en" becomes "EN".
                builder.Append(string.Format("Language: {0}\n", Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper()));

                builder.Append(string.Format("\n{0}", _ex.ToString()));

                return builder.ToString(); 
            }
        }

        public CrashReportDialog(Exception ex) {
            D.Func();
            _ex = ex;

            InitializeComponent();
            // Lets XAML bindings read ErrorText from this window.
            DataContext = this;
        }

        private void CopyErrorTextToClipboard() {
            D.Func();
            try {
                Clipboard.Clear();
                Clipboard.SetText(ErrorText);
            } catch (Exception ex) {
                D.Error(ex);
            }
        }

        private void OnSendButtonClick(object sender, RoutedEventArgs e) {
            D.Func();
            CopyErrorTextToClipboard();

            try {
                StringBuilder builder = new StringBuilder("mailto:support@vaultapp.example?subject=");
                builder.Append(Uri.EscapeUriString("TallaTec Crash Report")).Append("&body=");
                builder.Append(Uri.EscapeUriString("Paste error text here:\n\n"));
                builder.Append(Uri.EscapeUriString("How to reproduce: \n\n"));
                MiscUtils.OpenUrl(builder.ToString());
                // Reached only if opening the link did not throw, so on failure the dialog stays
                // open.
                Close();
            } catch (Exception ex) {
                D.Error(ex);
            }

        }
    }
}
