/*
 * Lets the user pick a card colour by name from ColorModel's list and exposes the choice through
 * Color, which is two-way bound to the list's selected item. OK, or a double-click on an item,
 * closes with true and the current selection. Reset closes with true and a null Color. Placement
 * is restored on open and saved on close.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TallaTec.Models;
using TallaTec.Properties;

namespace TallaTec
{
    public partial class SelectColorDialog
    {
        public List<string> Colors { get; private set; }

        public string Color { get; set; }

        public string Symbol { get; set; }

        public SelectColorDialog()
        {
            InitializeComponent();

            // A new list built from ColorModel.Names, filled before DataContext is set.
            Colors = new List<string>(ColorModel.Names);

            DataContext = this;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            # pragma warning disable CS0618
            this.HideMinimizeAndMaximizeButtons();
            WindowPlacement.SetPlacement(this, Settings.Default.SelectColorDialogPlacement2);
            # pragma warning restore CS0618
        }

        private void OnDialogActivated(object sender, System.EventArgs e)
        {
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnResetButtonClick(object sender, RoutedEventArgs e)
        {
            // Callers tell a reset apart from a pick by the true result with a null Color.
            Color = null;

            DialogResult = true;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
        }

        private void OnDialogClosing(object sender, CancelEventArgs e)
        {
            # pragma warning disable CS0618
            Settings.Default.SelectColorDialogPlacement2 = WindowPlacement.GetPlacement(this);
            # pragma warning restore CS0618
        }
    }
}
