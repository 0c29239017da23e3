/*
 * Window that shows Prompt and, once loaded, runs the caller's Action on the UI thread; nothing in
 * this class closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Strings;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public String Prompt { get; set; }

        public Action Action { get; set; }

        public ProgressDialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            // A null Action is skipped and the window stays open.
            if (Action != null) Action();
        }
    }
}
