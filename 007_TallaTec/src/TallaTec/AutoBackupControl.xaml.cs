/*
 * A user control that shows and edits the automatic backup settings kept in Settings.Default,
 * while the AutoBackupModel singleton does the scheduling and the backups themselves. The interval
 * combo maps a list position to a day count in BACKUP_INTERVAL_VALUES and saves it at once, and
 * the backup folder is chosen in a folder browser. While the control is loaded, it listens to the
 * model's completed and failed events and raises property changes, so the last and next backup
 * texts and the color re-read settings. A manual backup sets IsBackingUpNow from the model's
 * answer, which disables the button through CanBackupNow and makes the next result event show a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using WPFCustomMessageBox;

namespace TallaTec
{
    public partial class AutoBackupControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Set in OnControlLoaded and cleared in OnControlUnloaded, so a second Loaded without an
        /// Unloaded in between does not attach the model handlers twice.
        /// </summary>
        private bool _isTrueLoaded;

        private bool _isBackingUpNow;

        /// <summary>
        /// Raises only CanBackupNow, because that is the one bound value that depends on this flag.
        /// </summary>
        private bool IsBackingUpNow
        {
            get => _isBackingUpNow;
            set
            {
                _isBackingUpNow = value;
                NotifyPropertyChanged(CAN_BACKUP_NOW_PROPERTY);
            }
        }

        private int _backupIntervalIndex;

        public List<string> BackupInterval { get; private set; }

        public int BackupIntervalIndex
        {
            get => _backupIntervalIndex;
            set
            {
                // An index outside the table, such as -1 when nothing is selected, is kept but not
                // written to settings; the next-backup text is still refreshed either way.
                if (_backupIntervalIndex != value)
                {
                    _backupIntervalIndex = value;
                    if (value >= 0 && value < BACKUP_INTERVAL_VALUES.Length)
                    {
                        Settings.Default.BackupInterval = BACKUP_INTERVAL_VALUES[value];
                        Settings.Default.Save();
                    }

                    NotifyPropertyChanged(NEXT_BACKUP_TEXT_PROPERTY);
                }
            }
        }

        public const string CAN_BACKUP_NOW_PROPERTY = "CanBackupNow";

        /// <summary>
        /// True only when the model allows a backup and no manual backup started here is still
        /// waiting for its result.
        /// </summary>
        public bool CanBackupNow => AutoBackupModel.Instance.CanBackupNow() && !IsBackingUpNow;

        public const string LAST_BACKUP_TEXT_PROPERTY = "LastBackupText";

        public string LastBackupText => GetLastBackupText();

        public const string LAST_BACKUP_COLOR_PROPERTY = "LastBackupColor";

        public string LastBackupColor
        {
            // Color names are returned as strings for the binding; red means the last recorded
            // backup failed.
            get { return (Settings.Default.LastBackupFailed ? "Red" : "Black"); }
        }

        public const string NEXT_BACKUP_TEXT_PROPERTY = "NextBackupText";

        public string NextBackupText => GetNextBackupText();

        public AutoBackupControl()
        {
            D.Func();
            // DataContext and the interval list are set before InitializeComponent, so the XAML
            // bindings already find BackupInterval and BackupIntervalIndex filled when they first
            // read them.
            DataContext = this;
            PopulateBackupInterval();
            InitializeComponent();
        }

        public static string GetLastBackupText()
        {
            var time = Settings.Default.LastBackupTime;
            // A default DateTime means no backup has been recorded, so the text is empty.
            if (time == default(DateTime))
                return string.Empty;

            if (Settings.Default.LastBackupFailed)
                return string.Format("{0} {1}", StringModel.GetString("last_backup_failed_text"), Settings.Default.LastBackupTime.ToString("g"));

            return string.Format("{0} {1}", StringModel.GetString("last_backup_completed_text"), Settings.Default.LastBackupTime.ToString("g"));
        }

        public static string GetNextBackupText()
        {
            var next = AutoBackupModel.Instance.GetNextBackupTime();
            // A default time from the model gives an empty string, so no next-backup line is
            // shown.
            if (next == default(DateTime))
                return "";

            return string.Format("{0} {1}", StringModel.GetString("next_backup_scheduled_text"), next.ToString("g"));
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            if (_isTrueLoaded)
                return;

            AutoBackupModel.Instance.AutoBackupDatabaseCompleted += OnAutoBackupDatabaseCompleted;
            AutoBackupModel.Instance.AutoBackupDatabaseFailed += OnAutoBackupDatabaseFailed;
            _isTrueLoaded = true;
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            AutoBackupModel.Instance.AutoBackupDatabaseCompleted -= OnAutoBackupDatabaseCompleted;
            AutoBackupModel.Instance.AutoBackupDatabaseFailed -= OnAutoBackupDatabaseFailed;
            _isTrueLoaded = false;
        }

        private void OnAutoBackupDatabaseCompleted(string fileName)
        {
            D.Func();
            // All three texts refresh on every completion, scheduled or manual; the dialog below
            // appears only for a backup started from this control.
            NotifyPropertyChanged(LAST_BACKUP_TEXT_PROPERTY);
            NotifyPropertyChanged(LAST_BACKUP_COLOR_PROPERTY);
            NotifyPropertyChanged(NEXT_BACKUP_TEXT_PROPERTY);
            if (IsBackingUpNow)
            {
                // Cleared before the modal box opens, so the Backup Now button is enabled again
                // while the message is still on screen.
                IsBackingUpNow = false;
                if (CustomMessageBox.ShowOKCancel(string.Format("{0}\n{1}", StringModel.GetString("database_saved_message"), fileName), "TallaTec",
                        StringModel.GetString("show_command"), StringModel.GetString("close_command"), MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    // Process.Start with a folder path opens that folder, the one that holds the
                    // new backup file.
                    Process.Start(Path.GetDirectoryName(fileName));
                }
            }
        }

        private void OnAutoBackupDatabaseFailed(string error)
        {
            D.Func();
            NotifyPropertyChanged(LAST_BACKUP_TEXT_PROPERTY);
            NotifyPropertyChanged(LAST_BACKUP_COLOR_PROPERTY);
            NotifyPropertyChanged(NEXT_BACKUP_TEXT_PROPERTY);
            if (IsBackingUpNow)
            {
                IsBackingUpNow = false;
                MessageBox.Show(error, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void PopulateBackupInterval()
        {
            D.Func();
            // Position 0 holds the value 0 days and shows the "never" text instead of "0 days".
            // The loop starts at 1, so list positions line up with BACKUP_INTERVAL_VALUES.
            BackupInterval = new List<string> { StringModel.GetString("never_text") };
            for (var idx = 1; idx < BACKUP_INTERVAL_VALUES.Length; idx++)
                BackupInterval.Add(GetBackupIntervalText(BACKUP_INTERVAL_VALUES[idx]));

            // Written to the field, not the property, so nothing is saved again and no
            // notification is raised. For example, a stored 7 gives index 2, the "7 days" entry,
            // while a stored 3 gives -1 and falls back to 0, the "never" entry.
            _backupIntervalIndex = Array.IndexOf(BACKUP_INTERVAL_VALUES, Settings.Default.BackupInterval);
            if (_backupIntervalIndex < 0 || _backupIntervalIndex >= BackupInterval.Count)
                _backupIntervalIndex = 0;
        }

        public static string GetBackupIntervalText(int days)
        {
            return string.Format("{0} {1}", days, StringModel.GetString("days_text"));
        }

        private void OnSelectButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = StringModel.GetString("select_backup_location_prompt");
                dlg.SelectedPath = Settings.Default.BackupLocation;
                // Settings change only on OK; CanBackupNow is raised so the button asks the model
                // again once the location has changed.
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Settings.Default.BackupLocation = dlg.SelectedPath;
                    Settings.Default.Save();
                    NotifyPropertyChanged(CAN_BACKUP_NOW_PROPERTY);
                }
            }
        }

        private void OnShowButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // Does nothing when no location is set; an exception from Process.Start, such as for a
            // missing folder, is shown in an error box.
            if (!string.IsNullOrEmpty(Settings.Default.BackupLocation))
            {
                try
                {
                    Process.Start(Settings.Default.BackupLocation);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void OnBackupNowButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // If the model returns false, the flag stays false and no result message will be shown
            // for this click.
            IsBackingUpNow = AutoBackupModel.Instance.BackupNow();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Backup intervals in days, indexed in step with BackupInterval and BackupIntervalIndex;
        /// the 0 at position 0 is the "never" entry.
        /// </summary>
        private static readonly int[] BACKUP_INTERVAL_VALUES = new[] { 0, 2, 7, 14, 21 };
    }
}
