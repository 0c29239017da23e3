namespace App.Ui {
	public sealed class ChoiceDialog: System.Windows.Window, System.Windows.Markup.IComponentConnector {
		private string selectedTag;
		internal System.Windows.Controls.Button okButton;
		private bool contentLoaded;
		public ChoiceDialog () {
			Log.Trace(System.Array.Empty<object>());
			InitializeComponent();
		}
		public string SelectedTag () {
			return selectedTag;
		}
		private void SetSelectedTag (string tag) {
			selectedTag=tag;
		}
		protected override void OnSourceInitialized (System.EventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			base.OnSourceInitialized(e);
			WindowHelper.Prepare(this);
		}
		private void OnActivated (object sender, System.EventArgs e) {
			Log.Trace(System.Array.Empty<object>());
		}
		private void OnOkClick (object sender, System.Windows.RoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			if (SelectedTag()!=StringTable.Get(-30538140)&&System.Windows.MessageBox.Show(Localizer.GetText(StringTable.Get(-30538127)), StringTable.Get(-30529754), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)!=System.Windows.MessageBoxResult.Yes) {
				return;
			};
			DialogResult=true;
		}
		private void OnCancelClick (object sender, System.Windows.RoutedEventArgs e) {
			DialogResult=false;
		}
		private void OnOptionChecked (object sender, System.Windows.RoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			if (sender  is  System.Windows.Controls.RadioButton option) {
				SetSelectedTag(option.Tag.ToString());
				okButton.IsEnabled=true;
			};
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent () {
			if (contentLoaded) {
				return;
			};
			contentLoaded=true;
			System.Uri location= new System.Uri(StringTable.Get(-30538166), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, location);
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void System.Windows.Markup.IComponentConnector.Connect (int connectionId, object target) {
			switch (connectionId) {
			  case 1: ((ChoiceDialog) target).Activated+=new System.EventHandler(OnActivated);  break; 
			  case 2: ((System.Windows.Controls.RadioButton) target).Checked+=new System.Windows.RoutedEventHandler(OnOptionChecked);  break; 
			  case 3: ((System.Windows.Controls.RadioButton) target).Checked+=new System.Windows.RoutedEventHandler(OnOptionChecked);  break; 
			  case 4: ((System.Windows.Controls.RadioButton) target).Checked+=new System.Windows.RoutedEventHandler(OnOptionChecked);  break; 
			  case 5: okButton=(System.Windows.Controls.Button) target; 
				okButton.Click+=new System.Windows.RoutedEventHandler(OnOkClick);
				  break; 
			  case 6: ((System.Windows.Controls.Button) target).Click+=new System.Windows.RoutedEventHandler(OnCancelClick);  break; 
			  default: contentLoaded=true; 
				  break; 
			};
		}
	}
}
