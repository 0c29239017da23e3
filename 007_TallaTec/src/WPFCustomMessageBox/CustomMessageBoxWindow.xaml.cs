using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace WPFCustomMessageBox
{
    /// <summary>
    /// The window of CustomMessageBox: a message, a system icon and the buttons of the chosen set,
    /// whose labels can be changed. Closing it any other way gives Cancel, or None when the set has
    /// no Cancel button.
    /// </summary>
    public partial class CustomMessageBoxWindow : Window
    {
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        public string OkButtonText { set => _okButton.Content = value; }
        public string CancelButtonText { set => _cancelButton.Content = value; }
        public string YesButtonText { set => _yesButton.Content = value; }
        public string NoButtonText { set => _noButton.Content = value; }
        public string ExtraButtonText { set => _extraButton.Content = value; }

        public CustomMessageBoxWindow(string message) : this(message, "", CustomMessageBoxButton.OK, MessageBoxImage.None) { }

        public CustomMessageBoxWindow(string message, string caption) : this(message, caption, CustomMessageBoxButton.OK, MessageBoxImage.None) { }

        public CustomMessageBoxWindow(string message, string caption, MessageBoxButton button)
            : this(message, caption, (CustomMessageBoxButton) button, MessageBoxImage.None) { }

        public CustomMessageBoxWindow(string message, string caption, MessageBoxButton button, MessageBoxImage image)
            : this(message, caption, (CustomMessageBoxButton) button, image) { }

        public CustomMessageBoxWindow(string message, string caption, CustomMessageBoxButton button, MessageBoxImage image)
        {
            InitializeComponent();
            Title = caption;
            _message.Text = message;
            _okButton.Content = "OK";
            _cancelButton.Content = "Cancel";
            _yesButton.Content = "Yes";
            _noButton.Content = "No";

            var hasOk = button == CustomMessageBoxButton.OK || button == CustomMessageBoxButton.OKCancel;
            var hasYesNo = button == CustomMessageBoxButton.YesNo || button == CustomMessageBoxButton.YesNoCancel ||
                           button == CustomMessageBoxButton.YesNoExtraCancel;
            var hasCancel = button == CustomMessageBoxButton.OKCancel || button == CustomMessageBoxButton.YesNoCancel ||
                            button == CustomMessageBoxButton.YesNoExtraCancel;
            _okButton.Visibility = hasOk ? Visibility.Visible : Visibility.Collapsed;
            _yesButton.Visibility = _noButton.Visibility = hasYesNo ? Visibility.Visible : Visibility.Collapsed;
            _extraButton.Visibility = button == CustomMessageBoxButton.YesNoExtraCancel ? Visibility.Visible : Visibility.Collapsed;
            _cancelButton.Visibility = hasCancel ? Visibility.Visible : Visibility.Collapsed;
            _cancelButton.IsCancel = hasCancel;
            (hasOk ? _okButton : _yesButton).IsDefault = true;
            if (hasCancel)
            {
                Result = MessageBoxResult.Cancel;
            }

            SetImage(image);
        }

        private void SetImage(MessageBoxImage image)
        {
            Icon icon;
            switch (image)
            {
                case MessageBoxImage.Error:
                    icon = SystemIcons.Error;
                    break;
                case MessageBoxImage.Information:
                    icon = SystemIcons.Information;
                    break;
                case MessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;
                case MessageBoxImage.Warning:
                    icon = SystemIcons.Warning;
                    break;
                default:
                    _image.Visibility = Visibility.Collapsed;
                    return;
            }
            _image.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private void Close(MessageBoxResult result)
        {
            Result = result;
            Close();
        }

        private void OnOkClick(object sender, RoutedEventArgs e) => Close(MessageBoxResult.OK);
        private void OnCancelClick(object sender, RoutedEventArgs e) => Close(MessageBoxResult.Cancel);
        private void OnYesClick(object sender, RoutedEventArgs e) => Close(MessageBoxResult.Yes);
        private void OnNoClick(object sender, RoutedEventArgs e) => Close(MessageBoxResult.No);
    }
}
