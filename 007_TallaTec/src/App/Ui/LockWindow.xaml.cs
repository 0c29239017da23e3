/*
 * Code-behind for the lock window, which hands authentication to its lockController and reacts to
 * the controller's success and failure callbacks. A static field tracks the open instance.
 * Activation, or a return to the normal window state, refocuses the controller and may auto-start
 * Hello. A failed unlock shows a warning, and after enough recorded wrong attempts it also offers
 * a reset that needs two confirmations. Closing detaches the callbacks, clears the static instance
 * and can shut the application down.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TallaTec.Properties;

namespace App.Ui
{
    public sealed partial class LockWindow
    {
        private static LockWindow current;
        /// <summary>
        /// Static one-shot flag. When it is set, the next activation or state change that would
        /// auto-start Hello clears it and skips Hello instead.
        /// </summary>
        public static bool SkipRelock;
        /// <summary>
        /// When true, the next Activated event only clears this flag, so that activation passes
        /// without refocusing or starting Hello.
        /// </summary>
        private bool suppressed;

        public LockWindow()
        {
            Log.Trace();

            // Registered before InitializeComponent, so GetCurrent already returns this window
            // while the XAML loads.
            SetCurrent(this);

            InitializeComponent();

            // Runs after InitializeComponent because lockController is a named element created by
            // the XAML.
            lockController.RefreshState(Settings.Default.Hello);

            lockController.AddSuccessCallback(OnUnlocked);
            lockController.AddFailureCallback(OnUnlockFailed);
        }

        public static LockWindow GetCurrent()
        {
            return current;
        }

        private static void SetCurrent(LockWindow window)
        {
            current = window;
        }

        public bool IsSuppressed()
        {
            return suppressed;
        }

        public void SetSuppressed(bool value)
        {
            suppressed = value;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            Log.Trace();

            if ( IsSuppressed() )
                SetSuppressed(false);
            else
            {
                lockController.FocusAsync();
                if (ShouldStartHello())
                    lockController.BeginHelloAuthentication();
            }
        }

        public void CenterOnWorkArea()
        {
            Log.Trace();

            // Centers the window within the work area. For example, a 1920-wide work area at left
            // 0 and a 400-wide window give Left = 760.
            Left = (SystemParameters.WorkArea.Width - Width)/2 + SystemParameters.WorkArea.Left;
            Top = (SystemParameters.WorkArea.Height - Height)/2 + SystemParameters.WorkArea.Top;
        }

        public void CenterOver(Window window)
        {
            Log.Trace();

            // Uses the other window's Left, Top, Width and Height, so the result follows that
            // window's stored position and size.
            Left = (window.Width - Width)/2 + window.Left;
            Top = (window.Height - Height)/2 + window.Top;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            Log.Trace(WindowState);

            if (WindowState == WindowState.Normal)
            {
                lockController.FocusAsync();
                if (ShouldStartHello())
                    lockController.BeginHelloAuthentication();
            }
        }

        private bool ShouldStartHello()
        {
            // Consumes the flag so that only one auto-start is skipped.
            if ( SkipRelock )
            {
                SkipRelock = false;
                return false;
            }
            return lockController.CanAutoStartHello();
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            Log.Trace();

            // Detaches the callbacks first, so a closed window no longer reacts to lock results.
            lockController.RemoveSuccessCallback(OnUnlocked);
            lockController.RemoveFailureCallback(OnUnlockFailed);

            SetCurrent(null);

            if (CloudSettings.Instance().IsConfigured() && LicenseManager.Instance().CanShutdown())
                Application.Current.Shutdown();
        }

        private void OnUnlocked()
        {
            Log.Trace();

            AuthGate.Instance().SetUnlocked(true);
            LicenseManager.Instance().Resume();
        }

        private void OnUnlockFailed()
        {
            Log.Trace();

            // Cancelled attempts are ignored; only a failure that was not cancelled reaches the
            // warning path.
            if (!AuthGate.WasCancelled())
                lockDb();
        }

        private void lockDb()
        {
            Log.Trace();

            // Below three recorded wrong attempts only a warning is shown. From three on, the
            // dialog also offers a reset, and choosing OK there leads to OfferReset.
            if (Settings.Default.WrongPasswordAttempts < 3)
                MessageBox.Show(Localizer.Translate(StringTable.Get(-30524650)), Localizer.Translate(StringTable.Get(-30524465)),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else if (MessageBoxHelper.Show(
                string.Format(StringTable.Get(-30465468), Localizer.Translate(StringTable.Get(-30524650)),
                    Localizer.Translate(StringTable.Get(-30465451))), Localizer.Translate(StringTable.Get(-30524465)),
                Localizer.Translate(StringTable.Get(-30525742)), Localizer.Translate(StringTable.Get(-30525911)), MessageBoxImage.Exclamation) ==
                     MessageBoxResult.OK)
                OfferReset();
        }

        private void OfferReset()
        {
            Log.Trace();

            // Two separate confirmations are needed before ResetService Reset(false) runs;
            // cancelling either one skips the reset.
            if (MessageBox.Show(Localizer.Translate(StringTable.Get(-30465101)), StringTable.Get(-30529754),
                MessageBoxButton.OKCancel,
                MessageBoxImage.Hand) == MessageBoxResult.OK)
                if (MessageBoxHelper.Show(Localizer.Translate(StringTable.Get(-30465143)), StringTable.Get(-30529754),
                    Localizer.Translate(StringTable.Get(-30525742)), Localizer.Translate(StringTable.Get(-30525911)), MessageBoxImage.Question) ==
                    MessageBoxResult.OK)
                    ResetService.Instance().Reset(false);
        }

        private void ExitCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();

            MainApplication.ConfirmExit();
        }
        }
}
