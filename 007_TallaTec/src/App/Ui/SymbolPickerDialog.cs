namespace App.Ui {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    
    
    /// <summary>
    /// SelectSymbolDialog
    /// </summary>
    public sealed class SymbolPickerDialog : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        private System.Collections.Generic.List<SymbolPickerDialog.SymbolTab> tabs;
        
        private string color;
        
        private string symbol;
        
        private SymbolPickerDialog.SymbolTab selectedTab;
        
        private bool contentLoaded;
        
        public SymbolPickerDialog(string symbol, string color) {
            Log.aty();
            this.Symbol = symbol;
            this.Color = color;
            this.InitializeComponent();
            this.LoadTabs();
            this.DataContext = this;
        }
        
        public System.Collections.Generic.List<SymbolPickerDialog.SymbolTab> Tabs {
            get {
                return this.tabs;
            }
            set {
                this.tabs = value;
            }
        }
        
        public string Color {
            get {
                return this.color;
            }
            set {
                this.color = value;
            }
        }
        
        public string Symbol {
            get {
                return this.symbol;
            }
            set {
                this.symbol = value;
            }
        }
        
        public SymbolPickerDialog.SymbolTab SelectedTab {
            get {
                return this.selectedTab;
            }
            set {
                this.selectedTab = value;
            }
        }
        
        protected override void OnSourceInitialized(System.EventArgs e) {
            Log.aty();
            base.OnSourceInitialized(e);
            WindowHelper.bdn(this);
            WindowPlacement.bwy(this, TallaTec.Properties.Settings.Default.SelectSymbolDialogPlacement2);
        }
        
        private void OnActivated(object sender, System.EventArgs e) {
            Log.aty();
        }
        
        private void LoadTabs() {
            Log.aty();
            this.Tabs = new System.Collections.Generic.List<SymbolPickerDialog.SymbolTab>();
            foreach (string group in SymbolCatalog.bfe().emm()) {
                SymbolPickerDialog.SymbolTab tab = new SymbolPickerDialog.SymbolTab();
                tab.Group = Localizer.btb((group + StringTable.ano(-30442690)));
                tab.Symbols = SymbolCatalog.bfe().emp(group);
                if (tab.Symbols.Contains(this.Symbol)) {
                    this.SelectedTab = tab;
                    tab.SelectedSymbol = this.Symbol;
                }
                else {
                    if ((tab.Symbols.Count != 0)) {
                        tab.SelectedSymbol = tab.Symbols[0];
                    }
                }
                this.Tabs.Add(tab);
            }
            if ((this.SelectedTab == null)) {
                this.SelectedTab = this.Tabs[0];
            }
        }
        
        private void Accept() {
            Log.aty();
            this.Symbol = this.SelectedTab.SelectedSymbol;
            this.DialogResult = true;
        }
        
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            Log.aty();
            this.Accept();
        }
        
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = false;
        }
        
        private void OnSymbolDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Log.aty();
            this.Accept();
        }
        
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            Log.aty();
            TallaTec.Properties.Settings.Default.SelectSymbolDialogPlacement2 = WindowPlacement.bwy(this);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.ano(-30442739), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) 
            {
                case 1:
                    ((SymbolPickerDialog)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
                    ((SymbolPickerDialog)(target)).Activated += new System.EventHandler(this.OnActivated);
                    return;
                case 3:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
                    return;
                case 4:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCancelClick);
                    return;
            }
            this.contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            if ((connectionId == 2)) {
                System.Windows.EventSetter eventSetter = new System.Windows.EventSetter();
                eventSetter.Event = System.Windows.Controls.Control.MouseDoubleClickEvent;
                eventSetter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.OnSymbolDoubleClick);
                ((System.Windows.Style)(target)).Setters.Add(eventSetter);
            }
        }
        
        public sealed class SymbolTab {
            
            private System.Collections.Generic.List<string> symbols;
            
            private string group;

            private string selectedSymbol;
            
            public SymbolTab() {
            }
            
            public string Group {
                get {
                    return this.group;
                }
                set {
                    this.group = value;
                }
            }
            
            public System.Collections.Generic.List<string> Symbols {
                get {
                    return this.symbols;
                }
                set {
                    this.symbols = value;
                }
            }
            
            public string SelectedSymbol {
                get {
                    return this.selectedSymbol;
                }
                set {
                    this.selectedSymbol = value;
                }
            }
        }
    }
}
