/*
 * Shows earlier values as radio buttons bound to this window, which is its own DataContext. The
 * user can copy the checked value to the clipboard, or confirm a Yes/No prompt to empty the list.
 * The setters raise PropertyChanged so the XAML bindings for the list and for the Clear and Copy
 * buttons refresh. Clearing only records the request in ShouldClear and leaves the stored history
 * alone; the flag stays readable after the dialog closes. Window placement is restored when the
 * native window is created and saved as the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;

namespace TallaTec
{
    public partial class HistoryDialog : Window, INotifyPropertyChanged
    {
        #region Public properties

        public string Prompt { get; set; }

        /// <summary>
        /// Set only after the user confirms Clear; it stays false if the dialog closes any other
        /// way.
        /// </summary>
        public bool ShouldClear { get; private set; }

        #endregion

        #region Notifications

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region "Values" property

        public const string VALUES_PROPERTY = "Values";

        private List<string> _values;

        public List<string> Values
        {
            get => _values;
            set
            {
                // Compares by reference, so assigning the same list again, or changing its items
                // in place, raises no notification and the ItemsControl keeps showing the old
                // items.
                if (!ReferenceEquals(_values, value))
                {
                    _values = value;
                    NotifyPropertyChanged(VALUES_PROPERTY);
                }
            }
        }

        #endregion

        #region "IsClearEnabled" property

        public const string IS_CLEAR_ENABLED_PROPERTY = "IsClearEnabled";

        private bool _isClearEnabled;

        public bool IsClearEnabled
        {
            get => _isClearEnabled;
            private set
            {
                if (_isClearEnabled != value)
                {
                    _isClearEnabled = value;
                    NotifyPropertyChanged(IS_CLEAR_ENABLED_PROPERTY);
                }
            }
        }

        #endregion

        #region "IsCopyEnabled" property

        public const string IS_COPY_ENABLED_PROPERTY = "IsCopyEnabled";

        private bool _isCopyEnabled;

        public bool IsCopyEnabled
        {
            get => _isCopyEnabled;
            private set
            {
                if (_isCopyEnabled != value)
                {
                    _isCopyEnabled = value;
                    NotifyPropertyChanged(IS_COPY_ENABLED_PROPERTY);
                }
            }
        }

        #endregion

        #region Creation and initialization

        public HistoryDialog()
        {
            D.Func();
            InitializeComponent();
            // Written to the field without notifying; the binding still reads true because
            // DataContext is assigned afterwards. Copy starts disabled until a value is checked.
            _isClearEnabled = true;
            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            // OnSourceInitialized is the first point at which the window has a native handle; the
            // placement stored by OnDialogClosing is applied here.
            WindowPlacement.SetPlacement(this, Settings.Default.HistoryDialogPlacement);
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        private void OnDialogClosing(object sender, CancelEventArgs e)
        {
            D.Func();
            // Saved on every way out, including Copy, Close, Escape and the title-bar button,
            // since each of them raises Closing.
            Settings.Default.HistoryDialogPlacement = WindowPlacement.GetPlacement(this);
        }

        #endregion

        #region "Values" members

        private string _selectedValue;

        #endregion

        #region Button handling

        private void OnCopyButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            ClipboardModel.Instance.CopyToClipboard(_selectedValue, true);
            // Setting DialogResult on a window shown with ShowDialog closes it; false is returned
            // after a copy just as after Close.
            DialogResult = false;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            DialogResult = false;
        }

        private void OnClearButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // Only a Yes answer clears; No leaves the list and both flags unchanged.
            if (MessageBox.Show(
                    StringModel.GetString("clear_history_query"),
                    "TallaTec",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Null empties the ItemsControl, and disabling Clear stops the confirmation from
                // being offered again.
                Values = null;
                _selectedValue = null;
                IsCopyEnabled = false;
                ShouldClear = true;
                IsClearEnabled = false;
            }
        }

        private void OnValueSelected(object sender, RoutedEventArgs e)
        {
            D.Func();
            // The sender is the templated RadioButton, whose TextBlock content is bound to the
            // string item, so its Text is the chosen entry; the shared GroupName keeps only one
            // checked at a time.
            _selectedValue = ((TextBlock) ((RadioButton) sender).Content).Text;
            IsCopyEnabled = true;
        }

        #endregion
    }
}
