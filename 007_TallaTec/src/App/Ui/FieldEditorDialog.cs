namespace App.Ui {
	public sealed class FieldEditorDialog: System.Windows.Window, System.Windows.Markup.IComponentConnector {
		private string fieldName;
		private string fieldType;
		private System.Collections.Generic.List<string> types;
		internal System.Windows.Controls.TextBox nameTextBox;
		private bool contentLoaded;
		private static readonly string[] fieldTypes= new string[] { StringTable.Get(-30536233), StringTable.Get(-30536400), StringTable.Get(-30530181), StringTable.Get(-30530221), StringTable.Get(-30536265), StringTable.Get(-30529875), StringTable.Get(-30527382), StringTable.Get(-30530233), StringTable.Get(-30536334), StringTable.Get(-30529888), StringTable.Get(-30536196), StringTable.Get(-30536032), StringTable.Get(-30536063) };
		public FieldEditorDialog () {
			Log.Trace(System.Array.Empty<object>());
			InitTypes();
			InitializeComponent();
			this.DataContext=this;
		}
		public string FieldName {
			get {
				return fieldName;
			}
			set {
				fieldName=value;
			}
		}
		public string FieldType {
			get {
				return fieldType;
			}
			set {
				fieldType=value;
			}
		}
		public System.Collections.Generic.List<string> Types {
			get {
				return types;
			}
			private set {
				types=value;
			}
		}
		protected override void OnSourceInitialized (System.EventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			base.OnSourceInitialized(e);
			WindowHelper.Prepare(this);
		}
		private void OnActivated (object sender, System.EventArgs e) {
			Log.Trace(System.Array.Empty<object>());
		}
		private void InitTypes () {
			Log.Trace(System.Array.Empty<object>());
			Types=new System.Collections.Generic.List<string>(fieldTypes);
			FieldType=FieldType ?? StringTable.Get(-30536233);
		}
		private void OnOkClick (object sender, System.Windows.RoutedEventArgs e) {
			DialogResult=true;
		}
		private void OnCancelClick (object sender, System.Windows.RoutedEventArgs e) {
			DialogResult=false;
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent () {
			if (contentLoaded) {
				return;
			};
			contentLoaded=true;
			System.Uri location= new System.Uri(StringTable.Get(-30538053), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, location);
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect (int connectionId, object target) {
			switch (connectionId) {
			  case 1: ((FieldEditorDialog) target).Activated+=new System.EventHandler(OnActivated);  break; 
			  case 2: nameTextBox=(System.Windows.Controls.TextBox) target;  break; 
			  case 3: ((System.Windows.Controls.Button) target).Click+=new System.Windows.RoutedEventHandler(OnOkClick);  break; 
			  case 4: ((System.Windows.Controls.Button) target).Click+=new System.Windows.RoutedEventHandler(OnCancelClick);  break; 
			  default: contentLoaded=true;  break; 
			};
		}
	}
}
