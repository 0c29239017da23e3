/*
 * Lets the user choose an export format with radio buttons and confirm it. The checked button's
 * tag becomes the public Ext value, and OK is enabled once a format is picked. A non-".xml" choice
 * asks for a Yes confirmation before the dialog closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;
using WPFCustomMessageBox;

namespace TallaTec.Ui.Dialogs
{
	public partial class ExportAsDialog : Window
	{
		/// <summary>
		/// Resolved once per process and shared by every instance; here it only supplies the
		/// confirmation box title.
		/// </summary>
		private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

		public string Ext { get; private set; }

		#region Initialization

		public ExportAsDialog()
		{
			D.Func(new object[0]);
			InitializeComponent();
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			D.Func(new object[0]);
			base.OnSourceInitialized(e);
			WindowExtensions.HideMinimizeAndMaximizeButtons(this);
		}

		#endregion

		#region Event hanlders

		private void OnOkButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func(new object[0]);
			// ".xml" closes without asking; any other extension closes only on Yes, and otherwise
			// the dialog stays open.
			if (Ext != ".xml"
			    && CustomMessageBox.Show(this, StringModel.GetString("confirm_export_query"),
			        DS.DatabaseModel.DisplayName,
			        MessageBoxButton.YesNo, MessageBoxImage.Question
			    ) != MessageBoxResult.Yes)
			{
				return;
			}

			var dialogResult = true;
			// On a modally shown window, setting DialogResult closes it and becomes ShowDialog's
			// return value.
			DialogResult = dialogResult;
		}

		private void OnHelpButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func(new object[0]);
			HelpModel.Instance.ShowHelp("windows_export");
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			var dialogResult = false;
			DialogResult = dialogResult;
		}

		private void OnRadioButtonChecked(object sender, RoutedEventArgs e)
		{
			D.Func(new object[0]);
			var radioButton = sender as RadioButton;
			if (radioButton != null)
			{
				// Ext takes the checked button's Tag text, for example ".xml".
				Ext = radioButton.Tag.ToString();
				_okButton.IsEnabled = true;
			}
		}

		private void OnDialogLoaded(object sender, RoutedEventArgs e)
		{
			D.Func(new object[0]);
			ThemeUtils.OnWindowLoaded(this);
		}

		#endregion
	}
}
