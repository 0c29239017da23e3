namespace App.Ui {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.VisualBasic.Devices;
    
    
    public sealed class CredentialsDialog : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private string searchText;
        
        private string server;

        private string database;
        
        private string login;

        private string password;
        
        private System.Collections.Generic.List<LoginRecord> items;
        
        private bool saveEnabled;
        
        private bool contentLoaded;
        
        public CredentialsDialog() {
            Log.aty();
            this.Topmost = true;
            this.InitializeComponent();
            this.DataContext = this;
        }
        
        public string GetSearchText() {
            return this.searchText;
        }
        
        public void SetSearchText(string value) {
            this.searchText = value;
        }

        public string GetServer() {
            return this.server;
        }

        public void SetServer(string value) {
            this.server = value;
        }

        public string GetDatabase() {
            return this.database;
        }

        public void SetDatabase(string value) {
            this.database = value;
        }
        
        public string Login {
            get {
                return this.login;
            }
            set {
                this.login = value;
            }
        }
        
        public string Password {
            get {
                return this.password;
            }
            set {
                this.password = value;
            }
        }
        
        public System.Collections.Generic.List<LoginRecord> GetItems() {
            return this.items;
        }
        
        public void SetItems(System.Collections.Generic.List<LoginRecord> value) {
            this.items = value;
        }
        
        public string Query {
            get {
                string query = Localizer.btb(((this.GetItems().Count == 0) ? StringTable.ano(-30443185) : StringTable.ano(-30443149)));
                return query.Replace(StringTable.ano(-30525583), this.GetSearchText());
            }
        }
        
        public string CountLabel {
            get {
                return Localizer.btb(((this.GetItems().Count == 0) ? StringTable.ano(-30442819) : StringTable.ano(-30442839)));
            }
        }
        
        public bool SaveEnabled {
            get {
                return this.saveEnabled;
            }
            set {
                this.saveEnabled = value;
            }
        }
        
        private void OnClosed(object sender, System.EventArgs e) {
            Log.aty();
            if (this.SaveEnabled) {
                AppContext2.ceh().eri().arh(this.GetSearchText());
            }
        }
        
        private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            CredentialStore.arh(this.GetServer(), this.GetDatabase(), this.Login, this.Password, this.GetItems());
            this.Close();
        }

        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.ano(-30442865), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) 
            {
                case 1:
                    ((CredentialsDialog)(target)).Closed += new System.EventHandler(this.OnClosed);
                    return;
                case 2:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSaveClick);
                    return;
                case 3:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCancelClick);
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
