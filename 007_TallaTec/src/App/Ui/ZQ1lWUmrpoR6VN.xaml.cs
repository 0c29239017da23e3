/*
 * Navigation page for one attachment group identified by its path. Next either lets the user pick
 * files for the group or goes straight to the import progress page, and Back returns to the
 * previous page.
 */
using System.Windows;

namespace App.Ui
{
    public sealed partial class AttachmentPage
    {
        private string groupPath;

        public AttachmentPage(string groupPath)
        {
            Log.Trace(groupPath);
            InitializeComponent();
            // The path is kept so NextButton_Click can fetch the group's model again.
            this.groupPath = groupPath;

            var group = AttachmentFactory.Instance().GetModel(groupPath);
            // The page binds to the group's RequiresFiles result alone.
            DataContext = group.RequiresFiles();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Trace();

            // Go back.
            NavigationService.GoBack();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Trace();

            var group = AttachmentFactory.Instance().GetModel(groupPath);
            if (group.RequiresFiles())
            {
                // The dialog's extension, multi-select setting and filter all come from the group;
                // the filter text combines the group path and extension.
                var attachmentDialog = new Microsoft.Win32.OpenFileDialog
                {
                    DefaultExt = group.GetFileExtension(),
                    Multiselect = group.AllowsMultipleFiles(),
                    Filter = string.Format(StringTable.Get(-30532307), groupPath, group.GetFileExtension())
                };

                // Only a true result navigates; cancelling stays on this page.
                switch (attachmentDialog.ShowDialog())
                {
                    case true:

                        var pickPage = new ImportProgressPage(groupPath, attachmentDialog.FileNames);
                        NavigationService.Navigate(pickPage);

                        break;
                }
            }
            else
            {
                // Groups that need no files move on with null instead of a file list.
                var pickPage = new ImportProgressPage(groupPath, null);
                NavigationService.Navigate(pickPage);
            }
        }
    }
}
