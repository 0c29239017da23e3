/*
 * Asks for confirmation in a message box and, only when the answer is OK, removes the record bound
 * as this control's DataContext from the shared DataStore record collection.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public sealed partial class ConfirmActionControl : UserControl
    {
        public ConfirmActionControl()
        {
            this.InitializeComponent();
        }

        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            if (MessageBoxHelper.Show(Localizer.Translate(StringTable.Get(-30538656)), StringTable.Get(-30529754), Localizer.Translate(StringTable.Get(-30525742)), Localizer.Translate(StringTable.Get(-30525911)), MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                // The as cast yields null when DataContext is not an ItemRecord.
                DataStore.GetInstance().GetRecords().Remove(base.DataContext as DataStore.ItemRecord);
            }
        }
    }
}
