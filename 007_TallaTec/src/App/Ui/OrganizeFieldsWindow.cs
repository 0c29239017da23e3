namespace App.Ui {
	public sealed class OrganizeFieldsWindow: System.Windows.Window, System.Windows.Markup.IComponentConnector {
		internal System.Windows.Controls.ListView fieldListView;
		private bool contentLoaded;
		public OrganizeFieldsWindow () {
			Log.Trace(System.Array.Empty<object>());
			InitializeComponent();
			this.DataContext=GetModel();
		}
		private AppContext.CardEditorModel GetModel () {
			return AppContext.Instance().GetCardEditorModel();
		}
		private int GetSelectedIndex () {
			if (fieldListView!=null) {
				return fieldListView.SelectedIndex;
			};
			return -1;
		}
		protected override void OnSourceInitialized (System.EventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			base.OnSourceInitialized(e);
			WindowHelper.Prepare(this);
			WindowPlacement.Restore(this, TallaTec.Properties.Settings.Default.OrganizeFieldsDialogPlacement);
		}
		private void OnActivated (object sender, System.EventArgs e) {
			Log.Trace(System.Array.Empty<object>());
		}
		private void OnMoveUpExecuted (object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			int index=GetSelectedIndex();
			GetModel().MoveField(index, index-1);
			fieldListView.SelectedIndex=index-1;
		}
		private void OnMoveDownExecuted (object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			int index=GetSelectedIndex();
			GetModel().MoveField(index, index+1);
			fieldListView.SelectedIndex=index+1;
		}
		private void OnEditExecuted (object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			int index=GetSelectedIndex();
			FieldEditorDialog dialog= new FieldEditorDialog() { 
				Title=Localizer.GetText(StringTable.Get(-30447171)), 
				FieldName=GetModel().Fields[index].Name, 
				FieldType=GetModel().Fields[index].Type 
			};
			dialog.Owner=System.Windows.Window.GetWindow(this);
			if (dialog.ShowDialog()==true) {
				GetModel().Fields[index].Name=dialog.FieldName;
				GetModel().Fields[index].Type=dialog.FieldType;
			};
		}
		private void OnRemoveExecuted (object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			int index=GetSelectedIndex();
			if (MessageBoxHelper.Confirm(Localizer.GetText(StringTable.Get(-30447214)), StringTable.Get(-30529754), Localizer.GetText(StringTable.Get(-30525742)), Localizer.GetText(StringTable.Get(-30525911)), System.Windows.MessageBoxImage.Exclamation)==System.Windows.MessageBoxResult.OK) {
				GetModel().RemoveField(index);
				fieldListView.SelectedIndex=index<GetModel().Fields.Count ? index : GetModel().Fields.Count>0 ? GetModel().Fields.Count-1 : 0;
			};
		}
		private void OnAddExecuted (object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			FieldEditorDialog dialog= new FieldEditorDialog() { 
				Title=Localizer.GetText(StringTable.Get(-30447123)), 
				FieldType=StringTable.Get(-30536233) 
			};
			dialog.Owner=System.Windows.Window.GetWindow(this);
			if (dialog.ShowDialog()==true) {
				GetModel().AddField(dialog.FieldName, null, dialog.FieldType);
				fieldListView.SelectedIndex=GetModel().Fields.Count-1;
			};
		}
		private void CanMoveUp (object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			e.CanExecute=GetSelectedIndex()>0;
		}
		private void CanMoveDown (object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			e.CanExecute=GetSelectedIndex()>=0 && GetSelectedIndex()<GetModel().Fields.Count-1;
		}
		private void CanEdit (object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			e.CanExecute=GetSelectedIndex()>=0;
		}
		private void CanRemove (object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			e.CanExecute=GetSelectedIndex()>=0;
		}
		private void OnCloseClick (object sender, System.Windows.RoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			Close();
		}
		private void OnListDoubleClick (object sender, System.Windows.Input.MouseButtonEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			System.Windows.DependencyObject element= (System.Windows.DependencyObject) e.OriginalSource;
			for (;!(element  is  System.Windows.Controls.Control);) {
				element=System.Windows.Media.VisualTreeHelper.GetParent(element);
			};
			if (element  is  System.Windows.Controls.ListViewItem) {
				OnEditExecuted(sender, null);
			};
		}
		private void OnClosing (object sender, System.ComponentModel.CancelEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			TallaTec.Properties.Settings.Default.OrganizeFieldsDialogPlacement=WindowPlacement.Capture(this);
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent () {
			if (contentLoaded) {
				return;
			};
			contentLoaded=true;
			System.Uri location= new System.Uri(StringTable.Get(-30447165), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, location);
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect (int connectionId, object target) {
			switch (connectionId) {
			  case 1: ((OrganizeFieldsWindow) target).Closing+=new System.ComponentModel.CancelEventHandler(OnClosing); 
				((OrganizeFieldsWindow) target).Activated+=new System.EventHandler(OnActivated);  break; 
			  case 2: ((System.Windows.Input.CommandBinding) target).Executed+=new System.Windows.Input.ExecutedRoutedEventHandler(OnMoveUpExecuted); 
				((System.Windows.Input.CommandBinding) target).CanExecute+=new System.Windows.Input.CanExecuteRoutedEventHandler(CanMoveUp);  break; 
			  case 3: ((System.Windows.Input.CommandBinding) target).Executed+=new System.Windows.Input.ExecutedRoutedEventHandler(OnMoveDownExecuted); 
				((System.Windows.Input.CommandBinding) target).CanExecute+=new System.Windows.Input.CanExecuteRoutedEventHandler(CanMoveDown);  break; 
			  case 4: ((System.Windows.Input.CommandBinding) target).Executed+=new System.Windows.Input.ExecutedRoutedEventHandler(OnEditExecuted); 
				((System.Windows.Input.CommandBinding) target).CanExecute+=new System.Windows.Input.CanExecuteRoutedEventHandler(CanEdit);  break; 
			  case 5: ((System.Windows.Input.CommandBinding) target).Executed+=new System.Windows.Input.ExecutedRoutedEventHandler(OnRemoveExecuted); 
				((System.Windows.Input.CommandBinding) target).CanExecute+=new System.Windows.Input.CanExecuteRoutedEventHandler(CanRemove);  break; 
			  case 6: ((System.Windows.Input.CommandBinding) target).Executed+=new System.Windows.Input.ExecutedRoutedEventHandler(OnAddExecuted);  break; 
			  case 7: fieldListView=(System.Windows.Controls.ListView) target; 
				fieldListView.MouseDoubleClick+=new System.Windows.Input.MouseButtonEventHandler(OnListDoubleClick);
				  break; 
			  case 8: ((System.Windows.Controls.Button) target).Click+=new System.Windows.RoutedEventHandler(OnCloseClick);  break; 
			  default: contentLoaded=true; 
				  break; 
			};
		}
	}
}
