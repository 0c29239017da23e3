/*
 * Builds the text shown in the About window and handles its buttons. The constructor computes the
 * platform flags, then the version line, then the support mail link that embeds that version, then
 * the translator credits read from a bundled JSON resource, then the joined credits text. Only
 * after all of that does it make the window its own DataContext, so the XAML bindings read
 * finished values. Click handlers open links, store pages or modal child dialogs owned by this
 * window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using Newtonsoft.Json;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Ui.Dialogs
{
    public partial class AboutDialog
    {
        public string Version { get; private set; }

        public string SupportUrl { get; private set; }

        public string Translators { get; private set; }

        public string Legal { get; private set; }

        public bool IsUwp { get; private set; }

        public bool CanGoWindows10 { get; private set; }

        /// <summary>
        /// Credit lines, shown in this order; SetLegal joins them into one block.
        /// </summary>
        private static readonly string[] LEGAL =
        {
            "Portions of this app are modifications based on work created and shared by:",
            "The Noun Project, http://thenounproject.com",
            "Icons8, https://icons8.com",
            "DotNetZip Library, http://dotnetzip.codeplex.com",
            "Json.Net Library, http://json.codeplex.com",
            "Google APIs Client Library for .NET, http://code.google.com/p/google-api-dotnet-client",
            "DropNet Library, https://github.com/DropNet/DropNet",
            "Microsoft Graph SDK, https://github.com/microsoftgraph",
            "WebDavClient Library, https://github.com/skazantsev/WebDavClient",
            "Html Agility Pack, http://htmlagilitypack.codeplex.com",
            "SharpVectors Library, https://sharpvectors.codeplex.com",
            "WPFCustomMessageBox, https://github.com/evanwon/WPFCustomMessageBox",
            "Zxcvbn, https://github.com/dropbox/zxcvbn",
            "ListBox Drag Selection, http://www.codeproject.com/Articles/209560/ListBox-drag-selection",
            "WPFDarkTheme, https://github.com/AngryCarrot789/WPFDarkTheme",
            "All logos and trademarks are property of their respective owners."
        };

        /// <summary>
        /// SetVersion reads IsUwp to pick its suffix, and SetSupportUrl reads Version, so the
        /// flags, then the version, then the URL must be set in this order.
        /// </summary>
        public AboutDialog()
        {
            D.Func();
            InitializeComponent();
            IsUwp = MiscUtils.IsUwp();
            CanGoWindows10 = GoWindows10Model.CanGo();
            SetVersion();
            SetSupportUrl();
            SetTranslators();
            SetLegal();
            // Assigned last, once every bound property already holds its final value.
            DataContext = this;
        }

        /// <summary>
        /// Runs after the base call so the native window source exists before the minimize and
        /// maximize buttons are hidden.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        }

        private void SetVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Version = string.Format("{0} ({1}.{2}.{3}) {4}",
                MiscUtils.GetAppName(), version.Major, version.Minor, version.Build,
                StringModel.GetString(IsUwp ? "for_windows_10_text" : "for_windows_7_text"));
        }

        private void SetSupportUrl()
        {
            // Only the exact language code "ru" gets the Russian prompt; every other setting falls
            // back to English.
            var message = Settings.Default.CurrentLanguage == "ru" ?
                "Подробное описание на русском." : "Your detailed request in English.";

            // Subject and body are percent-escaped so spaces, parentheses and Cyrillic survive in
            // the mailto query; the subject is the fixed prefix followed by the whole Version
            // line.
            SupportUrl =
                string.Format("mailto:support@vault-app.example?subject={0}&body={1}",
                    Uri.EscapeDataString("TallaTec v" + Version), Uri.EscapeDataString(message));
        }

        private void SetTranslators()
        {
            var streamReader = new StreamReader(
                Application.GetResourceStream(new Uri("Resources/Translators.json", UriKind.Relative)).Stream,
                Encoding.UTF8);

            var json = streamReader.ReadToEnd();

            // Closing the reader also closes the resource stream it wraps.
            streamReader.Close();

            var builder = new StringBuilder();

            var translators = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>>(json);

            // Each language key becomes one line of the form "language: name, name, "; e.g.
            // {"de":["A","B"],"fr":["C"]} builds "de: A, B, " and "fr: C, " on separate lines.
            foreach (var language in translators.Keys)
            {
                builder.Append(language).Append(": ");
                foreach (var person in translators[language])
                {
                    builder.Append(person).Append(", ");
                }

                builder.AppendLine();
            }

            // TrimEnd only strips the separator and line break after the last language, so the
            // example ends "fr: C"; an empty JSON object gives an empty string.
            Translators = builder.ToString().TrimEnd(new[] { ',', ' ', '\r', '\n' });
        }

        private void SetLegal()
        {
            var builder = new StringBuilder();

            // A newline is added only between entries, so the text has no trailing line break.
            for (var i = 0; i < LEGAL.Length; i++)
            {
                builder.Append(LEGAL[i]);
                if (i != LEGAL.Length - 1)
                {
                    builder.Append("\n");
                }
            }

            Legal = builder.ToString();
        }

        /// <summary>
        /// Shared by the dialog's hyperlinks; errors from opening the link are caught and logged
        /// instead of escaping the handler.
        /// </summary>
        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                MiscUtils.OpenUrl(((Hyperlink)sender).NavigateUri.ToString());
            }
            catch (Exception ex)
            {
                D.Error(ex);
            }

            // Set whether or not opening succeeded, so the event stops routing here.
            e.Handled = true;
        }

        private void OnRateButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            RateAppModel.ReviewApp();
        }

        private void OnPrivacyButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var dialog = new PrivacyDialog { Owner = this };
            dialog.ShowDialog();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            Close();
        }

        private void OnAppStoreBadgeClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            MiscUtils.OpenUrl("https://itunes.apple.com/us/app/tallatec/id895062927?mt=8");
        }

        private void OnPlayStoreBadgeClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            MiscUtils.OpenUrl("http://play.google.com/store/apps/details?id=com.tallatec.free");
        }

        private void OnGoWindows10ButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            GoWindows10Model.Go();
        }

        private void OnShowLogButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var dialog = new LogDialog { Owner = this };
            dialog.ShowDialog();
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            ThemeUtils.OnWindowLoaded(this);
        }
    }
}
