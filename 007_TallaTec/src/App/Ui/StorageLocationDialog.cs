namespace App.Ui {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using TallaTec;
    using SharpVectors.Converters;
    using SharpVectors.Renderers.Wpf;
    
    
    public sealed class StorageLocationDialog : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        
        private string location;
        
        private bool isNextEnabled;

        internal System.Windows.Controls.RadioButton firstLocationOption;

        internal System.Windows.Controls.RadioButton secondLocationOption;
        
        private bool contentLoaded;
        
        public StorageLocationDialog() {
            Log.aty();
            this.InitializeComponent();
            this.DataContext = this;
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public string Location {
            get {
                return this.location;
            }
            set {
                this.location = value;
            }
        }
        
        public bool IsNextEnabled {
            get {
                return this.isNextEnabled;
            }
            private set {
                if ((this.isNextEnabled != value)) {
                    this.isNextEnabled = value;
                    this.OnPropertyChanged(StringTable.ano(-30537945));
                }
            }
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            this.RestoreSelection();
        }
        
        private void RestoreSelection() {
            if ((this.Location == StringTable.ano(-30537925))) {
                this.firstLocationOption.IsChecked = true;
                this.isNextEnabled = true;
            }
            else {
                if ((this.Location == StringTable.ano(-30537971))) {
                    this.secondLocationOption.IsChecked = true;
                    this.isNextEnabled = true;
                }
            }
        }
        
        private void OnNextClick(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            if ((this.firstLocationOption.IsChecked == true)) {
                this.Location = StringTable.ano(-30537925);
            }
            else {
                this.Location = StringTable.ano(-30537971);
            }
            this.DialogResult = true;
        }
        
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            this.DialogResult = false;
        }
        
        private void OnLocationChecked(object sender, System.Windows.RoutedEventArgs e) {
            this.IsNextEnabled = true;
        }
        
        private void OnPropertyChanged(string propertyName) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.ano(-30537956), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) 
            {
                case 1:
                    ((StorageLocationDialog)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
                    return;
                case 2:
                    this.firstLocationOption = ((System.Windows.Controls.RadioButton)(target));
                    this.firstLocationOption.Checked += new System.Windows.RoutedEventHandler(this.OnLocationChecked);
                    return;
                case 3:
                    this.secondLocationOption = ((System.Windows.Controls.RadioButton)(target));
                    this.secondLocationOption.Checked += new System.Windows.RoutedEventHandler(this.OnLocationChecked);
                    return;
                case 4:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCancelClick);
                    return;
                case 5:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnNextClick);
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
