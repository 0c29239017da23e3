/*
 * Asks the user to confirm deleting the file bound as this control's DataContext. Only on OK does
 * it pass that file to the shared edit-card model's adapter for deletion. Cancel or closing the
 * box leaves the file untouched.
 */
using System.Windows;
using System.Windows.Controls;
using WPFCustomMessageBox;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for EditCardFile.xaml
    /// </summary>
    public partial class EditCardFile : UserControl
    {
        public EditCardFile()
        {
            InitializeComponent();
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var messageBoxResult = CustomMessageBox.ShowOKCancel(Strings.StringModel.GetString("delete_file_query"), "TallaTec", Strings.StringModel.GetString("delete_command"), Strings.StringModel.GetString("cancel_button"), MessageBoxImage.Exclamation);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                // If DataContext is not a FileAdapter, the as-cast yields null and that null is
                // what DeleteFile receives.
                TallaTec.Ui.Models.EditCardModel.Instance.Adapter.DeleteFile(DataContext as TallaTec.Ui.Models.EditCardModel.FileAdapter);
            }
        }
    }
}
