/*
 * Builds the text for an about window once, in the constructor, and exposes it as read-only
 * properties that the window's bindings read through DataContext. Each Init method fills one
 * property from the assembly version, the current language setting, or the static Contributors and
 * Licenses arrays. Most other methods react to UI events by opening links, the feedback form or a
 * further dialog, or by closing the window. The properties raise no change notifications, so every
 * value has to be set before DataContext is assigned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using TallaTec.Properties;

namespace App.Ui
{
    public sealed partial class AboutWindow3 : Window
    {
        /// <summary>
        /// Order matters: IsUwp is set before InitVersion, which reads it to pick the edition
        /// label, and InitVersion runs before InitSupportUrl, which embeds Version in the link.
        /// DataContext comes last because the private setters notify nothing, so bindings would
        /// keep any value they read before an Init call.
        /// </summary>
        public AboutWindow3()
        {
            Log.Trace();
            this.InitializeComponent();
            this.IsUwp = Browser.IsUwp();
            this.CanGoWindows10 = SystemInfo.IsWindows10Available();
            this.InitVersion();
            this.InitSupportUrl();
            this.InitPrivacyUrl();
            this.InitContributorNames();
            this.InitThirdPartyLicenses();
            base.DataContext = this;
        }

        /// <summary>
        /// Set once by InitVersion, then read by InitSupportUrl as well as by bindings.
        /// </summary>
        public string Version
        {
            get
            {
                return this.version;
            }

            private set
            {
                this.version = value;
            }
        }

        public string SupportUrl
        {
            get
            {
                return this.supportUrl;
            }

            private set
            {
                this.supportUrl = value;
            }
        }

        public string PrivacyUrl
        {
            get
            {
                return this.privacyUrl;
            }

            private set
            {
                this.privacyUrl = value;
            }
        }

        public string ContributorNames
        {
            get
            {
                return this.contributorNames;
            }

            private set
            {
                this.contributorNames = value;
            }
        }

        public string ThirdPartyLicenses
        {
            get
            {
                return this.thirdPartyLicenses;
            }

            private set
            {
                this.thirdPartyLicenses = value;
            }
        }

        /// <summary>
        /// Captured once from Browser.IsUwp; it selects the edition label and gates the trial
        /// suffix in InitVersion.
        /// </summary>
        public bool IsUwp
        {
            get
            {
                return this.isUwp;
            }

            private set
            {
                this.isUwp = value;
            }
        }

        /// <summary>
        /// Captured once from SystemInfo when the window is built and not refreshed while the
        /// window is open.
        /// </summary>
        public bool CanGoWindows10
        {
            get
            {
                return this.canGoWindows10;
            }

            private set
            {
                this.canGoWindows10 = value;
            }
        }

        /// <summary>
        /// The base call raises SourceInitialized once the native window source exists, and
        /// WindowHelper.Setup runs after that.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.Trace();
            base.OnSourceInitialized(e);
            WindowHelper.Setup(this);
        }

        /// <summary>
        /// Only traces activation and changes no state.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            Log.Trace();
        }

        /// <summary>
        /// Formats Major, Minor and Build of the executing assembly plus a translated label chosen
        /// by IsUwp; Revision is not passed. For version 3.2.1 on UWP, the format receives 3, 2, 1
        /// and the translated UWP label. A trial note is appended only when IsUwp and the trial
        /// check are both true, so non-UWP builds get no trial note.
        /// </summary>
        private void InitVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            this.Version = string.Format(StringTable.Get(-30530608), new object[]
            {
                version.Major,
                version.Minor,
                version.Build,
                Localizer.Translate(this.IsUwp ? StringTable.Get(-30530815) : StringTable.Get(-30530778))
            });
            if (this.IsUwp && AppInfo.GetInstance().IsTrial())
            {
                this.Version += string.Format(StringTable.Get(-30530789), Localizer.Translate(StringTable.Get(-30530714)));
            }
        }

        /// <summary>
        /// The current language setting is compared with one StringTable value to choose between
        /// two extra parameter strings. The prefixed version text and those parameters both go
        /// through Uri.EscapeDataString before they enter the URL format. Spaces, ampersands and
        /// similar characters become percent escapes, so a space becomes %20 and cannot break the
        /// query.
        /// </summary>
        private void InitSupportUrl()
        {
            string extraParams = Settings.Default.CurrentLanguage == StringTable.Get(-30530694) ? StringTable.Get(-30530387) : StringTable.Get(-30530747);
            this.SupportUrl = string.Format(StringTable.Get(-30530322), Uri.EscapeDataString(StringTable.Get(-30530518) + this.Version), Uri.EscapeDataString(extraParams));
        }

        /// <summary>
        /// Uses the same language test as InitSupportUrl to pick one of two fixed URLs, and every
        /// other language gets the second one.
        /// </summary>
        private void InitPrivacyUrl()
        {
            this.PrivacyUrl = ((Settings.Default.CurrentLanguage == StringTable.Get(-30530694)) ? StringTable.Get(-30530446) : StringTable.Get(-30530498));
        }

        /// <summary>
        /// Sorts a copy so the static Contributors array keeps its order for later windows. Sort
        /// uses the default string comparer, which is culture-sensitive. The separator goes after
        /// every name except the last: names C, A, B give A, separator, B, separator, C. An empty
        /// array yields an empty string.
        /// </summary>
        private void InitContributorNames()
        {
            List<string> names = new List<string>(AboutWindow3.Contributors);
            names.Sort();
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < names.Count; i++)
            {
                stringBuilder.Append(names[i]);
                if (i != names.Count - 1)
                {
                    stringBuilder.Append(StringTable.Get(-30530138));
                }
            }
            this.ContributorNames = stringBuilder.ToString();
        }

        /// <summary>
        /// Joins the license texts unsorted, in array order, with one '\n' between entries and none
        /// after the last, so three entries give two newlines.
        /// </summary>
        private void InitThirdPartyLicenses()
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < AboutWindow3.Licenses.Length; i++)
            {
                stringBuilder.Append(AboutWindow3.Licenses[i]);
                if (i != AboutWindow3.Licenses.Length - 1)
                {
                    stringBuilder.Append('\n');
                }
            }
            this.ThirdPartyLicenses = stringBuilder.ToString();
        }

        /// <summary>
        /// Opens the hyperlink's target through Browser.Open, and a failure is only logged. Handled
        /// is set in both cases so the event stops routing.
        /// </summary>
        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Browser.Open(((Hyperlink)sender).NavigateUri.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            e.Handled = true;
        }

        private void OnFeedbackClick(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            Feedback.Show();
        }

        /// <summary>
        /// Shows a modal ClosableWindow owned by the window that contains this one, and returns
        /// only after it is closed.
        /// </summary>
        private void OnMoreClick(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            new ClosableWindow
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            base.Close();
        }

        /// <summary>
        /// Opens a fixed address taken from StringTable in the browser.
        /// </summary>
        private void OnFirstLinkClick(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            Browser.Open(StringTable.Get(-30530127));
        }

        private void OnSecondLinkClick(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            Browser.Open(StringTable.Get(-30530062));
        }

        private void OnGoWindows10Click(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            SystemInfo.GoWindows10();
        }

        /// <summary>
        /// Filled from StringTable when the type is initialized, before any constructor runs. The
        /// order here does not affect display because InitContributorNames sorts a copy.
        /// </summary>
        private static readonly string[] Contributors = new string[]
        {
            StringTable.Get(-30529371), StringTable.Get(-30529408), StringTable.Get(-30529378), StringTable.Get(-30529341),
            StringTable.Get(-30529495), StringTable.Get(-30529533), StringTable.Get(-30529431), StringTable.Get(-30529458),
            StringTable.Get(-30529107), StringTable.Get(-30529139), StringTable.Get(-30529032), StringTable.Get(-30529070),
            StringTable.Get(-30529234), StringTable.Get(-30529264), StringTable.Get(-30529167), StringTable.Get(-30529205),
            StringTable.Get(-30528854), StringTable.Get(-30528887), StringTable.Get(-30528797), StringTable.Get(-30528828),
            StringTable.Get(-30528983), StringTable.Get(-30529016), StringTable.Get(-30528911), StringTable.Get(-30528948),
            StringTable.Get(-30528599), StringTable.Get(-30528638), StringTable.Get(-30528610), StringTable.Get(-30528515),
            StringTable.Get(-30528557), StringTable.Get(-30528724), StringTable.Get(-30528757), StringTable.Get(-30528664),
            StringTable.Get(-30528696), StringTable.Get(-30528350), StringTable.Get(-30528383), StringTable.Get(-30528353),
            StringTable.Get(-30528257), StringTable.Get(-30528295), StringTable.Get(-30528456), StringTable.Get(-30528485),
            StringTable.Get(-30528436), StringTable.Get(-30528085), StringTable.Get(-30528122), StringTable.Get(-30528028),
            StringTable.Get(-30528003), StringTable.Get(-30528040), StringTable.Get(-30528208), StringTable.Get(-30528242),
            StringTable.Get(-30528139), StringTable.Get(-30528173), StringTable.Get(-30527821), StringTable.Get(-30527860),
            StringTable.Get(-30527760), StringTable.Get(-30527789), StringTable.Get(-30527955), StringTable.Get(-30527995),
            StringTable.Get(-30527904), StringTable.Get(-30527876), StringTable.Get(-30527909), StringTable.Get(-30527598),
            StringTable.Get(-30527505), StringTable.Get(-30527539), StringTable.Get(-30527706)
        };

        /// <summary>
        /// Shown in exactly this order, since InitThirdPartyLicenses does not sort.
        /// </summary>
        private static readonly string[] Licenses = new string[]
        {
            StringTable.Get(-30527738), StringTable.Get(-30527656), StringTable.Get(-30531446), StringTable.Get(-30531348),
            StringTable.Get(-30531547), StringTable.Get(-30531561), StringTable.Get(-30531147), StringTable.Get(-30531089),
            StringTable.Get(-30531286), StringTable.Get(-30531213), StringTable.Get(-30530895), StringTable.Get(-30530834),
            StringTable.Get(-30531016), StringTable.Get(-30530968), StringTable.Get(-30530680)
        };

        /// <summary>
        /// Backing fields that only the private setters write, during construction.
        /// </summary>
        private string version;

        private string supportUrl;

        private string privacyUrl;

        private string contributorNames;

        private string thirdPartyLicenses;

        private bool isUwp;

        private bool canGoWindows10;
    }
}
