using System.Windows;

namespace App.Ui
{
    public sealed partial class InputDialog : Window
    {
        public string Prompt
        {
            get
            {
                return this.prompt;
            }

            set
            {
                this.prompt = value;
            }
        }

        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
            }
        }

        public InputDialog()
        {
            this.InitializeComponent();
            base.DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(true);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(false);
        }

        private string prompt;

        private string text;
    }
}
