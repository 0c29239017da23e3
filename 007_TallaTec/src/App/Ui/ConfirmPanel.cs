/*
 * Shows a confirmation box and, on OK, deletes the entry bound as this panel's data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
	public sealed partial class ConfirmPanel : UserControl
	{
		public ConfirmPanel()
		{
			InitializeComponent();
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			if (MessageBoxHelper.Show(Localizer.Translate(StringTable.Get(-30538533)), StringTable.Get(-30529754), Localizer.Translate(StringTable.Get(-30525742)), Localizer.Translate(StringTable.Get(-30525911)), MessageBoxImage.Exclamation) == MessageBoxResult.OK)
			{
				// If the data context is not a DataStore.Entry, the as-cast passes null to Delete.
				DataStore.Instance().GetModel().Delete(base.DataContext as DataStore.Entry);
			}
		}
	}
}
