/*
 * Combines a masked password box and a plain text box into one input that shows exactly one of
 * them according to IsShowPassword. Toggling the property moves the current text from the visible
 * box to the other and clears the old one, so the text lives in one box at a time; Password and
 * GetPasswordText read whichever box is visible. Key events from the inner boxes go to handlers
 * registered through the add and remove methods, with this control as sender, and keyboard focus
 * given to the control is passed on to the visible box.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Ui
{
	public sealed partial class PasswordInput : UserControl
	{
        private Action<object, KeyEventArgs> keyUpHandlers = null;
        private Action<object, KeyEventArgs> keyDownHandlers = null;

        public PasswordInput()
		{
			this.InitializeComponent();
            // The change callback runs only when the value changes, so the initial false state
            // must be applied here to show the masked box.
            this.UpdatePasswordVisibility();
		}

		public static readonly DependencyProperty IsShowPasswordProperty = DependencyProperty.Register("IsShowPassword",
		typeof(bool), typeof(PasswordInput), new UIPropertyMetadata(false, 
		new PropertyChangedCallback(OnIsShowPasswordChanged)));

		public void AddKeyUpHandler(Action<object, KeyEventArgs> action)
		{
			keyUpHandlers = (Action<object, KeyEventArgs>)Delegate.Combine(keyUpHandlers, action);
		}

		public void RemoveKeyUpHandler(Action<object, KeyEventArgs> action)
		{
			keyUpHandlers = (Action<object, KeyEventArgs>)Delegate.Remove(keyUpHandlers, action);
		}

		public void AddKeyDownHandler(Action<object, KeyEventArgs> action)
		{
			keyDownHandlers = (Action<object, KeyEventArgs>)Delegate.Combine(keyDownHandlers, action);
		}

		public void RemoveKeyDownHandler(Action<object, KeyEventArgs> action)
		{
			keyDownHandlers = (Action<object, KeyEventArgs>)Delegate.Remove(keyDownHandlers, action);
		}

		public bool IsShowPassword
		{
			get => (bool)GetValue(IsShowPasswordProperty);
            set => SetValue(IsShowPasswordProperty, value);
        }

		/// <summary>
		/// Picks the source by actual visibility rather than by IsShowPassword.
		/// </summary>
		public SecurePassword Password
		{
			get
			{
				if (plainTextBox.Visibility != Visibility.Visible)
				{
					return SecurePassword.Create(passwordBox.SecurePassword);
				}
                return SecurePassword.Create(plainTextBox.Text);
			}
		}

        public string GetPasswordText()
        {
            if (plainTextBox.Visibility != Visibility.Visible)
            {
                return passwordBox.Password;
            }
            return plainTextBox.Text;
        }

        public void ClearPassword()
		{
			plainTextBox.Text = null;
			passwordBox.Password = null;
		}

        public void UpdatePasswordVisibility()
		{
			if (IsShowPassword)
			{
				plainTextBox.Visibility = Visibility.Visible;
				passwordBox.Visibility = Visibility.Hidden;
				FocusManager.SetFocusedElement(this, plainTextBox);
			}
			else
			{
				passwordBox.Visibility = Visibility.Visible;
				plainTextBox.Visibility = Visibility.Hidden;
				FocusManager.SetFocusedElement(this, passwordBox);
			}
		}

        /// <summary>
        /// Writes to the box chosen by IsShowPassword and leaves the other box untouched.
        /// </summary>
        public void SetPasswordText(string password)
		{
			if (IsShowPassword)
			{
				plainTextBox.Text = password;
			}
			else
			{
				passwordBox.Password = password;
			}
		}

		private void OnInputKeyUp(object sender, KeyEventArgs e)
		{
            RaiseKeyEvent(keyUpHandlers, e);
        }

        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            RaiseKeyEvent(keyDownHandlers, e);
        }

        private static void OnIsShowPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            var control = d as PasswordInput;
			control?.SwitchPasswordMode();
		}

		private void SwitchPasswordMode()
		{
			Log.Trace();
			// Must be read before UpdatePasswordVisibility: Password follows visibility, so after
			// the flip it would read the box that is about to receive the text, which an earlier
			// switch cleared.
			var password = Password != null ? Password.ToPlainText() : null;

            UpdatePasswordVisibility();

			if (IsShowPassword)
			{
				plainTextBox.Text = password;
				passwordBox.Password = null;
				if (!string.IsNullOrEmpty(password))
				{
					// Puts the caret after the last character, e.g. index 3 for "abc".
					plainTextBox.CaretIndex = password.Length;
				}
			}
			else
			{
				passwordBox.Password = password;
                plainTextBox.Text = null;
				if (!string.IsNullOrEmpty(password))
				{
					try
					{
						// PasswordBox offers no public caret position, so its non-public
						// Select(start, length) is found by reflection; Select(length, 0) leaves
						// an empty selection at the end. If the method is not found the
						// null-conditional skips the call, and any exception from the invoke is
						// swallowed so the switch still completes.
						var method = passwordBox.GetType().GetMethod("Select", 
                            BindingFlags.Instance | BindingFlags.NonPublic);
						method?.Invoke(passwordBox, new object[] { password.Length, 0 });
					}
					catch (Exception)
					{
						// ignored
					}
				}
			}
		}

        private void RaiseKeyEvent(Action<object, KeyEventArgs> action, KeyEventArgs e)
        {
            // The handler fields are null until something is added and again after the last one is
            // removed, hence the null-conditional.
            action?.Invoke(this, e);
        }

        private void OnGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            Log.Trace();
            // Sends focus that lands on the user control on to the inner box meant to be visible.
            var control = IsShowPassword ? (IInputElement)plainTextBox : passwordBox;
            Keyboard.Focus(control);
        }

        private void OnInputIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Log.Trace();
            var control = sender as Control;
            // Moves focus only while the user control itself holds keyboard focus, so a visibility
            // change elsewhere does not take focus.
            if (this.IsKeyboardFocused && control != null)
            {
                Keyboard.Focus(control);
            }
        }
	}
}
