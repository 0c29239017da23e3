/*
 * Code-behind for the main window, which owns the top-level commands: creating cards, labels and
 * notes, sync, backup, restore, reset, password change, locking and help links. The constructor
 * picks a starting label and subscribes to backup, import and export events; those handlers manage
 * a wait cursor and report results. OnClosing removes the same subscriptions and stores the window
 * placement. RunStartupChecks posts at most one startup prompt, chosen by priority. Most commands
 * open a modal dialog owned by this window and act on its result, and several CanExecute handlers
 * disable commands while a sync runs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace App.Ui
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Read once in the constructor. OnCanShowStoreOffer and the Windows 10 startup offer
        /// depend on it, so it does not follow later connectivity changes.
        /// </summary>
        public bool HasOnlineAccess;

        /// <summary>
        /// Static handle to the open main window, set first in the constructor and cleared in
        /// OnClosed.
        /// </summary>
        private static MainWindow currentInstance;

        public MainWindow()
        {
            Log.Trace();
            SetCurrentInstance(this);

            // Topmost follows the AboveAll setting here, and again in OnSettingPropertyChanged
            // whenever that setting changes.
            this.Topmost = TallaTec.Properties.Settings.Default.AboveAll;

            // The label is selected before InitializeComponent, so views built from the XAML start
            // on it.
            SelectStartupLabel();

            HasOnlineAccess = SystemInfo.HasOnlineAccess();

            InitializeComponent();

            this.DataContext = this;

            // Each handler added here has a matching removal in OnClosing, so any new subscription
            // needs both.
            ImportService.Instance().AddBackupSucceeded(OnBackupSucceeded);
            ImportService.Instance().AddBackupFailed(OnBackupFailed);
            ImportService.Instance().AddImportSucceeded(OnImportSucceeded);
            ImportService.Instance().AddImportFailed(OnImportFailed);

            EventBus.Instance().AddExportStarted(OnExportStarted);
            EventBus.Instance().AddExportSucceeded(OnExportSucceeded);
            EventBus.Instance().AddExportFailed(OnExportFailed);

            TallaTec.Properties.Settings.Default.PropertyChanged += OnSettingPropertyChanged;
        }

        public static MainWindow CurrentInstance()
        {
            return currentInstance;
        }

        private static void SetCurrentInstance(MainWindow window)
        {
            currentInstance = window;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.Trace();
            base.OnSourceInitialized(e);
            // Restoring placement needs the window's native handle, which exists only from
            // OnSourceInitialized onward, so this cannot run in the constructor.
            WindowPlacement.Restore(this, TallaTec.Properties.Settings.Default.MainWindowPlacement);
        }

        private void SelectStartupLabel()
        {
            Log.Trace();
            // A DefaultLabel of 0 means none is set, so the last used label is taken. If the
            // chosen label does not end up selected, -1 is selected instead. For example,
            // DefaultLabel 0 and LastUsedLabel 5 try label 5 and fall back to -1 if it does not
            // stick.
            int i = TallaTec.Properties.Settings.Default.DefaultLabel == 0 ? TallaTec.Properties.Settings.Default.LastUsedLabel : TallaTec.Properties.Settings.Default.DefaultLabel;
            DatabaseManager.Instance().SelectLabel(i);
            if (DatabaseManager.Instance().SelectedLabel() != i)
            {
                DatabaseManager.Instance().SelectLabel(-1);
            }
        }

        public void RunStartupChecks()
        {
            Log.Trace();
            // The checks run in a fixed priority order, and at most one branch fires per start.
            // The cloud sync flag is cleared and saved before prompting, so the question is asked
            // only once.
            if (TallaTec.Properties.Settings.Default.UiConfigureCloudSync)
            {
                TallaTec.Properties.Settings.Default.UiConfigureCloudSync = false;
                TallaTec.Properties.Settings.Default.Save();

                if (!AccountContext.Instance().Sync().IsConfigured())
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => AskToConfigureSync()));
            }
            else
            {
                if (AccountContext.Instance().IsTabPending())
                {
                    // The pending flag is cleared before the selector is queued, so it opens only
                    // once.
                    AccountContext.Instance().SetTabPending(false);
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => ShowTabSelector(AccountContext.Instance().PendingTab())));
                }
                else
                if (DataService.Instance().HasPendingChanges())
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => ShowSyncReminder()));
                }
                else
                if (LicenseCheck.ShouldNotify())
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => AskToShowFlaggedCards()));
                }
                else
                if (TallaTec.Properties.Settings.Default.DontShowGoWindows10 == false && HasOnlineAccess && SystemInfo.IsWindows10())
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => ShowStoreOffer()));
                }
                else
                if (TallaTec.Properties.Settings.Default.CheckForUpdatesAtStartup
                    && TallaTec.Properties.Settings.Default.LastCheckForUpdate.AddHours(12) < DateTime.Now && !Browser.IsStoreApp())
                {
                    // The completion handler is attached before Check starts, so the result is not
                    // missed; ShowUpdateIfAvailable then detaches itself.
                    UpdateService.Instance().AddCheckCompleted(ShowUpdateIfAvailable);
                    UpdateService.Instance().Check(false);
                }
                else
                if (Browser.IsStoreApp() && ProStatus.Instance().ShouldRemind())
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => ShowDiagnostics()));
                }
            }
        }

        private void ShowStoreOffer()
        {
            Log.Trace();
            AboutWindow2 dlg = new AboutWindow2();
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }

        private void ShowSyncReminder()
        {
            Log.Trace();
            MessageBox.Show(Localizer.Get(StringTable.Get(-30465220)), StringTable.Get(-30529754), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            // After the warning is dismissed, a sync starts through the toolbar's own button
            // handler.
            Toolbar.OnSyncButtonClick(this, null);
        }

        private void AskToShowFlaggedCards()
        {
            Log.Trace();
            if (MessageBox.Show(Localizer.Get(StringTable.Get(-30465258)), StringTable.Get(-30529754), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // Yes selects label -8 and resets the search box, so the list is not narrowed by
                // an earlier search.
                DatabaseManager.Instance().SelectLabel(-8);
                DataView.ResetSearchBox();
            }
        }

        private void ShowUpdateIfAvailable()
        {
            Log.Trace();
            // Detaches first, so each subscription shows at most one update window.
            UpdateService.Instance().RemoveCheckCompleted(ShowUpdateIfAvailable);
            if (UpdateService.Instance().IsUpdateAvailable())
            {
                UpdateWindow dlg = new UpdateWindow(false);
                dlg.Owner = Window.GetWindow(this);
                dlg.ShowDialog();
            }
        }

        private void AskToConfigureSync()
        {
            ConfirmSetup(Localizer.Get(StringTable.Get(-30465163)));
        }

        private void ConfirmSetup(string strMessage)
        {
            Log.Trace();
            // Settings are saved before the modal prompt appears.
            TallaTec.Properties.Settings.Default.Save();

            if (MessageBox.Show(strMessage, StringTable.Get(-30529754), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                // OK starts the unlock flow with a table string and then opens the tab selector at
                // tab 0.
                AppUnlock.Instance().Start(StringTable.Get(-30465196), true);
                ShowTabSelector(0);
            }
        }

        private void ShowDiagnostics()
        {
            Log.Trace();
            DiagnosticsWindow dlg = new DiagnosticsWindow();
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            Log.Trace();
            // Removes everything the constructor and RunStartupChecks attached, so the shared
            // services stop calling into a closing window.
            TallaTec.Properties.Settings.Default.PropertyChanged -= OnSettingPropertyChanged;

            UpdateService.Instance().RemoveCheckCompleted(ShowUpdateIfAvailable);
            ImportService.Instance().RemoveBackupSucceeded(OnBackupSucceeded);
            ImportService.Instance().RemoveBackupFailed(OnBackupFailed);
            ImportService.Instance().RemoveImportSucceeded(OnImportSucceeded);
            ImportService.Instance().RemoveImportFailed(OnImportFailed);

            EventBus.Instance().RemoveExportStarted(OnExportStarted);
            EventBus.Instance().RemoveExportSucceeded(OnExportSucceeded);
            EventBus.Instance().RemoveExportFailed(OnExportFailed);

            // The placement is only assigned to the setting here; this handler makes no Save call.
            TallaTec.Properties.Settings.Default.MainWindowPlacement = WindowPlacement.Save(this);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Log.Trace();
            // Cleared first, so CurrentInstance returns null from here on.
            SetCurrentInstance(null);

            // Applies only while unlocked. If closing is set to exit the app, the app shuts down;
            // otherwise the LockIfWindowClosed setting decides whether closing calls Lock(true).
            if (LicenseManager.Instance().IsUnlocked())
            {
                if (Licensing.Instance().CloseExitsApp())
                {
                    Application.Current.Shutdown();
                    return;
                }

                if (TallaTec.Properties.Settings.Default.LockIfWindowClosed)
                {
                    LicenseManager.Instance().Lock(true);
                }
            }
        }

        private void OnSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Log.Trace(e.PropertyName);
            // Only one setting name is acted on; other property changes are logged and ignored.
            if (e.PropertyName == StringTable.Get(-30464854))
            {
                this.Topmost = TallaTec.Properties.Settings.Default.AboveAll;
            }
        }

        private void OnNewCard(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            SelectTemplateWindow templateDlg = new SelectTemplateWindow();
            templateDlg.Owner = Window.GetWindow(this);
            // ShowDialog returns a nullable bool, and only an explicit true continues; closing the
            // dialog any other way stops the flow.
            var result = templateDlg.ShowDialog();
            if (result == true)
            {
                // The store is prepared from the chosen template before the editor opens, so the
                // editor starts from that template.
                DataStore.Instance().PrepareFromTemplate(templateDlg.TemplateId);

                EditCardWindow editDlg = new EditCardWindow();
                editDlg.Owner = Window.GetWindow(this);
                result = editDlg.ShowDialog();
                if (result == true)
                {
                    // After a successful edit, ShowCard runs with -1 as the fallback label, and a
                    // feedback prompt may follow.
                    ShowCard(editDlg.GetSelectedTab(), -1);
                    AskForFeedback();
                }
            }
        }

        private void ShowCard(int cardId, int fallbackLabel)
        {
            Log.Trace();
            Card card = AppHost.Instance().FindCard(cardId);
            // A card that cannot be found is ignored. If the card is not among the visible cards,
            // the fallback label is selected before the card is selected.
            if (card != null)
            {
                if (!DatabaseManager.Instance().VisibleCards().Contains(card))
                {
                    DatabaseManager.Instance().SelectLabel(fallbackLabel);
                }
                CardService.Instance().Select(cardId);
            }
        }

        private void OnNewBlankCard(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            DataStore.Instance().PrepareNew();

            EditCardWindow dlg = new EditCardWindow();
            dlg.Owner = Window.GetWindow(this);
            var result = dlg.ShowDialog();
            if (result == true)
            {
                ShowCard(dlg.GetSelectedTab(), -1);
                AskForFeedback();
            }
        }

        private void OnNewLabel(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            LabelEditWindow dlg = new LabelEditWindow() { Owner = Window.GetWindow(this) };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // A label is added only on an explicit true result, using the dialog's name, color
                // and pin choice.
                DatabaseManager.Instance().AddLabel(dlg.LabelName, dlg.LabelColor, dlg.IsPinToTop);
            }
        }

        private void OnNewNote(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            DataStore.Instance().PrepareNote();

            EditCardWindow dlg = new EditCardWindow();
            dlg.Owner = Window.GetWindow(this);
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // Notes use -2 as the fallback label and, unlike new cards, never trigger the
                // feedback prompt.
                ShowCard(dlg.GetSelectedTab(), -2);
            }
        }

        private void OnShare(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            ShareDialogs.Show(Window.GetWindow(this), null, StringTable.Get(-30464837));
        }

        private void OnExportStarted(string strPath)
        {
            Log.Trace();
            // The export handlers bracket a wait cursor: started sets it, and succeeded or failed
            // clears it before any message box.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void OnExportSucceeded(string strPath)
        {
            Log.Trace();
            Mouse.OverrideCursor = null;
            // OK opens the folder that contains the exported file.
            if (MessageBoxHelper.Show(string.Format(StringTable.Get(-30464888), Localizer.Get(StringTable.Get(-30464867)), strPath, Localizer.Get(StringTable.Get(-30464775))),
                    StringTable.Get(-30529754), Localizer.Get(StringTable.Get(-30523993)), Localizer.Get(StringTable.Get(-30523976)),
                    MessageBoxImage.Asterisk) ==
                MessageBoxResult.OK)
            {
                Process.Start(Path.GetDirectoryName(strPath));
            }
        }

        private void OnExportFailed(string error)
        {
            Log.Trace();
            Mouse.OverrideCursor = null;
            MessageBox.Show(error, Localizer.Get(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnOpenNavigation(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            MainNavigationWindow2 dlg = new MainNavigationWindow2();
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }

        private void OnSync(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            // With sync enabled, no sync starts when the network check fails (which shows a
            // message) or a sync is already running. With sync off, the user is asked to configure
            // it.
            if (AccountContext.Instance().Sync().IsEnabled())
            {
                if (IsNetworkAvailable() && !DataService.Instance().IsSyncing())
                    DataService.Instance().Sync();
            }
            else AskToConfigureSync();
        }

        private bool IsNetworkAvailable()
        {
            Log.Trace();
            // Shows the error message itself, so callers only need the boolean result.
            if (!NetworkCheck.IsAvailable())
            {
                MessageBox.Show(Localizer.Get(StringTable.Get(-30464812)), Localizer.Get(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            else
                return true;
        }

        private void OnLock(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            // Set before locking, so the lock window's next auto-start of Hello is skipped.
            LockWindow.SkipRelock = true;
            LicenseManager.Instance().Lock(false);
        }

        private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            Close();
        }

        private void OnExit(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            MainApplication.ConfirmExit();
        }

        private void OnCanExit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Exit is disabled when closing the window already exits the app.
            e.CanExecute = !Licensing.Instance().CloseExitsApp();
        }

        private void OnChangePassword(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            // The change dialog opens only after the current password is confirmed.
            if (VerifyCurrentPassword())
            {
                ChangePassword();
            }
        }

        private void OnGeneratePassword(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            PasswordGeneratorWindow dlg = new PasswordGeneratorWindow();
            dlg.OkButton = Localizer.Get(StringTable.Get(-30464978));
            dlg.Owner = Window.GetWindow(this);
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // The generated password goes to the clipboard only when the dialog returns true.
                ClipboardService.Instance().Copy(dlg.Password, false);
            }
        }

        private void OnShowHistory(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            HistoryDialog dlg = new HistoryDialog() { Values = HistoryStore.Instance().Items(), Prompt = Localizer.Get(StringTable.Get(-30465021)), Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
            // Clearing happens after the dialog closes, based on its flag.
            if (dlg.ShouldClear)
            {
                HistoryStore.Instance().Clear();
            }
        }

        private bool VerifyCurrentPassword()
        {
            Log.Trace();
            PasswordPromptWindow dlg = new PasswordPromptWindow() { Owner = Window.GetWindow(this), Prompt = Localizer.Get(StringTable.Get(-30465000)) };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // Equality with the stored password decides success. A wrong entry shows an error,
                // and a cancelled prompt returns false without a message.
                if (dlg.Password == Licensing.Instance().Password)
                    return true;

                MessageBox.Show(Localizer.Get(StringTable.Get(-30524650)), Localizer.Get(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return false;
        }

        private void ChangePassword()
        {
            Log.Trace();
            PasswordSetupWindow dlg = new PasswordSetupWindow() { Owner = Window.GetWindow(this), Title = Localizer.Get(StringTable.Get(-30464900)) };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // The old password is kept before it is replaced, because re-encrypting the remote
                // copy needs it.
                SecurePassword oldPassword = Licensing.Instance().Password;
                Licensing.Instance().SetPassword(dlg.Password);

                if (AccountContext.Instance().Sync().IsEnabled())
                    DataService.Instance().ReencryptRemote(oldPassword);

                MessageBox.Show(string.Format(StringTable.Get(-30465468), Localizer.Get(StringTable.Get(-30464936)), Localizer.Get(StringTable.Get(-30464583))), StringTable.Get(-30529754), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void OnBackup(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            DateTime now = DateTime.Now;
            // The suggested file name is formatted from today's year, month and day.
            dlg.FileName = string.Format(StringTable.Get(-30464540), now.Year, now.Month, now.Day);

            dlg.DefaultExt = StringTable.Get(-30464564);
            dlg.Filter = StringTable.Get(-30464554);

            var result = dlg.ShowDialog();

            if (result == true)
            {
                // The backup is requested and then the wait cursor is set; OnBackupSucceeded or
                // OnBackupFailed clears it.
                ImportService.Instance().Backup(dlg.FileName);
                Mouse.OverrideCursor = Cursors.Wait;
            }
        }

        private void OnBackupSucceeded(string strPath)
        {
            Log.Trace();
            Mouse.OverrideCursor = null;
            if (MessageBoxHelper.Show(string.Format(StringTable.Get(-30524294), Localizer.Get(StringTable.Get(-30524344)), strPath),
                    StringTable.Get(-30529754), Localizer.Get(StringTable.Get(-30523993)), Localizer.Get(StringTable.Get(-30523976)),
                    MessageBoxImage.Asterisk) ==
                MessageBoxResult.OK)
            {
                Process.Start(Path.GetDirectoryName(strPath));
            }
        }

        private void OnBackupFailed(string error)
        {
            Log.Trace();
            Mouse.OverrideCursor = null;
            MessageBox.Show(error, Localizer.Get(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnRestore(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.DefaultExt = StringTable.Get(-30464564);
            dlg.Filter = StringTable.Get(-30464711);
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // A file that fails validation never reaches the confirmation, and a valid one
                // still needs OK before Import(…, true) runs.
                if (FileValidator.IsValid(dlg.FileName))
                {
                    if (MessageBox.Show(Localizer.Get(StringTable.Get(-30464738)), StringTable.Get(-30529754), MessageBoxButton.OKCancel,
                            MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        ImportService.Instance().Import(dlg.FileName, true);

                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                else
                    MessageBox.Show(Localizer.Get(StringTable.Get(-30464646)), Localizer.Get(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnImportSucceeded(string strPath)
        {
            Log.Trace();
            Mouse.OverrideCursor = null;

            // A successful restore locks the app and closes this window.
            LicenseManager.Instance().Lock(false);
            Close();
        }

        private void OnImportFailed(string error)
        {
            Log.Trace();
            Mouse.OverrideCursor = null;
            MessageBox.Show(error, Localizer.Get(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnReset(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            // Both confirmations must return OK; the && stops at the first refusal.
            if (MessageBox.Show(Localizer.Get(StringTable.Get(-30465101)), StringTable.Get(-30529754), MessageBoxButton.OKCancel,
                    MessageBoxImage.Hand) == MessageBoxResult.OK
                && MessageBoxHelper.Show(Localizer.Get(StringTable.Get(-30465143)), StringTable.Get(-30529754), Localizer.Get(StringTable.Get(-30525742)),
                    Localizer.Get(StringTable.Get(-30525911)), MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                ResetService.Instance().Start(true);
                Mouse.OverrideCursor = Cursors.Wait;
            }
        }

        private void OnUnlock(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            AppUnlock.Instance().Start(true);
        }

        private void OnSettings(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            ShowTabSelector(0);
            AskForFeedback();
        }

        private void ShowTabSelector(int tabIndex)
        {
            TabSelectorWindow dlg = new TabSelectorWindow(tabIndex);
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }

        private void OnSort(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            RadioChoiceWindow dlg = new RadioChoiceWindow();
            // The dialog starts on the current sort setting, and resorting happens only when a
            // different choice is confirmed.
            dlg.SetSelectedTag(TallaTec.Properties.Settings.Default.Sorting);
            dlg.Owner = Window.GetWindow(this);
            var result = dlg.ShowDialog();
            if (result == true && TallaTec.Properties.Settings.Default.Sorting != dlg.GetSelectedTag())
            {
                TallaTec.Properties.Settings.Default.Sorting = dlg.GetSelectedTag();
                AppHost.Instance().Resort();
            }
        }

        private void OnShowStatus(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            StatusWindow dlg = new StatusWindow();
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();

            // The status dialog reports the user's choice, and that action runs after the dialog
            // closes; the handlers are called directly with null arguments.
            switch (dlg.GetState())
            {
                case StatusWindow.StatusKind.ChangePassword:
                    OnChangePassword(this, null);
                    break;

                case StatusWindow.StatusKind.SelectLabel:
                    DatabaseManager.Instance().SelectLabel(dlg.GetSelectedIndex());
                    break;

                case StatusWindow.StatusKind.ShowLog:
                    OnShowLog(null, null);
                    break;

                case StatusWindow.StatusKind.SelectTab:
                    ShowTabSelector(dlg.GetSelectedIndex());
                    break;

                default:
                    break;
            }
        }

        private void OnShowLog(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            // Selects label -13 before opening the log dialog.
            DatabaseManager.Instance().SelectLabel(-13);
            Sidebar.ShowLogDialog();
        }

        private void OnHelp(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            Analytics.Track(StringTable.Get(-30464676));
            Browser.Open(StringTable.Get(-30464343));
        }

        private void OnShowStoreOffer(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            ShowStoreOffer();
        }

        private void OnAbout(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            AboutWindow3 dlg = new AboutWindow3();
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }

        private void OnOpenWebsite(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            Browser.Open(StringTable.Get(-30464367));
        }

        private void OnOpenSupport(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            Browser.Open(StringTable.Get(-30464259));
        }

        private void OnCheckForUpdates(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            // Detaches the startup handler, so a pending startup check does not open a second
            // update window.
            UpdateService.Instance().RemoveCheckCompleted(ShowUpdateIfAvailable);
            UpdateWindow dlg = new UpdateWindow(true);
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }

        private void OnCanCheckForUpdates(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts as false, so these handlers only ever switch it on. Store builds
            // never enable update checks.
            if (!Browser.IsStoreApp())
                e.CanExecute = true;
        }

        private void OnCanShowStoreOffer(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasOnlineAccess)
                e.CanExecute = true;
        }

        private void OnFocusSearch(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            DataView.FocusSearchBox();
        }

        public void OnEditEntry(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace();
            Card card = CardService.Instance().SelectedCard();
            // The editor opens only when a card is selected and BeginEdit accepts its id.
            if (card != null && DataStore.Instance().BeginEdit(card.Id))
            {
                EditCardWindow dlg = new EditCardWindow();
                dlg.Owner = Window.GetWindow(this);
                dlg.ShowDialog();
            }
        }

        private void OnMenuButtonClick(object sender, RoutedEventArgs e)
        {
            MenuPopup.IsOpen = true;
            // Removing the handler before adding it keeps exactly one Closed handler, however
            // often the button is clicked.
            MenuPopup.Closed -= OnMenuPopupClosed;
            MenuPopup.Closed += OnMenuPopupClosed;
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Only a Popup sender is closed; other senders are ignored.
            Popup popup = sender as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        private void OnMenuPopupClosed(object sender, EventArgs e)
        {
            // Keeps the toggle button in step with the popup whenever it closes.
            MenuButton.IsChecked = false;
        }

        private void OnCanEditEntry(object sender, CanExecuteRoutedEventArgs e)
        {
            // Editing is disabled while label -3 is selected.
            if (CardService.Instance().SelectedCard() != null && DatabaseManager.Instance().SelectedLabel() != -3)
                e.CanExecute = true;
        }

        private void OnCanShowHistory(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HistoryStore.Instance().Items().Count != 0)
                e.CanExecute = true;
        }

        private void OnCanOpenNavigation(object sender, CanExecuteRoutedEventArgs e)
        {
            // These guards share one rule: the command is disabled while a sync is in progress.
            e.CanExecute = !DataService.Instance().IsSyncing();
        }

        private void OnCanShare(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !DataService.Instance().IsSyncing();
        }

        private void OnCanBackup(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !DataService.Instance().IsSyncing();
        }

        private void OnCanRestore(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !DataService.Instance().IsSyncing();
        }

        private void OnCanReset(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !DataService.Instance().IsSyncing();
        }

        private void AskForFeedback()
        {
            Log.Trace();
            // When feedback is due, Yes to the first question leads to the rating prompt, and any
            // other answer leads to the suggestions prompt.
            if (Feedback.IsDue())
            {
                Analytics.Track(StringTable.Get(-30464471));

                if (MessageBoxHelper.ShowYesNo(string.Format(StringTable.Get(-30465468), StringTable.Get(-30464452), Localizer.Get(StringTable.Get(-30464489))),
                        StringTable.Get(-30529754), Localizer.Get(StringTable.Get(-30464399)), Localizer.Get(StringTable.Get(-30464448)),
                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    AskForRating();
                    return;
                }
                AskForSuggestions();
            }
        }

        private void AskForRating()
        {
            Log.Trace();
            Analytics.Track(StringTable.Get(-30464424));

            MessageBoxResult answer = MessageBoxHelper.Show(string.Format(StringTable.Get(-30465468), StringTable.Get(-30464087), Localizer.Get(StringTable.Get(-30464118))),
                StringTable.Get(-30529754), Localizer.Get(StringTable.Get(-30464028)), Localizer.Get(StringTable.Get(-30464006)), Localizer.Get(StringTable.Get(-30464054)),
                MessageBoxImage.Question);
            // The rating answer is stored as 1 for Yes, which also calls OpenRating, 0 for No, and
            // 2 for any other result, such as the third button or closing the box.
            if (answer == MessageBoxResult.Yes)
            {
                Feedback.SetAnswer(1);
                Feedback.OpenRating();
                return;
            }
            if (answer == MessageBoxResult.No)
            {
                Feedback.SetAnswer(0);
                return;
            }
            Feedback.SetAnswer(2);
        }

        private void AskForSuggestions()
        {
            Log.Trace();
            Analytics.Track(StringTable.Get(-30464033));
            // Marked as asked before the question appears, so the answer given does not change
            // that.
            Feedback.MarkAsked();

            if (MessageBoxHelper.ShowYesNo(string.Format(StringTable.Get(-30465468), StringTable.Get(-30464205), Localizer.Get(StringTable.Get(-30464252))),
                    StringTable.Get(-30529754), Localizer.Get(StringTable.Get(-30464226)), Localizer.Get(StringTable.Get(-30464006)),
                    MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                OpenFeedbackPage();
            }
        }

        private void OpenFeedbackPage()
        {
            Log.Trace();
            // The subject starts with one of two table strings, depending on the current language,
            // and gets Major, Minor and Build appended through a format string. For example,
            // version 3.2.1 supplies 3, 2 and 1.
            string subject = TallaTec.Properties.Settings.Default.CurrentLanguage == StringTable.Get(-30530694) ? StringTable.Get(-30464163) : StringTable.Get(-30464141);
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            subject += string.Format(StringTable.Get(-30459678), version.Major, version.Minor, version.Build);
            // Uri.EscapeDataString percent-encodes spaces and reserved characters in the subject
            // before it is placed into the formatted string.
            Browser.Open(string.Format(StringTable.Get(-30459660), Uri.EscapeDataString(subject)));
        }
    }
}
