/*
 * Runs the application's main window: it picks the current label and restores the saved window
 * placement, routes menu and toolbar commands to dialogs and to singleton models, and reacts to
 * the events those models raise. Long jobs such as backup, restore and export are started from a
 * command handler, a wait cursor is shown, and the model's completed or failed event later clears
 * the cursor and reports the outcome. The constructor subscribes to those model events and to
 * settings changes, and OnWindowClosing removes every one of them, so the two lists must be kept
 * in step. AskQuestions shows at most one startup prompt per call, chosen from a fixed priority
 * chain. Closing the window shuts the app down, locks it, or does nothing further, depending on
 * portable mode and settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.IO;
using TallaTec.Models;
using TallaTec.Support;
using Microsoft.Win32;
using System.Windows.Threading;
using TallaTec.Properties;
using System.Reflection;
using TallaTec.Strings;

namespace TallaTec
{
    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static handle to the live window, set in the constructor and reset to null in
        /// OnWindowClosed, so code reading it after the window closes gets null.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// Computed once in the constructor and reused both for the startup prompt in AskQuestions
        /// and for CanGoWindows10, so the answer does not change while the window lives.
        /// </summary>
        public bool _canGoWindows10;

        public MainWindow()
        {
            D.Func();

            Instance = this;
            // Only the initial value comes from here. Later changes to AboveAll reach the window
            // through OnSettingsChanged.
            Topmost = Settings.Default.AboveAll;

            // The current label is settled before InitializeComponent builds the child controls.
            SetCurrentLabel();

            _canGoWindows10 = GoWindows10Model.CanGo();

            InitializeComponent();
            // Points XAML bindings at this window's own members.
            DataContext = this;

            // The models are long-lived singletons and an event keeps a reference to its
            // subscriber. Every subscription here is therefore removed in OnWindowClosing; without
            // that, a closed window would still receive callbacks and stay reachable.
            BackupRestoreModel.Instance.BackupDatabaseCompleted += OnBackupDatabaseCompleted;
            BackupRestoreModel.Instance.BackupDatabaseFailed += OnBackupDatabaseFailed;
            BackupRestoreModel.Instance.RestoreDatabaseCompleted += OnRestoreDatabaseCompleted;
            BackupRestoreModel.Instance.RestoreDatabaseFailed += OnRestoreDatabaseFailed;

            ExportImportModel.Instance.ExportDatabaseStarted += OnExportDatabaseStarted;
            ExportImportModel.Instance.ExportDatabaseCompleted += OnExportDatabaseCompleted;
            ExportImportModel.Instance.ExportDatabaseFailed += OnExportDatabaseFailed;

            Settings.Default.PropertyChanged += OnSettingsChanged;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();

            base.OnSourceInitialized(e);
            // Applied once the native window source exists rather than in the constructor. The
            // placement is captured back into settings in OnWindowClosing.
            WindowPlacement.SetPlacement(this, Settings.Default.MainWindowPlacement);
        }

        private void SetCurrentLabel()
        {
            D.Func();

            // A DefaultLabel of 0 means no default is set, so the last used label is taken. For
            // example, DefaultLabel 0 with LastUsedLabel 5 gives id 5, while DefaultLabel 3 gives
            // id 3 whatever was last used.
            var id = Settings.Default.DefaultLabel == 0 ? Settings.Default.LastUsedLabel : Settings.Default.DefaultLabel;

            // SetCurrentLabelId can leave CurrentLabelId different from the requested id. The
            // comparison below detects that and falls back to -1.
            LabelListModel.Instance.SetCurrentLabelId(id);

            // default label may have been deleted
            if (LabelListModel.Instance.CurrentLabelId != id)
                LabelListModel.Instance.SetCurrentLabelId(-1);
        }

        /// <summary>
        /// The else-if chain shows at most one prompt per call, in priority order: cloud setup,
        /// cloud reconfiguration, out-of-sync warning, expiring cards, platform upgrade offer,
        /// update check, then news. Each dialog is queued with BeginInvoke at Normal priority, so
        /// it runs after the current dispatcher work finishes and not inside this call. The update
        /// check is the exception and starts directly.
        /// </summary>
        public void AskQuestions()
        {
            D.Func();

            if (Settings.Default.UiConfigureCloudSync)
            {
                // The flag is cleared and saved before the authentication test, so the setup offer
                // happens only once, even when the user is already authenticated and nothing is
                // shown.
                Settings.Default.UiConfigureCloudSync = false;
                Settings.Default.Save();
                if (CloudModel.Instance.Cloud.IsAuthenticated())
                    return;

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ConfigureCloudSync));
            }
            else if (CloudModel.Instance.ShouldReconfigure)
            {
                // Cleared before queueing so a later call does not ask again. The lambda reads
                // ReconfigureMessage when it runs, not when it is queued.
                CloudModel.Instance.ShouldReconfigure = false;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                    () => ConfigureCloudSync(CloudModel.Instance.ReconfigureMessage)));
            }
            else if (SyncModel.Instance.ShouldWarnOutOfSync())
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(WarnOutOfSync));
            }
            else if (ExpiringCardsModel.ShouldWarnExpiringCards())
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(WarnExpiringCards));
            }
            else if (!Settings.Default.DontShowGoWindows10 && _canGoWindows10 && GoWindows10Model.ShouldAskToGo())
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(GoWindows10));
            }
            else if (Settings.Default.CheckForUpdatesAtStartup &&
                Settings.Default.LastCheckForUpdate.AddHours(12) < DateTime.Now && !MiscUtils.IsUwp())
            {
                // Reached only when startup checks are enabled, outside UWP, and at least 12 hours
                // have passed since the last check. For example, if the last check was at 08:00,
                // at 19:00 the value 20:00 is not earlier than now and the branch is skipped; at
                // 21:00 it runs. The handler is attached before the check starts so its completion
                // is not missed, and the handler removes itself.
                UpdateModel.Instance.CheckForUpdatesCompleted += OnCheckForUpdatesCompleted;
                UpdateModel.Instance.CheckForUpdates(false);
            }
            else if (MiscUtils.IsUwp() && WhatsNewModel.Instance.ShouldShowNews())
            {
                // News is shown only in UWP builds, the same builds in which the update branch
                // above is skipped.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ShowNews));
            }
        }

        private void GoWindows10()
        {
            D.Func();

            // Reached from the startup prompt and also from the explicit command handler further
            // down.
            var dialog = new GoWindows10Dialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }

        private void WarnOutOfSync()
        {
            D.Func();

            MessageBox.Show(StringModel.GetString("out_of_sync_warning"), "TallaTec",
                MessageBoxButton.OK, MessageBoxImage.Exclamation);

            // Once the user acknowledges the warning, the sync progress control's resolve action
            // is invoked directly, with this window as sender and null event args.
            _syncProgressControl.OnResolveButtonClick(this, null);
        }

        private void WarnExpiringCards()
        {
            D.Func();

            if (MessageBox.Show(
                    StringModel.GetString("expiring_cards_warning"), "TallaTec",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation
                ) == MessageBoxResult.Yes)
            {
                // Only a Yes answer switches the current label to the fixed id -8 and cancels any
                // active search in the card list. Any other answer leaves the view as it is.
                LabelListModel.Instance.SetCurrentLabelId(-8);
                _cardListControl.CancelSearch();
            }
        }

        private void OnCheckForUpdatesCompleted()
        {
            D.Func();

            // Unsubscribing first makes one automatic check produce at most one dialog. The dialog
            // is built with false here and with true by the manual command.
            UpdateModel.Instance.CheckForUpdatesCompleted -= OnCheckForUpdatesCompleted;

            if (UpdateModel.Instance.IsUpdateAvailable)
            {
                var dialog = new CheckForUpdatesDialog(false);
                dialog.Owner = Window.GetWindow(this);
                dialog.ShowDialog();
            }
        }

        private void ConfigureCloudSync()
        {
            // Supplies the default query text. The reconfiguration path passes its own message to
            // the overload instead.
            ConfigureCloudSync(StringModel.GetString("configure_cloud_sync_query"));
        }

        private void ConfigureCloudSync(string message)
        {
            D.Func();

            // Pending setting changes are persisted before the modal message box blocks.
            Settings.Default.Save();

            if (MessageBox.Show(message,
                "TallaTec", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                return;

            // Only an OK answer marks the setup task as done and opens the options dialog on tab
            // 0. Cancel leaves everything unchanged.
            SetupModel.Instance.SetTaskDone("cloud_sync_task", true);
            ShowOptions(0);
        }

        private void ShowNews()
        {
            D.Func();

            var dialog = new WhatsNewDialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Runs before the window goes away. It detaches every handler attached in the constructor
        /// and also the update handler, in case an automatic update check is still pending, and
        /// then stores the current placement.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            D.Func();

            Settings.Default.PropertyChanged -= OnSettingsChanged;
            UpdateModel.Instance.CheckForUpdatesCompleted -= OnCheckForUpdatesCompleted;

            BackupRestoreModel.Instance.BackupDatabaseCompleted -= OnBackupDatabaseCompleted;
            BackupRestoreModel.Instance.BackupDatabaseFailed -= OnBackupDatabaseFailed;
            BackupRestoreModel.Instance.RestoreDatabaseCompleted -= OnRestoreDatabaseCompleted;
            BackupRestoreModel.Instance.RestoreDatabaseFailed -= OnRestoreDatabaseFailed;

            ExportImportModel.Instance.ExportDatabaseStarted -= OnExportDatabaseStarted;
            ExportImportModel.Instance.ExportDatabaseCompleted -= OnExportDatabaseCompleted;
            ExportImportModel.Instance.ExportDatabaseFailed -= OnExportDatabaseFailed;

            Settings.Default.MainWindowPlacement = WindowPlacement.GetPlacement(this);
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            D.Func();

            // Cleared first, so anything reached from the steps below already sees no main window.
            Instance = null;

            // Nothing happens while the database is locked. When it is unlocked, portable mode
            // shuts down the whole application, otherwise LockIfWindowClosed locks it with
            // Lock(true), and if neither applies nothing further happens here.
            if (WindowModel.Instance.IsUnlocked)
            {
                if (DatabaseModel.Instance.IsPortable)
                {
                    Application.Current.Shutdown();
                }
                else if (Settings.Default.LockIfWindowClosed)
                {
                    WindowModel.Instance.Lock(true);
                }
            }
        }

        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            D.Func(e.PropertyName);

            // Only AboveAll is acted on; every other property change is ignored.
            if (e.PropertyName == "AboveAll")
                Topmost = Settings.Default.AboveAll;
        }

        private void OnAddCardCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // Adding a card takes two steps: pick a template, then edit. Cancelling either step
            // ends the command with no card selected and no rating prompt.
            var dialog = new SelectTemplateDialog();
            dialog.Owner = Window.GetWindow(this);

            if (dialog.ShowDialog() == true)
            {
                // The edit model is primed with the chosen template before the editor window is
                // constructed.
                EditCardModel.Instance.EditNewCard(dialog.TemplateId);

                var addCardDialog = new EditCardWindow();
                addCardDialog.Owner = Window.GetWindow(this);

                if (addCardDialog.ShowDialog() == true)
                {
                    // -1 is the fallback label used if the current label does not contain the new
                    // card.
                    SelectNewCard(addCardDialog.CardId, -1);
                    RateApp();
                }
            }
        }

        private void SelectNewCard(int cardId, int fallbackLabelId)
        {
            D.Func();

            // An id that yields no card does nothing. Otherwise, if the current label lacks the
            // card, the view first switches to fallbackLabelId and then selects the card.
            var card = Model.Instance.GetCard(cardId);
            if (card != null)
            {
                if (!LabelListModel.Instance.CurrentLabel.ContainsCard(card))
                    LabelListModel.Instance.SetCurrentLabelId(fallbackLabelId);

                CardListModel.Instance.SetCurrentCardId(cardId);
            }
        }

        private void OnAddNoteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // Notes skip the template step and go straight to the editor.
            EditCardModel.Instance.EditNewNote();

            var dialog = new EditCardWindow();
            dialog.Owner = Window.GetWindow(this);

            if (dialog.ShowDialog() == true)
            {
                SelectNewCard(dialog.CardId, -1);
                RateApp();
            }
        }

        private void OnAddLabelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new AddLabelDialog();
            dialog.Owner = Window.GetWindow(this);

            // A label is created only on OK, from the dialog's name, color and pin-to-top flag.
            if (dialog.ShowDialog() == true)
                LabelListModel.Instance.AddLabel(dialog.LabelName, dialog.LabelColor, dialog.IsPinToTop);
        }

        private void OnAddTemplateCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            EditCardModel.Instance.EditNewTemplate();

            var dialog = new EditCardWindow();
            dialog.Owner = Window.GetWindow(this);
            // Templates fall back to label -2 instead of -1, and unlike cards and notes they do
            // not trigger the rating prompt.
            if (dialog.ShowDialog() == true)
                SelectNewCard(dialog.CardId, -2);
        }

        private void OnExportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // Passes null as the second argument and "database" as the third. Progress comes back
            // through the ExportDatabase events handled below.
            ExportUtils.ExportCards(Window.GetWindow(this), null, "database");
        }

        private void OnExportDatabaseStarted(string fileName)
        {
            D.Func();

            // Mouse.OverrideCursor applies to the whole application until the completed or failed
            // handler resets it to null.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void OnExportDatabaseCompleted(string fileName)
        {
            D.Func();

            Mouse.OverrideCursor = null;
            // The OK button is labelled with the show command. Choosing it opens the folder that
            // contains the exported file, found with Path.GetDirectoryName.
            if (CustomMessageBox.ShowOKCancel(StringModel.GetString("data_exported_message") + "\n" + fileName +
                "\n\n" + StringModel.GetString("export_warning_message"), "TallaTec", StringModel.GetString("show_command"),
                StringModel.GetString("close_command"), MessageBoxImage.Asterisk) == MessageBoxResult.OK)
            {
                Process.Start(Path.GetDirectoryName(fileName));
            }
        }

        private void OnExportDatabaseFailed(string error)
        {
            D.Func();

            Mouse.OverrideCursor = null;

            // The error text from the model is shown unchanged.
            MessageBox.Show(error, StringModel.GetString("error_title"),
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnImportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new ImportDialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }

        private void OnSyncCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // When syncing is not possible, the user is offered cloud setup instead.
            if (CloudModel.Instance.Cloud.CanSync())
            {
                // CheckConnection runs first and shows an error when offline. If a sync is already
                // running, nothing starts and no message appears.
                if (CheckConnection() && !SyncModel.Instance.IsSynchronizing)
                    SyncModel.Instance.SyncDatabase();
            }
            else
            {
                ConfigureCloudSync();
            }
        }

        private bool CheckConnection()
        {
            D.Func();

            // Returns false after telling the user there is no connection, so callers only need to
            // test the result.
            if (!ConnectivityUtils.IsConnected())
            {
                MessageBox.Show(StringModel.GetString("no_connection_error"),
                    StringModel.GetString("error_title"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return false;
            }

            return true;
        }

        private void OnLockCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // The static flag is set before locking. This path uses Lock(false), while closing the
            // window uses Lock(true).
            LockWindow.LockedByUser = true;
            WindowModel.Instance.Lock(false);
        }

        private void OnCloseWindowCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // Closing triggers OnWindowClosing and OnWindowClosed, so this can also lock the
            // database or shut the app down.
            Close();
        }

        private void OnExitAppCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            App.ExitApp();
        }

        private void CanExitApp(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled in portable mode, where closing the window already shuts the app down
            // through OnWindowClosed.
            e.CanExecute = !DatabaseModel.Instance.IsPortable;
        }

        private void OnChangePasswordCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // The new password is asked for only after the current one has been entered correctly.
            if (EnterCurrentPassword())
            {
                ChangePassword();
            }
        }

        private void OnGeneratorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new GeneratePasswordDialog();
            // The OK button is relabelled as copy. On OK the generated password goes to the
            // clipboard with the flag set to false.
            dialog.OkButton = StringModel.GetString("copy_command");

            dialog.Owner = Window.GetWindow(this);

            if (dialog.ShowDialog() == true)
            {
                ClipboardModel.Instance.CopyToClipboard(dialog.Password, false);
            }
        }

        private void OnPasswordHistoryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new HistoryDialog();
            // The generator's history is shown as is. It is cleared only when the dialog reports
            // ShouldClear after closing.
            dialog.Values = PasswordGenerator.Instance.History;
            dialog.Prompt = StringModel.GetString("passwords_prompt");
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();

            if (dialog.ShouldClear)
                PasswordGenerator.Instance.ClearHistory();
        }

        private bool EnterCurrentPassword()
        {
            D.Func();

            // Returns false silently on cancel, or after an error message when the text differs
            // from the open database's password. Only exact string equality passes.
            var enterOldDialog = new EnterPasswordDialog();
            enterOldDialog.Owner = Window.GetWindow(this);
            enterOldDialog.Prompt = StringModel.GetString("enter_current_password_prompt");

            if (enterOldDialog.ShowDialog() == true)
            {
                if (enterOldDialog.Password == DatabaseModel.Instance.Password)
                    return true;

                MessageBox.Show(StringModel.GetString("wrong_password_error"), StringModel.GetString("error_title"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            return false;
        }

        private void ChangePassword()
        {
            D.Func();

            var setPasswordDialog = new SetPasswordDialog();
            setPasswordDialog.Owner = Window.GetWindow(this);
            setPasswordDialog.Title = StringModel.GetString("change_password_title");

            if (setPasswordDialog.ShowDialog() == true)
            {
                // Captured before the change because ChangeCloudPassword needs the previous
                // password, which DatabaseModel no longer holds after the next line.
                var oldPassword = DatabaseModel.Instance.Password;

                DatabaseModel.Instance.ChangePassword(setPasswordDialog.Password);

                // The cloud copy is updated only when syncing is possible. The closing message
                // asks the user to change the password on other devices as well.
                if (CloudModel.Instance.Cloud.CanSync())
                    SyncModel.Instance.ChangeCloudPassword(oldPassword);

                MessageBox.Show(StringModel.GetString("password_changed_message") + "\n\n" +
                    StringModel.GetString("change_password_on_all_devices_message"),
                    "TallaTec", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void OnBackupCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new SaveFileDialog();
            var date = DateTime.Now;
            // The D2 format pads to two digits, so month 3 becomes "03" and day 9 becomes "09".
            // The year is left unpadded, and the width of 2 changes nothing once D2 has produced
            // two digits.
            dialog.FileName = $"TallaTec_{date.Year}-{date.Month,2:D2}-{date.Day,2:D2}";
            dialog.DefaultExt = ".db";
            dialog.Filter = "TallaTec databases|*.db";

            if (dialog.ShowDialog() == true)
            {
                BackupRestoreModel.Instance.BackupDatabase(dialog.FileName);
                // The wait cursor is cleared by OnBackupDatabaseCompleted or
                // OnBackupDatabaseFailed.
                Mouse.OverrideCursor = Cursors.Wait;
            }
        }

        private void OnBackupDatabaseCompleted(string fileName)
        {
            D.Func();

            Mouse.OverrideCursor = null;

            if (CustomMessageBox.ShowOKCancel(StringModel.GetString("database_saved_message") + "\n" + fileName,
                "TallaTec", StringModel.GetString("show_command"), StringModel.GetString("close_command"),
                MessageBoxImage.Asterisk) == MessageBoxResult.OK)
            {
                Process.Start(Path.GetDirectoryName(fileName));
            }
        }

        private void OnBackupDatabaseFailed(string error)
        {
            D.Func();

            Mouse.OverrideCursor = null;

            MessageBox.Show(error, StringModel.GetString("error_title"),
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnRestoreCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new OpenFileDialog();
            dialog.DefaultExt = ".db";
            dialog.Filter = "TallaTec databases (.db)|*.db";

            if (dialog.ShowDialog() == true)
            {
                // The file's magic is checked before any confirmation. A file that fails the check
                // only produces a format error and is never restored.
                if (DatabaseCipher.CheckFileMagic(dialog.FileName))
                {
                    if (MessageBox.Show(StringModel.GetString("confirm_restore_query"), "TallaTec",
                        MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Starts the restore with true as its second argument. Its completed or
                        // failed handler clears the wait cursor set below.
                        BackupRestoreModel.Instance.RestoreDatabase(dialog.FileName, true);
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                else
                {
                    MessageBox.Show(StringModel.GetString("wrong_database_format_error"),
                        StringModel.GetString("error_title"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnRestoreDatabaseCompleted(string fileName)
        {
            D.Func();

            Mouse.OverrideCursor = null;

            // After a successful restore the database is locked with Lock(false), the same call
            // the lock command uses, and then this window closes.
            WindowModel.Instance.Lock(false);

            Close();
        }

        private void OnRestoreDatabaseFailed(string error)
        {
            D.Func();

            Mouse.OverrideCursor = null;

            MessageBox.Show(error, StringModel.GetString("error_title"),
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnEraseDataCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // Both confirmations must be answered OK; any other answer at either step stops before
            // anything is erased.
            if (MessageBox.Show(StringModel.GetString("erase_data_text"), "TallaTec",
                MessageBoxButton.OKCancel, MessageBoxImage.Hand) != MessageBoxResult.OK)
                return;

            if (CustomMessageBox.ShowOKCancel(StringModel.GetString("delete_all_data_query"), "TallaTec",
                StringModel.GetString("delete_command"), StringModel.GetString("cancel_button"),
                MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            // The erase is started with true, and the wait cursor is set only after it has been
            // started.
            EraseDataModel.Instance.EraseData(true);
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void OnSetupCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // Only sets the model's IsShowTasks flag; no dialog is opened here.
            SetupModel.Instance.IsShowTasks = true;
        }

        private void OnOptionsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // The rating prompt may follow once the options dialog has closed.
            ShowOptions();
            RateApp();
        }

        private void ShowOptions(int tab = 0)
        {
            // The tab index is forwarded to the dialog; 0 is used when no index is given.
            var dialog = new OptionsDialog(tab);
            dialog.Owner = Window.GetWindow(this);

            dialog.ShowDialog();
        }

        private void OnSortingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new SortingDialog();
            dialog.Sorting = Settings.Default.Sorting;
            dialog.Owner = Window.GetWindow(this);

            // Acts only when the dialog returns OK and the sorting actually changed. It then
            // stores the value and calls Model.Instance.SimulateUpdate.
            if (dialog.ShowDialog() == true && Settings.Default.Sorting != dialog.Sorting)
            {
                Settings.Default.Sorting = dialog.Sorting;
                Model.Instance.SimulateUpdate();
            }
        }

        private void OnDashboardCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new DashboardDialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();

            // The dashboard reports one follow-up operation, which runs after the dialog has
            // closed. OpArg is a label id for ShowLabel and a tab index for ShowOptions, and any
            // other Op does nothing. The reused handlers ignore their arguments, so null is
            // passed.
            switch (dialog.Op)
            {
                case DashboardDialog.OpType.ChangePassword:
                    OnChangePasswordCommand(this, null);
                    break;

                case DashboardDialog.OpType.ShowLabel:
                    LabelListModel.Instance.SetCurrentLabelId(dialog.OpArg);
                    break;

                case DashboardDialog.OpType.CheckPasswords:
                    OnCheckPasswordsCommand(null, null);
                    break;

                case DashboardDialog.OpType.ShowOptions:
                    ShowOptions(dialog.OpArg);
                    break;
            }
        }

        private void OnCheckPasswordsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // Switches to the fixed label id -13 first, then starts the password check in the
            // compromised-passwords control.
            LabelListModel.Instance.SetCurrentLabelId(-13);
            _compromisedPasswordsControl.CheckPasswords();
        }

        private void OnHelpCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // The event is tracked before the support page is opened.
            Analytics.Track("help");
            MiscUtils.OpenUrl("https://vault-app.example/support");
        }

        private void OnGoWindows10Command(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            GoWindows10();
        }

        private void OnAboutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new AboutDialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }

        private void OnYouTubeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            MiscUtils.OpenUrl("https://www.youtube.com/c/TallaTec");
        }

        private void OnFacebookCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            MiscUtils.OpenUrl("https://www.facebook.com/tallatec/");
        }

        private void OnCheckForUpdatesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // A manual check detaches the startup handler, so a still-pending automatic check
            // cannot open a second update dialog.
            UpdateModel.Instance.CheckForUpdatesCompleted -= OnCheckForUpdatesCompleted;

            var dialog = new CheckForUpdatesDialog(true);
            dialog.Owner = Window.GetWindow(this);

            dialog.ShowDialog();
        }

        private void CanCheckForUpdates(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts as false, so the command stays disabled in UWP builds.
            if (!MiscUtils.IsUwp())
            {
                e.CanExecute = true;
            }
        }
        private void CanGoWindows10(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when GoWindows10Model.CanGo returned true in the constructor.
            if (_canGoWindows10)
            {
                e.CanExecute = true;
            }
        }
        private void OnSearchCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            _cardListControl.OnSearchCommand();
        }

        public void OnEditCardCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // Nothing opens when no card is selected or when EditCard returns false for that card.
            var card = CardListModel.Instance.CurrentCard;
            if (card != null && EditCardModel.Instance.EditCard(card.Id))
            {
                var dialog = new EditCardWindow();
                dialog.Owner = Window.GetWindow(this);

                dialog.ShowDialog();
            }
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            _addPopup.IsOpen = true;
            // Removing before adding keeps exactly one subscription, however often the button is
            // clicked.
            _addPopup.Closed -= OnAddPopupClosed;
            _addPopup.Closed += OnAddPopupClosed;
        }

        private void OnAddPopupClosed(object sender, EventArgs e)
        {
            // Unchecks the toggle button whenever the popup closes, including when it closes
            // without a choice.
            _addButton.IsChecked = false;
        }

        private void OnPopupButtonClick(object sender, RoutedEventArgs e)
        {
            // The popup closes only when the handler's sender is a Popup; any other sender is
            // ignored.
            if (sender is Popup popup)
                popup.IsOpen = false;
        }

        private void CanEditCard(object sender, CanExecuteRoutedEventArgs e)
        {
            // Editing requires a selected card and a current label id other than -3.
            if (CardListModel.Instance.CurrentCard != null && LabelListModel.Instance.CurrentLabelId != -3)
                e.CanExecute = true;
        }

        private void CanPasswordHistory(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the generator's history holds at least one entry.
            if (PasswordGenerator.Instance.History.Count != 0)
                e.CanExecute = true;
        }

        private void CanImport(object sender, CanExecuteRoutedEventArgs e)
        {
            // Import, export, backup, restore and erase share the same rule: each is disabled
            // while a sync is running.
            e.CanExecute = !SyncModel.Instance.IsSynchronizing;
        }

        private void CanExport(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !SyncModel.Instance.IsSynchronizing;
        }

        private void CanBackup(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !SyncModel.Instance.IsSynchronizing;
        }

        private void CanRestore(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !SyncModel.Instance.IsSynchronizing;
        }

        private void CanEraseData(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !SyncModel.Instance.IsSynchronizing;
        }

        private void RateApp()
        {
            D.Func();

            // Runs only when RateAppModel asks for it. A Yes answer leads to the liking path, and
            // any other result leads to the disliking path.
            if (RateAppModel.ShouldAskToRate())
            {
                Analytics.Track("like_app_query");

                if (CustomMessageBox.ShowYesNo($@"¯\_(ツ)_/¯" + "\n\n" + StringModel.GetString("like_rate_app_query"),
                    "TallaTec", StringModel.GetString("yes_button"), StringModel.GetString("not_really_button"),
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    OnUserLikeApp();
                }
                else
                {
                    OnUserDontLikeApp();
                }
            }
        }

        private void OnUserLikeApp()
        {
            D.Func();

            Analytics.Track("like_app");

            var reply = CustomMessageBox.ShowYesNoCancel("ヽ(•‿•)ノ  ★★★★★" + "\n\n" +
                StringModel.GetString("glad_rate_app_query"),
                "TallaTec", StringModel.GetString("rate_app_button"), StringModel.GetString("no_button"),
                StringModel.GetString("later_button"), MessageBoxImage.Question);

            if (reply == MessageBoxResult.Yes)
            {
                // The reply is recorded as 1 for Yes, which also opens the rating, 0 for No, and 2
                // for any other result, such as the later button.
                RateAppModel.OnRateAppQueryReply(1);
                RateAppModel.RateApp();
            }
            else if (reply == MessageBoxResult.No)
            {
                RateAppModel.OnRateAppQueryReply(0);
            }
            else
            {
                RateAppModel.OnRateAppQueryReply(2);
            }
        }

        private void OnUserDontLikeApp()
        {
            D.Func();

            Analytics.Track("dont_like_app");

            // The dislike is recorded before the feedback offer, whatever the user answers next.
            RateAppModel.OnUserDoNotLikeApp();

            if (CustomMessageBox.ShowYesNo($@"(•_•;)" + "\n\n" + StringModel.GetString("pity_rate_app_query"),
                "TallaTec", StringModel.GetString("write_button"),
                StringModel.GetString("no_button"), MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {

                WriteFeedback();
            }
        }

        private void WriteFeedback()
        {
            D.Func();

            // The subject is localized for the "ru" language setting, and English is used for
            // every other language.
            var subject = Settings.Default.CurrentLanguage == "ru" ? "Отзыв: TallaTec для Windows в" : "Feedback: TallaTec for Windows v";

            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Only the major, minor and build parts are appended; the revision part is dropped.
            subject += $"{ver.Major}.{ver.Minor}.{ver.Build}";

            // Uri.EscapeDataString percent-encodes spaces and non-ASCII letters so the subject
            // stays a valid query value.
            MiscUtils.OpenUrl($"mailto:support@vault-app.example?subject={Uri.EscapeDataString(subject)}");
        }
    }
}
