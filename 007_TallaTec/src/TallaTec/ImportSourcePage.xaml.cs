/*
 * Shows the import source names from the format factory in a list box. When Next is pressed with a
 * valid selection, it records the choice and navigates to an instructions page for that source.
 * The names are kept in a field because the list box only reports an index, which is mapped back
 * to a name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Controls;
using TallaTec.Imports;
using TallaTec.Support;

namespace TallaTec
{
    public partial class ImportSourcePage : Page
    {
        public ImportSourcePage()
        {
            D.Func();

            InitializeComponent();

            names = ImportFormatFactory.Instance.GetNames();

            DataContext = names;
        }

        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            var index = _sourceListBox.SelectedIndex;

            // With nothing selected, SelectedIndex is -1, so Next does nothing.
            if (index >= 0 && index < names.Count)
            {
                A.Track("import_data", "source", names[index]);

                var page = new ImportInstructionsPage(names[index]);

                NavigationService.Navigate(page);
            }
        }

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                MiscUtils.OpenUrl(((Hyperlink)sender).NavigateUri.ToString());
            }
            catch (Exception exception)
            {
                D.Error(exception);
            }

            // Marking the event handled stops the hyperlink from navigating the hosting frame; the
            // address is opened through MiscUtils instead, and a failure is caught so it does not
            // escape the handler.
            e.Handled = true;
        }

        private List<string> names;
    }
}
