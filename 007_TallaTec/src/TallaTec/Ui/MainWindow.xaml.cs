/*
 * Hosts the main window and reacts to its menu and toolbar commands. Most handlers open a modal
 * dialog owned by this window and, when the user confirms, pass the result to shared singleton
 * models such as the label list, card list, edit-card model and database manager. The constructor
 * records the window in Instance, applies the AboveAll setting and subscribes to export and
 * settings events, and OnWindowClosing removes those subscriptions again. AskQuestions picks at
 * most one startup prompt in a fixed priority order and runs it through AsyncUtils.Call. The
 * CanExecute handlers enable commands only when their condition holds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using TallaTec.Support;
using TallaTec.Models;
using TallaTec.Ui.Models;
using TallaTec.Database;
using TallaTec.Ui.Dialogs;
using TallaTec.Ui.Options;
using TallaTec.Database.Xml;
using TallaTec.Strings;

namespace TallaTec.Ui
{
    /// <summary>
    /// The main window with the label list, the card list and the card view
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static readonly, so it is fetched once when the class is first used and is shared by
        /// every MainWindow instance.
        /// </summary>
        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

        /// <summary>
        /// Set once in the constructor and read by AskQuestions and CanGoWindows10, so a later
        /// change in GoWindows10Model.CanGo is not seen by this window.
        /// </summary>
        public bool _canGoWindows10;

        // Template IDs from TemplateManager
        private const int WEB_ACCOUNT_TEMPLATE_ID = 102;
        /// <summary>
        /// Template IDs used by the quick-add commands, which skip the template picker;
        /// OnAddCardCommand instead takes its ID from SelectTemplateDialog.
        /// </summary>
        private const int CREDIT_CARD_TEMPLATE_ID = 101;
        private const int ID_PASSPORT_TEMPLATE_ID = 105;
        private const int TOTP_TEMPLATE_ID = 120;

        /// <summary>
        /// Assigned in the constructor and set back to null in OnWindowClosed, so it is null while
        /// no main window is open and otherwise holds the most recently constructed one.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// Every subscription made here is removed in OnWindowClosing, so a new subscription added
        /// here needs a matching removal there. DataContext is set to the window itself, so XAML
        /// bindings resolve against this class's own members.
        /// </summary>
        public MainWindow()
        {
            D.Func();
            
            // Set the running instance
            Instance = this;

            // Set maximum window height
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            
			// Keep the window above all others when needed
			Topmost = Properties.Settings.Default.AboveAll;
			
            _canGoWindows10 = GoWindows10Model.CanGo();

            // Load the window resources
            InitializeComponent();

            // Set the data context
            this.DataContext = this;

			// These three handlers set and clear the application-wide wait cursor around an export
			// and report its outcome.
			DS.DatabaseModelProxy.ExportDatabaseStarted += OnExportDatabaseStarted;
			DS.DatabaseModelProxy.ExportDatabaseCompleted += OnExportDatabaseCompleted;
			DS.DatabaseModelProxy.ExportDatabaseFailed += OnExportDatabaseFailed;

            // OnSettingsChanged reacts only to the AboveAll property.
            Properties.Settings.Default.PropertyChanged += OnSettingsChanged;
        }

        /// <summary>
        /// Placement is restored here rather than in the constructor because WPF raises
        /// SourceInitialized once the native window handle exists. The placement is saved again in
        /// OnWindowClosing.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            
            base.OnSourceInitialized(e);

            // Set main window placement
            WindowPlacement.SetPlacement(this, Properties.Settings.Default.MainWindowPlacement);
        }
        
        /// <summary>
        /// Priority chain: cloud-sync setup, then out-of-sync warning, then expiring cards, then
        /// the GoWindows10 offer, then the update check. The first four branches return as soon as
        /// their condition matches. The update branch returns only when a check is actually
        /// started. The cloud-switch warning at the end is reached only when no earlier branch
        /// returned.
        /// </summary>
        public void AskQuestions()
        {
			D.Func();
			
            if (Properties.Settings.Default.UiConfigureCloudSync)
            {
                // The flag is cleared and saved before any prompt appears, so this question comes
                // up at most once even if the user never answers it.
                Properties.Settings.Default.UiConfigureCloudSync = false;
                Properties.Settings.Default.Save();

                // If the cloud was already authenticated, nothing is shown, but the method still
                // returns. The later prompts then wait for the next call.
                if (!DS.DatabaseModel.Cloud.WasAuthenticated)
                {
                    AsyncUtils.Call(ConfigureCloudSync);
                }
                return;
            }
            else if (DS.DatabaseModel.ShouldWarnOutOfSync())
            {
				AsyncUtils.Call(() => { WarnOutOfSync(); });
                return;
            }
            else if (ExpiringCardsModel.ShouldWarnExpiringCards())
            {
                AsyncUtils.Call(() => { WarnExpiringCards(); });
                return;
            }
            else if (!Properties.Settings.Default.DontShowGoWindows10
                     && _canGoWindows10 && GoWindows10Model.ShouldAskToGo())
            {
                AsyncUtils.Call(() => { GoWindows10(); });
                return;
            }
            else if (Properties.Settings.Default.CheckForUpdatesAtStartup)
            {
                // Example: if the last check was 10 hours ago, LastCheckForUpdate + 12h is still 2
                // hours in the future. The condition is false, no check starts, and control falls
                // through to the cloud-switch test.
                if (Properties.Settings.Default.LastCheckForUpdate.AddHours(12) < DateTime.Now
                    && !MiscUtils.IsUwp())
                {
                    // This subscription is removed in OnCheckForUpdatesCompleted,
                    // OnCheckForUpdatesCommand and OnWindowClosing, whichever runs first.
                    UpdateModel.Instance.CheckForUpdatesCompleted += OnCheckForUpdatesCompleted;
                    UpdateModel.Instance.CheckForUpdates(false);
                    return;
                }
            }
            
            if (DS.Cloud.ShouldWarnSwitch)
            {
                AsyncUtils.Call(() => { WarnCloudSwitch(); });
            }
        }

        /// <summary>
        /// Shows no message of its own; it hands the issue to the sync progress control.
        /// </summary>
        private void WarnCloudSwitch()
        {
            D.Func();
            _syncProgressControl.ResolveError();
        }

        private bool ShouldMigrateGen1()
        {
            return Properties.Settings.Default.MigrateGen1;
        }

        /// <summary>
        /// The flag is cleared after the dialog closes, whatever the dialog returned, so the
        /// migration dialog is shown only once.
        /// </summary>
        private void MigrateGen1()
        {
            D.Func();
            
            var dialog = new Dialogs.MigrateGen1Dialog { Owner = this };
            dialog.ShowDialog();

            // Clear the flag
            Properties.Settings.Default.MigrateGen1 = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Reached both from AskQuestions and from the GoWindows10 command.
        /// </summary>
        private void GoWindows10()
        {
            D.Func();
            
            var dialog = new GoWindows10Dialog { Owner = this };
            dialog.ShowDialog();
        }

        /// <summary>
        /// The message box is modal, so ResolveError runs only after the user dismisses the
        /// warning.
        /// </summary>
        private void WarnOutOfSync()
        {
			D.Func();
			
            WPFCustomMessageBox.CustomMessageBox.Show(this, 
                StringModel.GetString("out_of_sync_warning"), 
                DS.DatabaseModel.DisplayName, 
                MessageBoxButton.OK, MessageBoxImage.Warning);

            // Show the unresolved issue
            _syncProgressControl.ResolveError();
        }

        private void WarnExpiringCards()
        {
            D.Func();
            
			if (WPFCustomMessageBox.CustomMessageBox.Show(this, 
                    StringModel.GetString("expiring_cards_warning"), 
                    DS.DatabaseModel.DisplayName, 
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
			    // On Yes, the current label becomes -8 and any active search is cancelled, so the
			    // card list shows that label's cards rather than search results.
			    LabelListModel.Instance.SetCurrentLabelId(-8);
                _cardListControl.CancelSearch();
            }
        }

        private void OnCheckForUpdatesCompleted()
        {
			D.Func();
			
            // Unsubscribing first makes this run once per subscription made in AskQuestions. If no
            // update is available, nothing is shown.
            UpdateModel.Instance.CheckForUpdatesCompleted -= OnCheckForUpdatesCompleted;
            
            if (UpdateModel.Instance.IsUpdateAvailable)
            {
                var dialog = new Dialogs.CheckForUpdatesDialog(false) { Owner = this };
                dialog.ShowDialog();
            }
        }

        private void ConfigureCloudSync()
        {
            ConfigureCloudSync(StringModel.GetString("configure_cloud_sync_query"));
        }

        /// <summary>
        /// Settings are saved before the prompt. On OK, the setup task is marked done and the cloud
        /// dialog is opened through the command handler; that handler does not use its arguments.
        /// </summary>
        private void ConfigureCloudSync(string message)
        {
            D.Func();
            
            Properties.Settings.Default.Save();

            if (WPFCustomMessageBox.CustomMessageBox.Show(this,
                                                          message,
                                                          DS.DatabaseModel.DisplayName,
                                                          MessageBoxButton.OKCancel, MessageBoxImage.Warning) ==
                MessageBoxResult.OK)
            {
                SetupModel.Instance.SetTaskDone(SetupModel.CLOUD_SYNC_TASK, true);
                OnConfigureCloudCommand(null, null);
            }
        }

        /// <summary>
        /// The settings object is static, so without these removals it would keep a reference to
        /// the closed window and keep calling its handlers. Placement is read here, while the
        /// window still exists, rather than in Closed.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
			D.Func();
			
            // Remove the listener
            TallaTec.Properties.Settings.Default.PropertyChanged -= OnSettingsChanged;
            UpdateModel.Instance.CheckForUpdatesCompleted -= OnCheckForUpdatesCompleted;

			DS.DatabaseModelProxy.ExportDatabaseStarted -= OnExportDatabaseStarted;
			DS.DatabaseModelProxy.ExportDatabaseCompleted -= OnExportDatabaseCompleted;
			DS.DatabaseModelProxy.ExportDatabaseFailed -= OnExportDatabaseFailed;
			
			Properties.Settings.Default.MainWindowPlacement = WindowPlacement.GetPlacement(this);
        }
        
        /// <summary>
        /// Runs after Closing. Nothing further happens while the window model is locked. When it is
        /// unlocked, portable mode shuts the application down; otherwise LockIfWindowClosed decides
        /// whether to lock, passing true, whereas OnLockCommand passes false.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs evt)
        {
            D.Func();
            
            Instance = null;

            if (WindowModel.Instance.IsUnlocked)
            {
                if (DatabaseUtils.IsPortable)
                {
                    Application.Current.Shutdown();
                }
                else if (Properties.Settings.Default.LockIfWindowClosed)
                {
                    WindowModel.Instance.Lock(true);
                }
            }
        }
        
        /// <summary>
        /// Lets the AboveAll option take effect immediately while the window is open; all other
        /// setting names are ignored.
        /// </summary>
        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AboveAll")
            {
                Topmost = TallaTec.Properties.Settings.Default.AboveAll;
            }
        }
		
        private void OnAddWebAccountCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
			AddCard(WEB_ACCOUNT_TEMPLATE_ID);
        }
		
        private void OnAddCreditCardCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
			AddCard(CREDIT_CARD_TEMPLATE_ID);
        }
        
        private void OnAddTotpCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
			AddCard(TOTP_TEMPLATE_ID);
        }
        
        private void OnAddIdPassportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
			AddCard(ID_PASSPORT_TEMPLATE_ID);
        }

        private void OnAddCardCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var dialog = new SelectTemplateDialog {
                Owner = this,                                                
            };
            
            if (dialog.ShowDialog() == true)
            {
                AddCard(dialog.TemplateId);
            }
        }

        /// <summary>
        /// EditCardModel is prepared before the window is created, so the edit window opens on the
        /// new card. Selection and the rate prompt happen only when the dialog returns true;
        /// cancelling leaves the current label and card unchanged.
        /// </summary>
        private void AddCard(int templateId)
        {
			D.Func(templateId);
			
            EditCardModel.Instance.EditNewCard(templateId);
            var wnd = new EditCardWindow {
                Owner = this,                                                
            };
			
            if (wnd.ShowDialog() == true)
            {
				SelectNewCard(wnd.CardId, -1);
				RateApp();
			}
        }
		
		/// <summary>
		/// Does nothing if the card is not found. If the current label does not contain the card,
		/// the label is switched to fallbackLabelId first, so the card is then selected within the
		/// newly shown list. For example, cards and notes pass -1 and templates pass -2.
		/// </summary>
		private void SelectNewCard(int cardId, int fallbackLabelId)
		{
			D.Func();
			
            var card = DS.Model.GetCard(cardId);
            if (card != null)
            {
                // If new card is not in current label - move to fallback label
                if (!LabelListModel.Instance.CurrentLabel.ContainsCard(card))
                {
                    LabelListModel.Instance.SetCurrentLabelId(fallbackLabelId);
                }
						
                CardListModel.Instance.SetCurrentCardId(cardId);
            }
		}

        /// <summary>
        /// Notes use the same edit window, fallback label and rate prompt as cards.
        /// </summary>
        private void OnAddNoteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            EditCardModel.Instance.EditNewNote();
            var wnd = new EditCardWindow {
                Owner = this,                                                
            };
            
            if (wnd.ShowDialog() == true)
            {
				SelectNewCard(wnd.CardId, -1);
				RateApp();
			}
        }

        /// <summary>
        /// A label is created only on OK, using the name, color and pin flag taken from the dialog.
        /// </summary>
        private void OnAddLabelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var dialog = new AddLabelDialog {
                Owner = this,                                                
            };
			
            if (dialog.ShowDialog() == true)
            {
                LabelListModel.Instance.AddLabel(dialog.LabelName, dialog.LabelColor, dialog.IsPinToTop);
            }
        }
		
		/// <summary>
		/// Unlike cards and notes, a new template falls back to label -2 and does not trigger the
		/// rate prompt.
		/// </summary>
		private void OnAddTemplateCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            EditCardModel.Instance.EditNewTemplate();
            var wnd = new EditCardWindow {
                Owner = this,                                                
            };
            
            if (wnd.ShowDialog() == true)
            {
				SelectNewCard(wnd.CardId, -2);
			}
        }

        private void OnExportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            ExportUtils.ExportCards(this, null, "database");
        }

		/// <summary>
		/// Mouse.OverrideCursor applies to the whole application. It is cleared again by the
		/// Completed or Failed handler.
		/// </summary>
		private void OnExportDatabaseStarted(string fileName)
		{
			D.Func();
			
			Mouse.OverrideCursor = Cursors.Wait;
		}

		/// <summary>
		/// The cursor is reset before the message box, so the wait cursor does not stay over it.
		/// The message is the exported text, a newline, the file name, a blank line, then the
		/// warning. The OK button is labelled with the show command and opens the file's folder.
		/// </summary>
		private void OnExportDatabaseCompleted(string fileName)
		{
			D.Func();
			
			Mouse.OverrideCursor = null;
            var result = WPFCustomMessageBox.CustomMessageBox.ShowOKCancel(
                this, 
                $"{StringModel.GetString("data_exported_message")}\n{fileName}\n\n{StringModel.GetString("export_warning_message")}",
                DS.DatabaseModel.DisplayName,
                StringModel.GetString("show_command"),
                StringModel.GetString("close_command"),
                MessageBoxImage.Asterisk);
			
			if (result == MessageBoxResult.OK)
			{
                MiscUtils.ShowInFolder(fileName);
			}
		}

		/// <summary>
		/// The error text is shown as received, under the generic error title.
		/// </summary>
		private void OnExportDatabaseFailed(string error)
		{
			D.Func();
			
			Mouse.OverrideCursor = null;
			WPFCustomMessageBox.CustomMessageBox.Show(
                this, 
                error, 
                StringModel.GetString("error_title"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
		}

        private void OnImportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var dialog = new ImportDialog {
                Owner = this,                                                
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Three outcomes: sync can run and a connection exists, so sync starts; sync can run but
        /// there is no connection, so CheckConnection shows an error; sync cannot run, so the cloud
        /// setup prompt is offered instead.
        /// </summary>
        private void OnSyncCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            if (DS.DatabaseModel.CanSync)
            {
                if (CheckConnection())
                {
                    DatabaseManager.Instance.SyncDatabases();
                }
            }
            else
            {
                ConfigureCloudSync();
            }
        }

        /// <summary>
        /// Shows the error itself before returning false, so callers only need to skip their work.
        /// </summary>
        private bool CheckConnection()
        {
            D.Func();

            if (!ConnectivityUtils.IsConnected())
            {
                WPFCustomMessageBox.CustomMessageBox.Show(
                    this, 
                    StringModel.GetString("no_connection_error"),
                    StringModel.GetString("error_title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// LockedByUser is set before Lock is called. This path passes false to Lock, while closing
        /// the window with LockIfWindowClosed passes true.
        /// </summary>
        private void OnLockCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            LockWindow.LockedByUser = true;
            WindowModel.Instance.Lock(false);
        }
        
        /// <summary>
        /// Closing runs OnWindowClosing and OnWindowClosed, which may lock the database or shut the
        /// application down.
        /// </summary>
        private void OnCloseWindowCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
			Close();
		}

        private void OnExitAppCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            App.ExitApp();
        }

        /// <summary>
        /// In portable mode Exit is disabled; closing the window shuts the application down
        /// instead.
        /// </summary>
        private void CanExitApp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !DatabaseUtils.IsPortable;
        }

        /// <summary>
        /// Opens the same Options tab 0 as the Options command, but without the rate prompt.
        /// </summary>
        private void OnManageDatabasesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            ShowOptions(0);
        }

        private void OnConfigureCloudCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var dialog = new Dialogs.ConfigureCloudDialog(DS.DatabaseModel, false) {
                Owner = this                                                
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// The extra password is stored only when the change succeeds, using the password now held
        /// by the database model.
        /// </summary>
        private void OnChangePasswordCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            if (ChangePasswordUtils.ChangeDatabasePassword(this, DS.DatabaseModel))
            {
                // Save extra password
                ExtraPasswordUtils.SavePassword(DS.DatabaseName, DS.DatabaseModel.Password);
            }
        }

        private void OnGeneratorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            // The dialog's OK button is relabelled as copy. On confirmation the generated password
            // goes to the clipboard; on cancel nothing happens.
            var dialog = new GeneratePasswordDialog {
                OkButton = StringModel.GetString("copy_command"),
                Owner = this                                                
            };
            
            var result = dialog.ShowDialog();
            if (result == true)
            {
                ClipboardModel.Instance.CopyToClipboard(dialog.Password, false);
            }
        }

        private void OnPasswordHistoryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var dialog = new HistoryDialog {
                Values = PasswordGenerator.Instance.History,
                Prompt = StringModel.GetString("passwords_prompt"),                                                
                Owner = this                                                
            };
            dialog.ShowDialog();
            
            // Checked after the dialog closes whatever its result, so clearing does not depend on
            // how the dialog was dismissed.
            if (dialog.ShouldClear)
            {
                PasswordGenerator.Instance.ClearHistory();
            }
        }

        /// <summary>
        /// Erasing needs two separate OK answers. Cancelling either box leaves the data untouched.
        /// </summary>
        private void OnEraseDataCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            if (WPFCustomMessageBox.CustomMessageBox.Show(
                this, 
                StringModel.GetString("erase_data_text"), 
                MiscUtils.GetAppName(),
                MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.OK)
            {
                if (WPFCustomMessageBox.CustomMessageBox.ShowOKCancel(
                    this, 
                    StringModel.GetString("delete_all_data_query"),
                    MiscUtils.GetAppName(),
                    StringModel.GetString("delete_command"), StringModel.GetString("cancel_button"),
                    MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    EraseDataModel.Instance.EraseData(true);
                    // The wait cursor is set after EraseData is called and is not cleared in this
                    // method.
                    Mouse.OverrideCursor = Cursors.Wait;
                }
            }
        }

        private void OnSetupCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            SetupModel.Instance.IsShowTasks = true;
        }

        private void OnOptionsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            ShowOptions(0);
            RateApp();
		}
        
        /// <summary>
        /// tab selects the page that OptionsDialog opens on. Callers pass 0, or the argument
        /// returned by DatabaseInfoDialog.
        /// </summary>
        private void ShowOptions(int tab = 0)
        {
            var dialog = new OptionsDialog(tab) {
                Owner = this,                                                
            };
            dialog.ShowDialog();
        }
		
        /// <summary>
        /// The dialog starts from the current sorting. The new value is saved, and
        /// DS.Model.SimulateUpdate is called, only when the user confirms a value different from
        /// the stored one.
        /// </summary>
        private void OnSortingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var wnd = new SortingDialog {
                Sorting = TallaTec.Properties.Settings.Default.Sorting,
                Owner = this,                                                
            };
            
            if (wnd.ShowDialog() == true && Properties.Settings.Default.Sorting != wnd.Sorting)
            {
                TallaTec.Properties.Settings.Default.Sorting = wnd.Sorting;
                TallaTec.Properties.Settings.Default.Save();
                DS.Model.SimulateUpdate();
            }
        }

        private void OnDatabaseInfoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var wnd = new DatabaseInfoDialog {
                Owner = this,                                                
            };
            wnd.ShowDialog();

            // The operation is chosen inside the dialog and carried out only after it closes, by
            // reusing the existing handlers. OpArg is a label ID for ShowLabel and a tab index for
            // ShowOptions; any other value does nothing.
            switch (wnd.Op)
            {
                case DatabaseInfoDialog.OpType.ChangePassword:
                    OnChangePasswordCommand(this, null);
                    break;
                case DatabaseInfoDialog.OpType.ShowLabel:
                    LabelListModel.Instance.SetCurrentLabelId(wnd.OpArg);
                    break;
                case DatabaseInfoDialog.OpType.CheckPasswords:
                    OnCheckPasswordsCommand(null, null);
                    break;
                case DatabaseInfoDialog.OpType.ConfigureCloud:
                    OnConfigureCloudCommand(null, null);
                    break;
                case DatabaseInfoDialog.OpType.ShowOptions:
                    ShowOptions(wnd.OpArg);
                    break;
                default:
                    break;
            }
        }

        private void OnCheckPasswordsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
			
            // The label is switched to -13 before the check is started on the
            // compromised-passwords control.
            LabelListModel.Instance.SetCurrentLabelId(-13);
            _compromisedPasswordsControl.CheckPasswords();
        }
        
        private void OnHelpCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            A.Track("help");
            // Opens the help topic "windows_all" through HelpModel.
            HelpModel.Instance.ShowHelp("windows_all");
        }

        private void OnGoWindows10Command(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            GoWindows10();
		}

        private void OnAboutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var dialog = new Dialogs.AboutDialog {
                Owner = this,                                                
            };
            dialog.ShowDialog();
		}
		
		private void OnYouTubeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            MiscUtils.OpenUrl("https://www.youtube.com/c/TallaTec");
		}

        private void OnCheckForUpdatesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            // Don't show the startup update dialog as well
            UpdateModel.Instance.CheckForUpdatesCompleted -= OnCheckForUpdatesCompleted;

            // The manual check passes true to the dialog, whereas the startup path in
            // OnCheckForUpdatesCompleted passes false.
            var wnd = new Dialogs.CheckForUpdatesDialog(true) {
                Owner = this,                                                
            };
            wnd.ShowDialog();
        }

        /// <summary>
        /// CanExecute starts out false, so leaving it unset disables the command. The other
        /// CanExecute handlers below follow the same pattern.
        /// </summary>
        private void CanCheckForUpdates(object sender, CanExecuteRoutedEventArgs e)
        {
            // Not applicable on store
            if (!MiscUtils.IsUwp())
            {
                e.CanExecute = true;
            }
        }

        private void CanGoWindows10(object sender, CanExecuteRoutedEventArgs e)
        {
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
        
        /// <summary>
        /// The edit window opens only when there is a current card and EditCardModel accepts it.
        /// The dialog's result is not used here.
        /// </summary>
        public void OnEditCardCommand(object sender, ExecutedRoutedEventArgs e)
        {
			D.Func();
			
            var card = CardListModel.Instance.CurrentCard;
            if (card != null && EditCardModel.Instance.EditCard(card.Id))
            {
                var wnd = new EditCardWindow {
                    Owner = this,                                                
                };
                wnd.ShowDialog();
            }
        }
        
        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, however many times
        /// the button is clicked.
        /// </summary>
        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            _addPopup.IsOpen = true;
            _addPopup.Closed -= OnAddPopupClosed;
            _addPopup.Closed += OnAddPopupClosed;
        }

        /// <summary>
        /// Unchecks the add toggle button when the popup closes, so the button state matches the
        /// popup.
        /// </summary>
        private void OnAddPopupClosed(object sender, EventArgs e)
        {
            _addButton.IsChecked = false;
        }

        /// <summary>
        /// sender is the element the handler is attached to, so this closes the popup only when
        /// attached to a Popup; with any other sender it does nothing.
        /// </summary>
        private void OnPopupButtonClick(object sender, RoutedEventArgs e)
        {
            var popup = sender as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        public void OnPremiumCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            
            var wnd = new PremiumDialog {
                Owner = this,                                                
                };
            wnd.ShowDialog();
        }

        #region CanExecute
        
        private void CanEditCard(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs a current card, and is disabled while label -3 is current.
            if (CardListModel.Instance.CurrentCard != null && LabelListModel.Instance.CurrentLabelId != -3)
            {
                e.CanExecute = true;
            }
        }
        
        private void CanPasswordHistory(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled when the generator has no history, so the history dialog never opens empty.
            if (PasswordGenerator.Instance.History.Count > 0)
            {
                e.CanExecute = true;
            }
        }

        private void CanImport(object sender, CanExecuteRoutedEventArgs e)
        {
            // Import, export and erase are disabled while the current database is syncing.
            e.CanExecute = !DS.DatabaseModel.IsSyncing;
        }

        private void CanExport(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !DS.DatabaseModel.IsSyncing;
        }

        private void CanEraseData(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !DS.DatabaseModel.IsSyncing;
        }
        
        #endregion
        
        #region Command handlers

        /// <summary>
        /// Each of the five database commands passes its own number, 1 to 5, to
        /// SetCurrentDatabaseModel.
        /// </summary>
        private void OnDatabase1Command(object sender, ExecutedRoutedEventArgs e)
        {
			D.Func();
			
            DatabaseManager.Instance.SetCurrentDatabaseModel(1);
        }

        private void OnDatabase2Command(object sender, ExecutedRoutedEventArgs e)
        {
			D.Func();
			
            DatabaseManager.Instance.SetCurrentDatabaseModel(2);
        }

        private void OnDatabase3Command(object sender, ExecutedRoutedEventArgs e)
        {
			D.Func();
			
            DatabaseManager.Instance.SetCurrentDatabaseModel(3);
        }

        private void OnDatabase4Command(object sender, ExecutedRoutedEventArgs e)
        {
			D.Func();
			
            DatabaseManager.Instance.SetCurrentDatabaseModel(4);
        }

        private void OnDatabase5Command(object sender, ExecutedRoutedEventArgs e)
        {
			D.Func();
			
            DatabaseManager.Instance.SetCurrentDatabaseModel(5);
        }

        #endregion

        /// <summary>
        /// Called after a card or note is added and after Options closes. The rating request
        /// appears only when RateAppModel.ShouldAskToRateApp allows it.
        /// </summary>
        private void RateApp()
        {
            D.Func();
            
            if (RateAppModel.ShouldAskToRateApp())
            {
                RateAppModel.RateApp();
            }
        }

        /// <summary>
        /// Theme handling is applied once the window has loaded.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            
            ThemeUtils.OnWindowLoaded(this);
        }
    }
}
