/*
 * Lets the user pick a sorting option from radio buttons whose Tag values are the sorting keys.
 * The caller may preset Sorting before showing the dialog, and on activation the matching button
 * is checked. Each checked button writes its Tag back to Sorting and enables OK, so Sorting holds
 * the choice when ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for SortingDialog.xaml
    /// </summary>
    public partial class SortingDialog : Window
    {
        public string Sorting
        {
            get;
            set;
        }

        public SortingDialog()
        {
            D.Func();
            InitializeComponent();
        }

        private void SetSorting()
        {
            D.Func();
            foreach (var child in _stackPanel.Children)
            {
                if (child is RadioButton radioButton)
                {
                    // If no Tag equals Sorting, nothing is checked here, so this step does not
                    // enable OK.
                    if (radioButton.Tag.ToString() == Sorting)
                    {
                        radioButton.IsChecked = true;
                    }
                }
            }
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            // Runs after the base call, once the window handle exists.
            this.HideMinimizeAndMaximizeButtons();
        }

        private void OnDialogActivated(object sender, System.EventArgs e)
        {
            D.Func();
            SetSorting();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // Setting DialogResult closes the window and makes ShowDialog return this value.
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            D.Func();
            if (sender is RadioButton radioButton)
            {
                Sorting = radioButton.Tag.ToString();
                _okButton.IsEnabled = true;
            }
        }
    }
}
