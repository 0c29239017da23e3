/*
 * Lists the import source names from the format factory and opens the instructions page for the
 * source the user picks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Imports;

namespace TallaTec
{
    public partial class SelectSourcePage : Page
    {
        public SelectSourcePage()
        {
            D.Func();
            InitializeComponent();
            names = ImportFormatFactory.Instance.GetNames();
            DataContext = names;
        }

        private void OnNextButtonClick(Object sender, RoutedEventArgs e)
        {
            D.Func();
            int selectedIndex = _sourceListBox.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, and in that case Next does nothing.
            if (selectedIndex >= 0 && selectedIndex < names.Count)
            {
                ExportInstructionsPage page = new ExportInstructionsPage(names[selectedIndex]);
                NavigationService.Navigate(page);
            }
        }

        private readonly List<String> names;
    }
}
