using System.Windows;
using System.Windows.Input;
using TallaTec.Strings;

namespace TallaTec.Clouds.WebDAV
{
    /// <summary>
    /// Edits the settings of a WebDAV server; Test tries them on the server before they are kept.
    /// </summary>
    public partial class WebDavDialog : Window
    {
        public WebDavSettings Settings { get; set; }

        public WebDavDialog()
        {
            InitializeComponent();
            _userNameLabel.Text = StringModel.GetString("login_field");
            _passwordLabel.Text = StringModel.GetString("password_field");
            _okButton.Content = StringModel.GetString("ok_button");
            _cancelButton.Content = StringModel.GetString("cancel_button");
            Loaded += (sender, e) =>
            {
                var settings = Settings ?? new WebDavSettings();
                _protocolComboBox.SelectedIndex = settings.Protocol == "http" ? 1 : 0;
                _hostTextBox.Text = settings.Host;
                _portTextBox.Text = settings.Port;
                _pathTextBox.Text = settings.LocalPath;
                _userNameTextBox.Text = settings.UserName;
                _passwordBox.Password = settings.Password;
            };
        }

        private WebDavSettings GetSettings()
        {
            return new WebDavSettings(Settings)
            {
                Protocol = _protocolComboBox.SelectedIndex == 1 ? "http" : "https",
                Host = _hostTextBox.Text.Trim(),
                Port = _portTextBox.Text.Trim(),
                LocalPath = _pathTextBox.Text.Trim(),
                UserName = _userNameTextBox.Text.Trim(),
                Password = _passwordBox.Password
            };
        }

        private void OnTestButtonClick(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var succeeded = new WebDavDriver(GetSettings()).Test(out var error);
            Mouse.OverrideCursor = null;
            MessageBox.Show(this, succeeded ? "OK" : error, Title, MessageBoxButton.OK,
                succeeded ? MessageBoxImage.Information : MessageBoxImage.Error);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Settings = GetSettings();
            DialogResult = true;
        }
    }
}
