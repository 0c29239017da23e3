/*
 * Shows a topmost startup window that can unlock the app through the autofill controller's Hello
 * authentication. Success and failure callbacks are registered on construction, authentication may
 * start as soon as the window loads, and the callbacks are removed on close. A static field
 * exposes the open instance through GetCurrent from construction until close.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace App.Ui
{
	public sealed partial class StartupWindow : Window
	{
        private static StartupWindow current;

        private bool succeeded;

        public StartupWindow()
		{
			Log.Trace();
			// Set before InitializeComponent, so GetCurrent already returns this window while it
			// is being built.
			SetCurrent(this);
            this.Topmost = true;
			this.InitializeComponent();
			autofillController.RefreshState(TallaTec.Properties.Settings.Default.HelloForAutofill);
            autofillController.AddSuccessCallback(OnHelloSucceeded);
            autofillController.AddFailureCallback(OnHelloFailed);
		}

		public static StartupWindow GetCurrent() {
            return current;
        }

        private static void SetCurrent(StartupWindow inst) {
            current = inst;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			Activate();
			autofillController.FocusAsync();

			if (CanStartHello())
			{
				autofillController.BeginHelloAuthentication();
			}
		}

		private bool CanStartHello()
		{
            return autofillController.CanAutoStartHello();
		}

		private void OnClosed(object sender, System.EventArgs e)
		{
			Log.Trace();
			Topmost = false;

            // Reports whether authentication succeeded; the flag stays false if the window is
            // closed any other way.
            AppContext2.GetInstance().GetEventTracker().Track(new TelemetryEvent(succeeded, 30));

            autofillController.RemoveSuccessCallback(OnHelloSucceeded);
            autofillController.RemoveFailureCallback(OnHelloFailed);

			SetCurrent(null);
		}

		private void OnHelloSucceeded()
		{
			Log.Trace();
			// Set before Close so the telemetry sent from OnClosed reports success.
			succeeded = true;
			AuthGate.GetInstance().Complete(false);
			Close();
		}

		private void OnHelloFailed()
		{
			Log.Trace();
			// Failure only warns; the window stays open for another attempt.
			ShowNoFingerprintMessage();
		}

		private void ShowNoFingerprintMessage()
		{
			Log.Trace();
			MessageBox.Show(Localizer.GetString("STR_FINGERPRINT_NO_TEXT"), Localizer.GetString("STR_ERROR"), MessageBoxButton.OK, MessageBoxImage.Warning);
		}
	}
}
