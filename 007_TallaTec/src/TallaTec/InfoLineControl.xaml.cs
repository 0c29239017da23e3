/*
 * Row control that re-raises its two inner buttons' clicks as plain events, so an owner can
 * subscribe per row without reaching into the template.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TallaTec
{
    /// <summary>
    /// Логика взаимодействия для InfoLineControl.xaml
    /// </summary>
    public partial class InfoLineControl : UserControl
    {
        public event EventHandler MainButtonClick;
        public event EventHandler ExtraButtonClick;

        public InfoLineControl()
        {
            InitializeComponent();
        }

        private void OnMainButtonClick(object sender, RoutedEventArgs e)
        {
            // Forwards the inner button, not this control, as sender, which lets handlers read
            // that button's Tag; nothing happens with no subscribers.
            MainButtonClick?.Invoke(sender, e);
        }

        private void OnExtraButtonClick(object sender, RoutedEventArgs e)
        {
            ExtraButtonClick?.Invoke(sender, e);
        }
    }
}
