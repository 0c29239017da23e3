/*
 * Shows the chosen source's export instructions and, on Next, collects the exported files before
 * moving on to the conversion log page. The format is looked up again from the source name in each
 * method rather than being kept in a field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TallaTec.Imports;

namespace TallaTec
{
    public partial class ExportInstructionsPage : Page
    {
        public ExportInstructionsPage(String sourceName)
        {
            D.Func(sourceName);
            InitializeComponent();
            _sourceName = sourceName;
            ImportFormat format = ImportFormatFactory.Instance.GetFormat(sourceName);
            DataContext = format.ExportInstruction;
        }

        private void OnBackButtonClick(Object sender, RoutedEventArgs e)
        {
            D.Func();
            NavigationService.GoBack();
        }

        private void OnNextButtonClick(Object sender, RoutedEventArgs e)
        {
            D.Func();
            ImportFormat format = ImportFormatFactory.Instance.GetFormat(_sourceName);
            if (format.NeedsExportFiles)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = format.DefaultExt;
                dlg.Multiselect = format.Multiselect;
                // The filter shows the source name and extension and matches on that extension,
                // e.g. "Password Box export files (.csv)|*.csv".
                dlg.Filter = String.Format("{0} export files ({1})|*{1}", _sourceName, format.DefaultExt);
                // ShowDialog returns false or null on cancel, and in that case the user stays on
                // this page.
                if (dlg.ShowDialog() == true)
                {
                    ConversionLogPage page = new ConversionLogPage(_sourceName, dlg.FileNames);
                    NavigationService.Navigate(page);
                }
            }
            else
            {
                // Formats that need no export files get a null file list, which the log page never
                // iterates.
                ConversionLogPage page = new ConversionLogPage(_sourceName, null);
                NavigationService.Navigate(page);
            }
        }

        private readonly String _sourceName;
    }
}
