/*
 * Builds the backup settings panel and keeps it in step with a shared backup service and the
 * persisted application settings. The control is its own data context, so bindings read its
 * properties directly. Change notices are raised by name from the string table whenever settings,
 * backup results or progress change. While the view is loaded, it listens for the service's
 * success and failure events. A backup started from this view sets an in-progress flag, and only
 * that flag leads to a result message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace App.Ui
{
	public sealed partial class BackupSettingsView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Guards against subscribing twice to the service events when Loaded fires again without
		/// an Unloaded between.
		/// </summary>
		private bool isSubscribed;

		/// <summary>
		/// True only between a successful StartBackup from this view and the next success or
		/// failure event; it disables CanBackupNow.
		/// </summary>
		private bool isBackupInProgress;

		private bool IsBackupInProgress()
		{
			return isBackupInProgress;
		}

		private void SetBackupInProgress(bool inProgress)
		{
			isBackupInProgress = inProgress;
			RaisePropertyChanged(StringTable.Get(-30524247));
		}

		public List<string> BackupInterval { get; private set; }

		/// <summary>
		/// Interval choices in days, where the list position equals the combo index; index 0 (value
		/// 0) gets a translated label instead of a day count.
		/// </summary>
		private static readonly int[] intervalDays = new int[5] { 0, 2, 7, 14, 21 };

		private int backupIntervalIndex;

		public int BackupIntervalIndex
		{
			get
			{
				return backupIntervalIndex;
			}
			set
			{
				// Notifies only on a real change. An index outside 0..4 is stored and announced
				// but not written to the settings; for example, index 2 saves 7 days.
				if (backupIntervalIndex != value)
				{
					backupIntervalIndex = value;
					if (value >= 0 && value < intervalDays.Length)
					{
						TallaTec.Properties.Settings.Default.BackupInterval = intervalDays[value];
						TallaTec.Properties.Settings.Default.Save();
					}
					RaisePropertyChanged(StringTable.Get(-30524230));
				}
			}
		}

		public bool CanBackupNow => BackupService.Instance().CanBackup() && !IsBackupInProgress();

		public string LastBackupText => GetLastBackupText();

		public string LastBackupColor
		{
			get
			{
				if (TallaTec.Properties.Settings.Default.LastBackupFailed)
				{
					return StringTable.Get(-30524271);
				}
				return StringTable.Get(-30525117);
			}
		}

		public string NextBackupText => GetNextBackupText();

		private PropertyChangedEventHandler propertyChanged;

		/// <summary>
		/// Lock-free add and remove: each loop retries the compare-exchange until no other thread
		/// has swapped the delegate between the read and the write.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler current = propertyChanged;
				PropertyChangedEventHandler original;
				do
				{
					original = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, original);
				}
				while ((object)current != original);
			}
			remove
			{
				PropertyChangedEventHandler current = propertyChanged;
				PropertyChangedEventHandler original;
				do
				{
					original = current;
					PropertyChangedEventHandler reduced = (PropertyChangedEventHandler)Delegate.Remove(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, reduced, original);
				}
				while ((object)current != original);
			}
		}

		public static string GetLastBackupText()
		{
			DateTime lastBackupTime = TallaTec.Properties.Settings.Default.LastBackupTime;
			DateTime time = default(DateTime);
			// A default DateTime means no backup has been recorded, so the text stays empty.
			if (lastBackupTime == time)
			{
				return string.Empty;
			}
			// Both outcomes use the same format string and time format; only the translated label
			// differs, chosen by the failure flag.
			if (TallaTec.Properties.Settings.Default.LastBackupFailed)
			{
				string failedFormat = StringTable.Get(-30524261);
				string failedLabel = Localizer.Translate(StringTable.Get(-30524183));
				time = TallaTec.Properties.Settings.Default.LastBackupTime;
				return string.Format(failedFormat, failedLabel, time.ToString(StringTable.Get(-30524217)));
			}
			string format = StringTable.Get(-30524261);
			string label = Localizer.Translate(StringTable.Get(-30524209));
			time = TallaTec.Properties.Settings.Default.LastBackupTime;
			return string.Format(format, label, time.ToString(StringTable.Get(-30524217)));
		}

		public static string GetNextBackupText()
		{
			DateTime nextBackupTime = BackupService.Instance().GetNextBackupTime();
			if (nextBackupTime == default(DateTime))
			{
				return string.Empty;
			}
			return string.Format(StringTable.Get(-30524261), Localizer.Translate(StringTable.Get(-30524370)), nextBackupTime.ToString(StringTable.Get(-30524217)));
		}

		public BackupSettingsView()
		{
			Log.Trace();
			// The list is filled before InitializeComponent because its private setter raises no
			// change notice, so bindings created there must find it ready.
			base.DataContext = this;
			InitBackupIntervals();
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			if (!isSubscribed)
			{
				BackupService.Instance().AddBackupSucceededHandler(OnBackupSucceeded);
				BackupService.Instance().AddBackupFailedHandler(OnBackupFailed);
				isSubscribed = true;
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			// Removing both handlers and clearing the flag lets the next Loaded subscribe again.
			BackupService.Instance().RemoveBackupSucceededHandler(OnBackupSucceeded);
			BackupService.Instance().RemoveBackupFailedHandler(OnBackupFailed);
			isSubscribed = false;
		}

		private void OnBackupSucceeded(string path)
		{
			Log.Trace();
			// The last and next backup texts can change after any backup, so the view refreshes
			// them even when a scheduled backup, rather than this view, ran it.
			RaisePropertyChanged(StringTable.Get(-30524399));
			RaisePropertyChanged(StringTable.Get(-30524316));
			RaisePropertyChanged(StringTable.Get(-30524230));
			// Only a backup started through OnBackupNowClick shows a message; choosing OK opens
			// the folder that contains the backup file.
			if (IsBackupInProgress())
			{
				SetBackupInProgress(false);
				if (MessageBoxHelper.Show(string.Format(StringTable.Get(-30524294), Localizer.Translate(StringTable.Get(-30524344)), path), StringTable.Get(-30529754), Localizer.Translate(StringTable.Get(-30523993)), Localizer.Translate(StringTable.Get(-30523976)), MessageBoxImage.Information) == MessageBoxResult.OK)
				{
					Process.Start(Path.GetDirectoryName(path));
				}
			}
		}

		private void OnBackupFailed(string message)
		{
			Log.Trace();
			RaisePropertyChanged(StringTable.Get(-30524399));
			RaisePropertyChanged(StringTable.Get(-30524316));
			RaisePropertyChanged(StringTable.Get(-30524230));
			if (IsBackupInProgress())
			{
				SetBackupInProgress(false);
				MessageBox.Show(message, Localizer.Translate(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void InitBackupIntervals()
		{
			Log.Trace();
			BackupInterval = new List<string>();
			// Builds one label per entry in intervalDays, so label i always matches
			// intervalDays[i].
			BackupInterval.Add(Localizer.Translate(StringTable.Get(-30524020)));
			for (int i = 1; i < intervalDays.Length; i++)
			{
				BackupInterval.Add(FormatInterval(intervalDays[i]));
			}
			// A saved value not in the table, such as 10, gives -1 and falls back to index 0. The
			// field is set directly so that no settings write or notice happens during
			// construction.
			backupIntervalIndex = Array.IndexOf(intervalDays, TallaTec.Properties.Settings.Default.BackupInterval);
			if (backupIntervalIndex < 0 || backupIntervalIndex >= BackupInterval.Count)
			{
				backupIntervalIndex = 0;
			}
		}

		public static string FormatInterval(int days)
		{
			return string.Format(StringTable.Get(-30524261), days, Localizer.Translate(StringTable.Get(-30524001)));
		}

		private void OnChooseLocationClick(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
			{
				Description = Localizer.Translate(StringTable.Get(-30523921)),
				SelectedPath = TallaTec.Properties.Settings.Default.BackupLocation
			};
			// Cancelling the dialog leaves the saved location and notices untouched; the dialog is
			// disposed either way.
			using (System.Windows.Forms.FolderBrowserDialog browser = dialog)
			{
				if (browser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					TallaTec.Properties.Settings.Default.BackupLocation = browser.SelectedPath;
					TallaTec.Properties.Settings.Default.Save();
					RaisePropertyChanged(StringTable.Get(-30524247));
				}
			}
		}

		private void OnOpenLocationClick(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			// Nothing happens without a saved location. A path that cannot be opened reports its
			// exception text in an error box instead of throwing.
			if (string.IsNullOrEmpty(TallaTec.Properties.Settings.Default.BackupLocation))
			{
				return;
			}
			try
			{
				Process.Start(TallaTec.Properties.Settings.Default.BackupLocation);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Localizer.Translate(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void OnBackupNowClick(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			// If StartBackup returns false, the flag stays false, so no result message box will
			// follow.
			SetBackupInProgress(BackupService.Instance().StartBackup());
		}

		private void RaisePropertyChanged(string propertyName)
		{
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
