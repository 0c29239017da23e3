/*
 * Shows a sync banner in one of three forms, a syncing indicator, an error message or a
 * pending-operations message, or hides it. Six events from the data service, account context and
 * unlock state all lead to UpdateStatus, which re-derives the whole state each time from those
 * singletons and the LastSyncError setting. Handlers are attached on Loaded and detached on
 * Unloaded in matching pairs, and the constructor calls UpdateStatus once so the banner is right
 * before the first event. The sync button routes on authorization and LastSyncError to a dialog or
 * a retry.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
	public sealed partial class SyncStatusView : UserControl
    {
        public SyncStatusView()
		{
            Log.Trace();
            InitializeComponent();
			DataContext = this;
			UpdateStatus();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
            Log.Trace();
			DataService.GetInstance().AddSyncStartedHandler(OnSyncStarted);
			DataService.GetInstance().AddSyncFinishedHandler(OnSyncFinished);
			DataService.GetInstance().AddSyncFailedHandler(OnSyncFailed);
			AccountContext.GetInstance().AddAccountChangedHandler(OnAccountChanged);
			AccountContext.GetInstance().AddAccountUpdatedHandler(OnAccountUpdated);
			AppUnlock.GetInstance().AddStateChangedHandler(OnUnlockStateChanged);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
            Log.Trace();
			DataService.GetInstance().RemoveSyncStartedHandler(OnSyncStarted);
			DataService.GetInstance().RemoveSyncFinishedHandler(OnSyncFinished);
			DataService.GetInstance().RemoveSyncFailedHandler(OnSyncFailed);
			AccountContext.GetInstance().RemoveAccountChangedHandler(OnAccountChanged);
			AccountContext.GetInstance().RemoveAccountUpdatedHandler(OnAccountUpdated);
			AppUnlock.GetInstance().RemoveStateChangedHandler(OnUnlockStateChanged);
		}

		private void OnAccountUpdated()
		{
			Log.Trace();
			UpdateStatus();
		}

		private void OnAccountChanged()
		{
			Log.Trace();
			UpdateStatus();
		}

		private void OnSyncStarted()
		{
			Log.Trace();
			UpdateStatus();
		}

		private void OnSyncFinished()
		{
			Log.Trace();
			UpdateStatus();
		}

		private void OnSyncFailed()
		{
			Log.Trace();
			UpdateStatus();
		}

		private void OnUnlockStateChanged()
		{
			Log.Trace();
			UpdateStatus();
		}

		/// <summary>
		/// Branches are checked in priority order: an active sync beats a stored error, which beats
		/// pending operations; if none applies the whole view collapses. The syncing branch leaves
		/// statusText unchanged.
		/// </summary>
		private void UpdateStatus() {
			Log.Trace();
            if (DataService.GetInstance().IsSyncing())
            {
                syncingPanel.Visibility = Visibility.Visible;
                errorPanel.Visibility = Visibility.Collapsed;
                Visibility = Visibility.Visible;
            }
            else if (TallaTec.Properties.Settings.Default.LastSyncError != 0)
            {
                statusText.Text = GetSyncErrorText();
                syncingPanel.Visibility = Visibility.Collapsed;
                errorPanel.Visibility = Visibility.Visible;
                Visibility = Visibility.Visible;
            }
            else if ((AccountContext.GetInstance().GetCurrentAccount().Name != TallaTec.Properties.Resources.DROPBOX &&
                     !AccountContext.GetInstance().GetCurrentAccount().IsAuthorized()) ||
                     (AccountContext.GetInstance().GetCurrentAccount().Name == TallaTec.Properties.Resources.DROPBOX &&
                     AppUnlock.GetInstance().IsSet(TallaTec.Properties.Resources.DYNAMIC)))
            {
                statusText.Text = Localizer.GetString("PENDING_OPERATIONS");
                syncingPanel.Visibility = Visibility.Collapsed;
                errorPanel.Visibility = Visibility.Visible;
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }

		private string GetSyncErrorText() {
            // Codes 2 and 3 have their own messages; every other non-zero code, e.g. 1, shows the
            // generic error text.
            switch (TallaTec.Properties.Settings.Default.LastSyncError)
            {
                case 2:
                    return Localizer.GetString("CONNECTION_ERROR");
                case 3:
                    return Localizer.GetString("NO_CLOUD");
                default:
                    return Localizer.GetString("STR_ERROR");
            }
        }

		public void OnSyncButtonClick(object sender, RoutedEventArgs e)
		{
            Log.Trace();
			// Authorization is checked before the error code, so an unauthorized account always
			// takes the invalid-key path, whatever LastSyncError holds.
			if (!AccountContext.GetInstance().GetCurrentAccount().IsAuthorized())
			{
				ShowInvalidKeyMessage();
				return;
			}

			// A zero code also reaches the default branch, e.g. when the button is clicked in the
			// pending-operations state, and gets the general error prompt.
			switch (TallaTec.Properties.Settings.Default.LastSyncError)
			{
				case 2:
					HandleConnectionError();
					break;
				case 3:
					ShowPasswordChoice();
					break;
				default:
					HandleGeneralError();
					break;
			}
		}

		private void ShowInvalidKeyMessage()
		{
            Log.Trace();
            MessageBox.Show(Localizer.GetString("INVALID_KEY"), TallaTec.Properties.Resources.ERROR, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            ShowTabSelector();
        }

        private void ShowPasswordChoice()
        {
            Log.Trace();
            new PasswordChoiceDialog
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();
        }

        private void HandleConnectionError()
		{
            Log.Trace();
            ShowTabSelector();
        }

		private void HandleGeneralError()
		{
            Log.Trace();
			var res = MessageBoxHelper.Show(Localizer.GetString("ERROR_MESSAGE"), TallaTec.Properties.Resources.ERROR, Localizer.GetString("STR_OK"), Localizer.GetString("REPORT_A_BUG"), Localizer.GetString("CANCEL"), MessageBoxImage.Question);
			// Yes retries the sync; No switches to the account named by the DROPBOX resource,
			// warns that the database will be locked and opens the tab selector; any other result
			// does nothing.
			if (res == MessageBoxResult.Yes)
			{
				DataService.GetInstance().Sync();
			}
			else if (res == MessageBoxResult.No)
			{
				AccountContext.GetInstance().SwitchAccount(TallaTec.Properties.Resources.DROPBOX);
                MessageBox.Show(Localizer.GetString("DATABASE_WILL_BE_LOCKED"), TallaTec.Properties.Resources.ERROR, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ShowTabSelector();
			}
		}

		private void ShowTabSelector()
		{
            Log.Trace();
            // Opened modally over the window that contains this view, with argument 0.
            new TabSelectorWindow(0)
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();
        }
	}
}
