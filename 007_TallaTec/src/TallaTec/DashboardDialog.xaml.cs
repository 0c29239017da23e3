/*
 * Shows a read-only summary of the database, cloud sync, auto-backup and password health. Each row
 * is an InfoLineControl whose DataContext is an Info object built once in the constructor, with
 * red marking states that need attention. Most buttons act by setting Op and OpArg and closing,
 * leaving the caller to read those after the dialog returns and carry out the action; only the
 * show-folder buttons act in place. The Set methods attach click handlers, so each must run once
 * per instance or a click would be handled twice.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using Microsoft.AppCenter.Analytics;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Models;

namespace TallaTec
{
    /// <summary>
    /// Логика взаимодействия для DashboardDialog.xaml
    /// </summary>
    public partial class DashboardDialog : Window
    {
        /// <summary>
        /// Action the caller should take after the dialog closes; stays None when it is closed by
        /// the Close button or the window frame.
        /// </summary>
        public enum OpType
        {
            None,
            ChangePassword,
            ShowLabel,
            CheckPasswords,
            ShowOptions
        }

        /// <summary>
        /// Per-row view data: each Has flag is false for null or empty text so the row can hide
        /// that prompt or button, and Color is derived from IsRed.
        /// </summary>
        public class Info
        {
            public virtual string Name { get; set; }
            public virtual bool HasName => !string.IsNullOrEmpty(Name);
            public virtual string Value { get; set; }
            public virtual string Color => IsRed ? "Red" : "Black";
            public virtual bool IsRed { get; set; }
            public virtual int Id { get; set; }
            public virtual bool HasMainButton => !string.IsNullOrEmpty(MainButton);
            public virtual string MainButton { get; set; }
            public virtual bool HasExtraButton => !string.IsNullOrEmpty(ExtraButton);
            public virtual string ExtraButton { get; set; }
        }

        /// <summary>
        /// Set by button handlers just before Close; OpArg is assigned only for ShowLabel and
        /// ShowOptions.
        /// </summary>
        public OpType Op { get; private set; }
        public int OpArg { get; private set; }

        public DashboardDialog()
        {
            // InitializeComponent runs first so the named row controls exist before the Set
            // methods assign their DataContext.
            InitializeComponent();

            DataContext = this;

            Op = OpType.None;

            SetDatabase();
            SetCloudSync();
            SetAutoBackup();
            SetSecurity();
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
        }

        private void SetDatabase()
        {
            _location.DataContext = new Info()
            {
                Name = StringModel.GetString("location_prompt"),
                Value = DatabaseModel.Instance.TrueDatabasePath,
                MainButton = StringModel.GetString("show_button")
            };

            _location.MainButtonClick += OnShowLocationButtonClick;

            // Size and modified time are read from DatabasePath, while the location row shows
            // TrueDatabasePath.
            long fileSize = FileUtils.GetFileSize(DatabaseModel.Instance.DatabasePath);

            _size.DataContext = new Info()
            {
                Name = StringModel.GetString("size_prompt"),
                Value = FileUtils.FormatFileSize(fileSize, 0)
            };

            DateTime lastWriteTime = FileUtils.GetFileLastWriteTime(DatabaseModel.Instance.DatabasePath);

            // The "g" format gives the current culture's short date followed by short time.
            _modified.DataContext = new Info()
            {
                Name = StringModel.GetString("modified_text"),
                Value = lastWriteTime.ToString("g")
            };

            // Strength is measured on the master password's string form; the row turns red at
            // score 1 or lower, e.g. score 1 is red and score 2 is black.
            var str = PasswordStrengthModel.Instance.GetPasswordStrength(DatabaseModel.Instance.Password.GetString());

            _crackTime.DataContext = new Info()
            {
                Name = StringModel.GetString("crack_time_prompt"),
                Value = StrengthIndicator.GetCrackTime(str.Seconds),
                IsRed = str.Score <= 1,
                MainButton = StringModel.GetString("change_password_command")
            };

            _crackTime.MainButtonClick += OnChangePasswordButtonClick;
        }

        private void SetCloudSync()
        {
            var cloud = CloudModel.Instance.Cloud;

            // A cloud named "none" counts as unconfigured: it shows the not-configured text, turns
            // red, and blanks the state and last-sync values below.
            _cloud.DataContext = new Info()
            {
                Name = StringModel.GetString("cloud_prompt"),
                Value = cloud.Name == "none" ? StringModel.GetString("not_configured_state") : cloud.Title(),
                IsRed = cloud.Name == "none",
                MainButton = StringModel.GetString("configure_button")
            };

            _cloud.MainButtonClick += OnConfigureCloudSyncButtonClick;

            // Red follows CanSync alone, separately from the "none" check.
            _cloudState.DataContext = new Info()
            {
                Value = cloud.Name == "none" ? string.Empty : cloud.StateText(),
                IsRed = !cloud.CanSync()
            };

            // Any nonzero LastSyncError marks the last-sync line red.
            _lastSync.DataContext = new Info()
            {
                Value = cloud.Name == "none" ? string.Empty : CloudSyncControl.GetLastSyncText(),
                IsRed = Properties.Settings.Default.LastSyncError != 0
            };
        }

        private void SetAutoBackup()
        {
            // An interval of 0 means backups are off: shown as never, marked red, and the
            // next-backup line is left blank.
            _backupInterval.DataContext = new Info()
            {
                Name = StringModel.GetString("backup_interval_option"),
                Value = Properties.Settings.Default.BackupInterval == 0 ? StringModel.GetString("never_text") : AutoBackupControl.GetBackupIntervalText(Properties.Settings.Default.BackupInterval),
                IsRed = Properties.Settings.Default.BackupInterval == 0,
                MainButton = StringModel.GetString("configure_button")
            };

            _backupInterval.MainButtonClick += OnConfigureAutoBackupButtonClick;

            // With no backup location, Name and MainButton are empty, so HasName and HasMainButton
            // are false; the click handler is still attached below.
            _backupLocation.DataContext = new Info()
            {
                Name = string.IsNullOrEmpty(Properties.Settings.Default.BackupLocation) ? string.Empty : StringModel.GetString("backup_location_option"),
                Value = Properties.Settings.Default.BackupLocation,
                MainButton = string.IsNullOrEmpty(Properties.Settings.Default.BackupLocation) ? string.Empty : StringModel.GetString("show_button")
            };

            _backupLocation.MainButtonClick += OnShowAutoBackupButtonClick;

            // Red comes only from the LastBackupFailed setting.
            _lastBackup.DataContext = new Info()
            {
                Value = AutoBackupControl.GetLastBackupText(),
                IsRed = Properties.Settings.Default.LastBackupFailed
            };

            _nextBackup.DataContext = new Info()
            {
                Value = Properties.Settings.Default.BackupInterval == 0 ? string.Empty : AutoBackupControl.GetNextBackupText()
            };
        }

        private void SetSecurity()
        {
            // Each security row uses a label created from a fixed negative id; the label's Name,
            // CardCount and Id fill the row.
            var label = MLabelFactory.CreateLabel(-13);

            // Shows the not-checked text while LastCheckTime is DateTime.MinValue; red follows
            // CardCount alone, whatever the check time.
            _compromisedPasswords.DataContext = new Info()
            {
                Name = $"{label.Name}:",
                Value = CompromisedPasswordsModel.Instance.LastCheckTime == DateTime.MinValue ? StringModel.GetString("not_checked_text") : label.CardCount.ToString(),
                IsRed = label.CardCount != 0,
                Id = label.Id,
                MainButton = StringModel.GetString("show_button"),
                ExtraButton = StringModel.GetString("check_passwords_button")
            };

            // The main button asks the caller to show the label; the extra button asks it to run a
            // password check.
            _compromisedPasswords.MainButtonClick += OnShowLabelButtonClick;
            _compromisedPasswords.ExtraButtonClick += OnCheckPasswordsButtonClick;

            label = MLabelFactory.CreateLabel(-6);

            _weakPasswords.DataContext = new Info()
            {
                Name = $"{label.Name}:",
                Value = label.CardCount.ToString(),
                Id = label.Id,
                MainButton = StringModel.GetString("show_button")
            };

            _weakPasswords.MainButtonClick += OnShowLabelButtonClick;

            label = MLabelFactory.CreateLabel(-7);

            _samePasswords.DataContext = new Info()
            {
                Name = $"{label.Name}:",
                Value = label.CardCount.ToString(),
                Id = label.Id,
                MainButton = StringModel.GetString("show_button")
            };

            _samePasswords.MainButtonClick += OnShowLabelButtonClick;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnShowLocationButtonClick(object sender, EventArgs e)
        {
            // Hands the folder that contains the true database path to Process.Start.
            Process.Start(Path.GetDirectoryName(DatabaseModel.Instance.TrueDatabasePath));
        }

        private void OnChangePasswordButtonClick(object sender, EventArgs e)
        {
            Op = OpType.ChangePassword;
            Close();
        }

        private void OnCheckPasswordsButtonClick(object sender, EventArgs e)
        {
            Op = OpType.CheckPasswords;
            Close();
        }

        private void OnShowLabelButtonClick(object sender, EventArgs e)
        {
            // The sender is the inner Button that InfoLineControl forwards, and its Tag is cast to
            // int, so it must hold a boxed int; any other sender is ignored and the dialog stays
            // open.
            if (sender is Button button)
            {
                Op = OpType.ShowLabel;
                OpArg = (int)button.Tag;
                Close();
            }
        }

        private void OnConfigureCloudSyncButtonClick(object sender, EventArgs e)
        {
            // Cloud sync and auto-backup both request the options view and differ only in OpArg, 0
            // here and 5 below, which the caller interprets.
            Op = OpType.ShowOptions;
            OpArg = 0;
            Close();
        }

        private void OnShowAutoBackupButtonClick(object sender, EventArgs e)
        {
            // Any exception from Process.Start, such as for a missing folder, is shown in an error
            // box instead of escaping the handler.
            try
            {
                Process.Start(Properties.Settings.Default.BackupLocation);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    StringModel.GetString("error_title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void OnConfigureAutoBackupButtonClick(object sender, EventArgs e)
        {
            Op = OpType.ShowOptions;
            OpArg = 5;
            Close();
        }
    }
}
