using System;
using System.ComponentModel;
using System.Windows;
using TallaTec.Properties;

// ReSharper disable RedundantMemberAccessQualifier

namespace App.Ui
{
	/// <summary>
	/// Interaction logic for SetAutofillWindow.xaml
	/// </summary>
	public sealed partial class SetAutofillWindow : Window
	{
		public SetAutofillWindow()
		{
			Log.Enter();

			InitializeComponent();

			// This makes sense as DataContext is used everywhere in the Window
			DataContext = GetModel();
		}

		#region properties

		private AppContext.CardEditorModel GetModel()
		{
			return AppContext.GetInstance().GetEditor();
		}

		#endregion


		///<inheritdoc />
		protected override void OnSourceInitialized(EventArgs e)
		{
            Log.Enter();
			base.OnSourceInitialized(e);

			WindowHelper.SetIcon(this);
			WindowPlacement.Set(this, Settings.Default.SetAutofillDialogPlacement);
		}

		///<inheritdoc />
		private void Window_Activated(object sender, EventArgs e)
		{
            Log.Enter();
		}

		///<inheritdoc />
		private void Close_Click(object sender, RoutedEventArgs e)
		{
            Log.Enter();

			Close();
		}

		///<inheritdoc />
		private void Window_Closing(object sender, CancelEventArgs e)
		{
            Log.Enter();

			Settings.Default.SetAutofillDialogPlacement = WindowPlacement.Get(this);
		}
	}
}
