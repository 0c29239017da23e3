/*
 * Shows one of two stacked boxes, a masked PasswordBox or a plain TextBox, chosen by
 * IsShowPassword. Changing the property runs the static callback and then OnIsShowPasswordChanged,
 * which moves the value from the visible box into the other, clears the old one and puts the caret
 * at the end. Key events from either box are raised again with the control as sender, and focus
 * given to the control goes on to the visible box.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TallaTec.Support;

namespace TallaTec
{
    public partial class PasswordControl : UserControl
    {
        public static readonly DependencyProperty IsShowPasswordProperty = DependencyProperty.Register
            ("IsShowPassword", typeof(bool), typeof(PasswordControl),
                new UIPropertyMetadata(false, IsShowPasswordChangedCallBack));
        
        public bool IsShowPassword
        {
            get => (bool) GetValue(IsShowPasswordProperty);
            set => SetValue(IsShowPasswordProperty, value);
        }

        /// <summary>
        /// Picks the box by its actual visibility rather than by IsShowPassword, so it follows
        /// whatever SetLayout last applied.
        /// </summary>
        public ProtectedString Password => _textBox.Visibility == Visibility.Visible
            ? ProtectedString.FromString(_textBox.Text)
            : ProtectedString.FromSecureString(_passwordBox.SecurePassword);

        public string PlainPassword => _textBox.Visibility == Visibility.Visible ? _textBox.Text : _passwordBox.Password;

        public PasswordControl()
        {
            InitializeComponent();
            
            // The property callback does not run for the default value false, so the initial
            // layout is applied here.
            SetLayout();
        }

        public void Reset()
        {
            _textBox.Text = null;
            _passwordBox.Password = null;
        }

        public void SetLayout()
        {
            if (IsShowPassword)
            {
                _textBox.Visibility = Visibility.Visible;
                _passwordBox.Visibility = Visibility.Collapsed;
                FocusManager.SetFocusedElement(this, _textBox);
            }
            else
            {
                _passwordBox.Visibility = Visibility.Visible;
                _textBox.Visibility = Visibility.Collapsed;
                FocusManager.SetFocusedElement(this, _passwordBox);
            }
        }

        /// <summary>
        /// Writes only into the box that matches IsShowPassword; the other box keeps whatever it
        /// held.
        /// </summary>
        public void SetPassword(string password)
        {
            if (IsShowPassword)
                _textBox.Text = password;
            else
                _passwordBox.Password = password;
        }

        private void OnBoxKeyUp(object sender, KeyEventArgs e) => NotifyKeyEvent(OnKeyUp, e);

        private void OnBoxKeyDown(object sender, KeyEventArgs e) => NotifyKeyEvent(OnKeyDown, e);

        private static void IsShowPasswordChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PasswordControl passwordControl)
                passwordControl.OnIsShowPasswordChanged();
        }

        private void OnIsShowPasswordChanged()
        {
            D.Func();

            // Read before SetLayout, while the previously shown box is still visible; afterwards
            // Password would read the box that is about to receive the value.
            var password = Password?.GetString();

            SetLayout();

            if (IsShowPassword)
            {
                _textBox.Text = password;
                _passwordBox.Password = null;
                // Puts the caret after the last character, e.g. "abc" gives CaretIndex 3.
                if (!string.IsNullOrEmpty(password))
                    _textBox.CaretIndex = password.Length;
            }
            else
            {
                _passwordBox.Password = password;
                _textBox.Text = null;
                if (!string.IsNullOrEmpty(password))
                {
                    try
                    {
                        // PasswordBox has no public caret property, so a non-public Select is
                        // called by reflection with start equal to the length and length 0, which
                        // leaves the caret at the end; any failure is swallowed so the toggle
                        // still finishes.
                        var method = _passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
                        method?.Invoke(_passwordBox, new object[] { password.Length, 0 });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public event Action<object, KeyEventArgs> OnKeyUp;
        public event Action<object, KeyEventArgs> OnKeyDown;
        
        /// <summary>
        /// The sender is this control, not the inner box; with no subscribers nothing happens.
        /// </summary>
        private void NotifyKeyEvent(Action<object, KeyEventArgs> action, KeyEventArgs e) => action?.Invoke(this, e);
        
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            D.Func();

            // Typing must reach the box currently shown, not the container.
            Keyboard.Focus(IsShowPassword ? (IInputElement)_textBox : _passwordBox);
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            D.Func();

            // Only when the control itself holds keyboard focus is focus handed to the box whose
            // visibility changed.
            if (IsKeyboardFocused && sender is Control control)
                Keyboard.Focus(control);
        }
    }
}
