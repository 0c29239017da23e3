/*
 * A modal prompt dialog. It exposes Prompt and Text as plain properties, uses itself as the
 * binding source, and closes by setting DialogResult to true for OK or false for Cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for EditTextDialog.xaml
    /// </summary>
    public partial class EditTextDialog : Window
    {
        public EditTextDialog()
        {
            InitializeComponent();
            // With the window as DataContext, bindings resolve against its own Prompt and Text
            // properties.
            DataContext = this;
        }

        void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public string Prompt { get; set; }
        public string Text { get; set; }
    }
}
