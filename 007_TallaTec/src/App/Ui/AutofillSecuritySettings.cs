namespace App.Ui {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using TallaTec;
    
    
    /// <summary>
    /// SecuritySettingsControl
    /// </summary>
    public sealed class AutofillSecuritySettings : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private System.Collections.Generic.List<string> askPasswordOptions;

        private int timeoutIndex;
        
        private bool isUwp;
        
        private bool contentLoaded;

        private static readonly int[] timeouts = new int[] {
                -2,
                5,
                15,
                30,
                60,
                120,
                180,
                240,
                -1};
        
        public AutofillSecuritySettings() {
            Log.aty();
            this.DataContext = this;
            this.IsUwp = Browser.ccx();
            this.InitTimeouts();
            this.InitializeComponent();
        }
        
        public System.Collections.Generic.List<string> AskPassword {
            get {
                return this.askPasswordOptions;
            }
            private set {
                this.askPasswordOptions = value;
            }
        }
        
        public int TimeoutIndex {
            get {
                return this.timeoutIndex;
            }
            set {
                if ((this.timeoutIndex != value)) {
                    this.timeoutIndex = value;
                    if ((value >= 0)) {
                        TallaTec.Properties.Settings.Default.AskPassword = timeouts[value];
                        TallaTec.Properties.Settings.Default.Save();
                    }
                }
            }
        }
        
        public bool IsUwp {
            get {
                return this.isUwp;
            }
            private set {
                this.isUwp = value;
            }
        }
        
        public bool Hello {
            get {
                return (Browser.ccx() && (AppInfo.cic().erv() && TallaTec.Properties.Settings.Default.HelloForAutofill));
            }
            set {
                if (value) {
                    if ((HelloAuthenticator.bnf() == false)) {
                        System.Windows.MessageBox.Show(string.Format(StringTable.ano(-30524294), Localizer.btb(StringTable.ano(-30526816)), Localizer.btb(StringTable.ano(-30526789))), Localizer.btb(StringTable.ano(-30524465)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        return;
                    }
                    if ((AppInfo.cic().erv() == false)) {
                        this.ShowAboutWindow();
                        return;
                    }
                }
                TallaTec.Properties.Settings.Default.HelloForAutofill = value;
                TallaTec.Properties.Settings.Default.Save();
                AuthGate.eku();
            }
        }
        
        private void InitTimeouts() {
            Log.aty();
            this.AskPassword = new System.Collections.Generic.List<string>();
            this.AskPassword.Add(Localizer.btb(StringTable.ano(-30526828)));
            for (int i = 1; (i < (timeouts.Length - 1)); i++) {
                int timeout = timeouts[i];
                if ((timeout <= 60)) {
                    this.AskPassword.Add(string.Format(StringTable.ano(-30524261), timeout, Localizer.btb(StringTable.ano(-30526746))));
                }
                else {
                    this.AskPassword.Add(string.Format(StringTable.ano(-30524261), (timeout / 60), Localizer.btb(StringTable.ano(-30526725))));
                }
            }
            this.AskPassword.Add(Localizer.btb(StringTable.ano(-30526774)));
            this.timeoutIndex = System.Array.IndexOf<int>(timeouts, TallaTec.Properties.Settings.Default.AskPassword);
            if (((this.timeoutIndex < 0) 
                        || (this.timeoutIndex >= this.AskPassword.Count))) {
                this.timeoutIndex = 0;
            }
        }
        
        private void OnFirstLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            Browser.eqy(StringTable.ano(-30526758));
        }
        
        private void OnSecondLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            Browser.eqy(StringTable.ano(-30526853));
        }
        
        private void OnThirdLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            Browser.eqy(StringTable.ano(-30526574));
        }
        
        private void OnFourthLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            Browser.eqy(StringTable.ano(-30526681));
        }
        
        private void ShowAboutWindow() {
            Log.aty();
            AboutWindow window = new AboutWindow();
            window.Owner = System.Windows.Window.GetWindow(this);
            window.ShowDialog();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.ano(-30526619), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) 
            {
                case 1:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnFirstLinkClick);
                    return;
                case 2:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSecondLinkClick);
                    return;
                case 3:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnFourthLinkClick);
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
