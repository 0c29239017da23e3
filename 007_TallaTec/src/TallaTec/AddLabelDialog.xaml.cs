/*
 * A modal window that collects a new label's name, pin flag, color and icon path, using itself as
 * data context so the XAML binds straight to these properties. The color is picked in a
 * SelectColorDialog owned by this window. Accepting a color switches the icon to the filled image
 * and stores the color, and both setters raise change notifications. OK and Cancel set
 * DialogResult, which closes the window and hands the caller true or false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Strings;

namespace TallaTec
{
    public partial class AddLabelDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public string LabelName { get; set; }

        public bool IsPinToTop { get; set; }

        /// <summary>
        /// Starting color, shown until the user picks one; it is also passed to the color dialog as
        /// its initial value.
        /// </summary>
        private string _labelColor = "0xff00acc1";
        public string LabelColor
        {
            get => _labelColor;
            set
            {
                _labelColor = value;
                NotifyPropertyChanged(LABEL_COLOR_PROPERTY);
            }
        }

        private string _iconSource = "/Images/label.png";
        public string IconSource
        {
            get => _iconSource;
            set
            {
                _iconSource = value;
                NotifyPropertyChanged(ICON_SOURCE_PROPERTY);
            }
        }

        public AddLabelDialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            // Runs here, after the base call, so the helper gets the window once its native handle
            // exists.
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        private void OnLabelColorClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            var dlg = new SelectColorDialog { Color = LabelColor };
            dlg.Owner = Window.GetWindow(this);
            // ShowDialog returns bool?, so both null and false count as a cancel and leave the
            // color and icon unchanged.
            if (dlg.ShowDialog() == true)
            {
                IconSource = "/Images/label_fill.png";
                LabelColor = dlg.Color;                
            }

            // Marks the click handled so it does not bubble further up the element tree.
            e.Handled = true;
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return this value.
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These strings must match the bound property names exactly, or the controls will not
        /// refresh.
        /// </summary>
        public const string LABEL_COLOR_PROPERTY = "LabelColor";
        public const string ICON_SOURCE_PROPERTY = "IconSource";

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
