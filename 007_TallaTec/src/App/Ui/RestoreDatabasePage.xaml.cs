/*
 * Runs a database restore from a page. While the page is loaded, its three callbacks are passed to
 * AccountContext and DataService, and they are handed back on unload. When the connection callback
 * finds that eiv().erq() is true, the page calls DataService.civ().ciy() and then waits in a modal
 * prompt. Either OnRestored or OnRestoreFailed closes that prompt.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public partial class RestoreDatabasePage : Page
    {
        public RestoreDatabasePage()
        {
            Log.aty();
            InitializeComponent();
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            NavigationService.GoBack();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.aty();
            restoreOptions.RestoreDatabaseMode = true;
            AccountContext.ahs().ahu(OnConnectionChanged);
            DataService.civ().cix(OnRestored);
            DataService.civ().ciz(OnRestoreFailed);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Log.aty();
            AccountContext.ahs().ahv(OnConnectionChanged);
            DataService.civ().ciy(OnRestored);
            DataService.civ().cja(OnRestoreFailed);
        }

        private void OnConnectionChanged()
        {
            Log.aty();
            if (AccountContext.ahs().eiv().erq())
            {
                GetWindow(this).Activate();

                DataService.civ().ciy();

                // ShowDialog does not return until the prompt is closed, which HideProgress does
                // from either completion callback.
                ShowProgress();
            }
        }

        private void ShowProgress()
        {
            Log.aty();
            progressWindow = new PromptWindow
            {
                Prompt = Localizer.btb(StringTable.ano(-30443105)),
                Owner = GetWindow(this)
            };
            progressWindow.ShowDialog();
        }

        /// <summary>
        /// Does nothing when no prompt is open, and clears the field so a second call is also a
        /// no-op.
        /// </summary>
        private void HideProgress()
        {
            Log.aty();
            if (progressWindow != null)
            {
                progressWindow.Close();
                progressWindow = null;
            }
        }

        private void OnRestoreFailed()
        {
            Log.aty();
            HideProgress();

            string message = null;
            // A LastSyncError of 4 selects a separate message and every other value gets the
            // general one; after the error box, the page navigates back.
            if (TallaTec.Properties.Settings.Default.LastSyncError == 4)
            {
                message = Localizer.btb(StringTable.ano(-30443010));
            }
            else
            {
                message = Localizer.btb(StringTable.ano(-30443044));
            }

            MessageBox.Show(message, Localizer.btb(StringTable.ano(-30524465)),
                MessageBoxButton.OK, MessageBoxImage.Hand);

            NavigationService.GoBack();
        }

        private void OnRestored()
        {
            Log.aty();
            HideProgress();

            // When ere() is false, the page stays open with the prompt already closed.
            if (Licensing.cdq().ere())
            {
                AppUnlock.bov().eos();
                AppUnlock.bov().bov(StringTable.ano(-30465196), true);
                LicenseManager.aou().aov(false);

                GetWindow(this).Close();
            }
        }

        private PromptWindow progressWindow;
    }
}
