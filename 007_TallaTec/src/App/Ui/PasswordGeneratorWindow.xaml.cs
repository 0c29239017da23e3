/*
 * Runs a modal dialog that shows a generated password and regenerates it whenever the length, type
 * or options change; OK records it in the history store and closes with a true dialog result.
 * Length is not held in the window but read from and written to the application settings, so
 * generation, the bound length value and LengthText all see the same number. The window is its own
 * DataContext and raises PropertyChanged itself, and the closing handler saves the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
	public sealed partial class PasswordGeneratorWindow : Window, INotifyPropertyChanged
	{
        /// <summary>
        /// Backing multicast delegate for PropertyChanged; it is null while nobody is subscribed,
        /// which OnPropertyChanged checks before invoking.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedHandlers;

        private string password;
        private string okButtonText;

        public PasswordGeneratorWindow()
        {
            Log.Trace();
			this.InitializeComponent();

			OkButton = Localizer.GetString("STR_OK");
			DataContext = this;
			// Clamps the stored length into MinLength..MaxLength before first use: a stored 100
			// becomes Min(64,100)=64, then Max(64,8)=64; a stored 3 becomes Min(64,3)=3, then
			// Max(3,8)=8. Going through the setter writes the clamped value back to settings.
			Length = Math.Max(Math.Min(MaxLength, TallaTec.Properties.Settings.Default.PasswordLength), MinLength);
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			// Subscribes without a lock: combines the handler into a snapshot and publishes it
			// with CompareExchange only if the field still holds that snapshot; if another thread
			// changed the field meanwhile, the loop retries on the fresh value, so no subscription
			// is lost.
			add
			{
				PropertyChangedEventHandler propertyChanged = propertyChangedHandlers;
				PropertyChangedEventHandler propertyChangedEventHandler;
				do
				{
					propertyChangedEventHandler = propertyChanged;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler, value);
					propertyChanged = Interlocked.CompareExchange(ref propertyChangedHandlers, value2, propertyChangedEventHandler);
				}
				while (propertyChanged != propertyChangedEventHandler);
			}
			remove
			{
				PropertyChangedEventHandler propertyChanged = propertyChangedHandlers;
				PropertyChangedEventHandler propertyChangedEventHandler;
				do
				{
					propertyChangedEventHandler = propertyChanged;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler, value);
					propertyChanged = Interlocked.CompareExchange(ref propertyChangedHandlers, value2, propertyChangedEventHandler);
				}
				while (propertyChanged != propertyChangedEventHandler);
			}
		}

		public string Password
		{
			get => password;
            set
			{
				if (password == value)
				{
					return;
				}
				password = value;
				OnPropertyChanged(nameof(Password));
			}
		}

		/// <summary>
		/// Reads the settings value, not a field, and raises no notification of its own; it
		/// refreshes only through the null-name notification raised by Length.
		/// </summary>
		public string LengthText => string.Format(TallaTec.Properties.Resources.STR_PASSWORD_GENERATOR_LENGTH, 
            Localizer.GetString("STR_PASSWORD_GENERATOR"), TallaTec.Properties.Settings.Default.PasswordLength);

        public int Length 
        { 
            get => TallaTec.Properties.Settings.Default.PasswordLength;
            set
            {
                TallaTec.Properties.Settings.Default.PasswordLength = value;
                // A null property name tells WPF bindings that every property changed, which
                // refreshes Length and LengthText together. The setter does no clamping.
                OnPropertyChanged(null);
            }
        }

        public int MaxLength => 64;

        public int MinLength => 8;

		public string OkButton
		{
			get => okButtonText;
            set => okButtonText = value;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.Trace();
            base.OnSourceInitialized(e);
            WindowHelper.ConfigureDialog(this);
        }

        private void OnActivated(object sender, EventArgs e)
		{
            Log.Trace();
        }

        public void GeneratePassword()
		{
            Log.Trace();
            // Reads length and type straight from settings, so values written there by the Length
            // setter or the options dialog apply on the next call.
            Password = HistoryStore.GetInstance().GeneratePassword(TallaTec.Properties.Settings.Default.PasswordLength, 
                TallaTec.Properties.Settings.Default.PasswordType);
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
            Log.Trace();
			// Only the OK path adds the password to history; Cancel closes without recording it.
			HistoryStore.GetInstance().AddPassword(Password);
			this.DialogResult = true;
		}

		private void OnGenerateClick(object sender, RoutedEventArgs e)
		{
            Log.Trace();
			GeneratePassword();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void OnOptionsClick(object sender, RoutedEventArgs e)
		{
            Log.Trace();
			new PasswordOptionsDialog
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();

            // Regenerates however the options dialog was closed, picking up any settings it
            // changed.
            GeneratePassword();
		}

		private void OnLengthChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
            Log.Trace();
            GeneratePassword();
		}

		private void OnTypeChecked(object sender, RoutedEventArgs e)
		{
            Log.Trace();
			GeneratePassword();
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			Log.Trace();
			TallaTec.Properties.Settings.Default.Save();
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (propertyChangedHandlers != null)
			{
				propertyChangedHandlers(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
