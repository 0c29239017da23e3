/*
 * Shows autofill options for the card being edited by binding straight to the shared EditCardModel
 * adapter, so changes apply to that card without a separate accept step. The window's placement is
 * restored on open and saved on close.
 */
using System.Windows;
using TallaTec.Ui.Models;
using TallaTec.Properties;

namespace TallaTec
{
    public partial class SetAutofillDialog : Window
    {
        /// <summary>
        /// Read from the singleton each time, so the dialog binds to whichever adapter is current
        /// when it is created.
        /// </summary>
        EditCardModel.CardAdapter CardAdapter => EditCardModel.Instance.Adapter;

        public SetAutofillDialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = CardAdapter;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
            WindowPlacement.SetPlacement(this, Settings.Default.SetAutofillDialogPlacement);
        }

        void OnDialogActivated(object sender, System.EventArgs e)
        {
            D.Func();
        }

        void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            Close();
        }

        void OnDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            D.Func();
            Settings.Default.SetAutofillDialogPlacement = WindowPlacement.GetPlacement(this);
        }
    }
}
