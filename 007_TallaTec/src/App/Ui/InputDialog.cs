/*
 * A modal prompt window that binds to itself. A caller can set Prompt before showing it and read
 * Text after ShowDialog returns true.
 */
using System.ComponentModel;
using System.Windows;

namespace App.Ui
{
    public sealed partial class InputDialog : Window, INotifyPropertyChanged
    {
        public string Prompt
        {
            get
            {
                return this.prompt;
            }

            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                this.prompt = value;
                this.RaisePropertyChanged("Prompt");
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
                this.RaisePropertyChanged("Text");
            }
        }

        public InputDialog()
        {
            this.InitializeComponent();
            base.DataContext = this;
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and makes that call return
        /// the value.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(true);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot lead to invoking null.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string prompt;

        private string text;
    }
}
