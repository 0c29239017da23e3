/*
 * Shows a dashboard for the current database, with rows for its location, size, last write time,
 * password crack time, cloud sync, auto backup and three security label counts. The constructor
 * builds one Info object per row, sets it as that row element's DataContext, and subscribes the
 * row's button events. Buttons that need work outside the dialog record an OpType in Op, and
 * sometimes a number in OpArg, then close the window, so the caller reads Op and OpArg after the
 * dialog closes. The show-location and show-backup-folder buttons act in place and leave the
 * dialog open.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Clouds;
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Models;
using TallaTec.Ui.Options;
using WPFCustomMessageBox;

namespace TallaTec.Ui.Dialogs
{
	public partial class DatabaseInfoDialog : Window
	{
		/// <summary>
		/// Static readonly, so the source is fetched once, when the type is first used, and every
		/// instance of the dialog shares it.
		/// </summary>
		private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

		/// <summary>
		/// Records which action the user picked before the dialog closed; None means it was closed
		/// without picking one.
		/// </summary>
		public enum OpType
		{
			None,
			ChangePassword,
			ShowLabel,
			CheckPasswords,
			ShowOptions,
			ConfigureCloud
		}

		public DatabaseInfoDialog.OpType Op { get; private set; }

		/// <summary>
		/// Only the label and auto-backup buttons set this, so for every other Op it stays 0.
		/// </summary>
		public int OpArg { get; private set; }

		public DatabaseInfoDialog()
		{
			D.Func();
			this.InitializeComponent();
			this.DataContext = this;
			// Starts as None so that closing through the Close button or the title bar reports no
			// action.
			this.Op = DatabaseInfoDialog.OpType.None;
			this.Title = DatabaseInfoDialog.DS.DatabaseModel.DisplayName;
			this.SetDatabase();
			this.SetCloudSync();
			this.SetAutoBackup();
			this.SetSecurity();
		}

		private void SetDatabase()
		{
			this._location.DataContext = new DatabaseInfoDialog.Info
			{
				Name = StringModel.GetString("location_prompt"),
				Value = DatabaseInfoDialog.DS.DatabaseModel.TruePath,
				MainButton = StringModel.GetString("show_button")
			};
			this._location.MainButtonClick += this.OnShowLocationButtonClick;
			long size = DatabaseInfoDialog.DS.DatabaseModel.Size;
			this._size.DataContext = new DatabaseInfoDialog.Info
			{
				Name = StringModel.GetString("size_prompt"),
				Value = MiscUtils.GetReadableFileSize(size, 0)
			};
			DateTime fileLastWriteTime = FileUtils.GetFileLastWriteTime(DatabaseInfoDialog.DS.DatabaseModel.Path);
			this._modified.DataContext = new DatabaseInfoDialog.Info
			{
				Name = StringModel.GetString("modified_text"),
				Value = fileLastWriteTime.ToString("g")
			};
			// The crack time is estimated from the database password as plain text. The row counts
			// as OK only when Score > 1, so a score of 1 shows the warning color and a score of 2
			// shows the normal color.
			PasswordStrengthModel.Strength passwordStrength = PasswordStrengthModel.Instance.GetPasswordStrength(DatabaseInfoDialog.DS.DatabaseModel.Password.GetString());
			this._crackTime.DataContext = new DatabaseInfoDialog.Info
			{
				Name = StringModel.GetString("crack_time_prompt"),
				Value = StrengthIndicator.GetCrackTime(passwordStrength.Seconds),
				IsOK = (passwordStrength.Score > 1),
				MainButton = StringModel.GetString("change_password_command")
			};
			this._crackTime.MainButtonClick += this.OnChangePasswordButtonClick;
		}

		private void SetCloudSync()
		{
			D.Func();
			Cloud cloud = DatabaseInfoDialog.DS.DatabaseModel.Cloud;
			// When no cloud is configured, the row shows the not-configured text and IsOK is
			// false, so it appears in the warning color.
			this._cloud.DataContext = new DatabaseInfoDialog.Info
			{
				Name = StringModel.GetString("cloud_prompt"),
				Value = (CloudFactory.IsNoneCloud(cloud.Name) ? StringModel.GetString("not_configured_state") : cloud.Title),
				IsOK = !CloudFactory.IsNoneCloud(cloud.Name),
				MainButton = StringModel.GetString("configure_button")
			};
			this._cloud.MainButtonClick += this.OnConfigureCloudSyncButtonClick;
			// With no cloud the state and last sync values are left empty, but IsOK still comes
			// from CanSync and LastSyncOK, which sets their color.
			this._cloudState.DataContext = new DatabaseInfoDialog.Info
			{
				Value = (CloudFactory.IsNoneCloud(cloud.Name) ? string.Empty : cloud.StateText),
				IsOK = cloud.CanSync
			};
			MDatabase mdatabase = new MDatabase(DatabaseInfoDialog.DS.DatabaseModel);
			this._lastSync.DataContext = new DatabaseInfoDialog.Info
			{
				Value = (CloudFactory.IsNoneCloud(cloud.Name) ? string.Empty : mdatabase.LastSync),
				IsOK = mdatabase.LastSyncOK
			};
		}

		private void SetAutoBackup()
		{
			D.Func();
			// A BackupInterval of 0 means backups are off. The row then shows the never text in
			// the warning color, and the next-backup row below is left empty.
			this._backupInterval.DataContext = new DatabaseInfoDialog.Info
			{
				Name = StringModel.GetString("backup_interval_option"),
				Value = ((Settings.Default.BackupInterval == 0) ? StringModel.GetString("never_text") : AutoBackupControl.GetBackupIntervalText(Settings.Default.BackupInterval)),
				IsOK = (Settings.Default.BackupInterval != 0),
				MainButton = StringModel.GetString("configure_button")
			};
			this._backupInterval.MainButtonClick += this.OnConfigureAutoBackupButtonClick;
			// When no location is set, Name and MainButton are empty, so HasName and HasMainButton
			// are false. The click handler is subscribed anyway.
			this._backupLocation.DataContext = new DatabaseInfoDialog.Info
			{
				Name = (string.IsNullOrEmpty(Settings.Default.BackupLocation) ? string.Empty : StringModel.GetString("backup_location_option")),
				Value = Settings.Default.BackupLocation,
				MainButton = (string.IsNullOrEmpty(Settings.Default.BackupLocation) ? string.Empty : StringModel.GetString("show_button"))
			};
			this._backupLocation.MainButtonClick += this.OnShowAutoBackupButtonClick;
			this._lastBackup.DataContext = new DatabaseInfoDialog.Info
			{
				Value = AutoBackupControl.GetLastBackupText(),
				IsOK = !Settings.Default.LastBackupFailed
			};
			this._nextBackup.DataContext = new DatabaseInfoDialog.Info
			{
				Value = ((Settings.Default.BackupInterval != 0) ? AutoBackupControl.GetNextBackupText() : string.Empty)
			};
		}

		private void SetSecurity()
		{
			D.Func();
			MLabel mlabel = MLabelFactory.CreateLabel(DatabaseInfoDialog.DS.Model, -13);
			// A LastCheckTime equal to default(DateTime) means no check has run yet, so the
			// not-checked text is shown in place of the count. IsOK still depends only on
			// CardCount.
			this._compromisedPasswords.DataContext = new DatabaseInfoDialog.Info
			{
				Name = mlabel.Name + ":",
				Value = ((CompromisedPasswordsModel.Instance.LastCheckTime == default(DateTime)) ? StringModel.GetString("not_checked_text") : mlabel.CardCount.ToString()),
				IsOK = (mlabel.CardCount == 0),
				Id = mlabel.Id,
				MainButton = StringModel.GetString("show_button"),
				ExtraButton = StringModel.GetString("check_passwords_button")
			};
			// The main button opens this label in the caller, and the extra button asks the caller
			// to run a new password check.
			this._compromisedPasswords.MainButtonClick += this.OnShowLabelButtonClick;
			this._compromisedPasswords.ExtraButtonClick += this.OnCheckPasswordsButtonClick;
			mlabel = MLabelFactory.CreateLabel(DatabaseInfoDialog.DS.Model, -6);
			this._weakPasswords.DataContext = new DatabaseInfoDialog.Info
			{
				Name = mlabel.Name + ":",
				Value = mlabel.CardCount.ToString(),
				Id = mlabel.Id,
				MainButton = StringModel.GetString("show_button")
			};
			this._weakPasswords.MainButtonClick += this.OnShowLabelButtonClick;
			mlabel = MLabelFactory.CreateLabel(DatabaseInfoDialog.DS.Model, -7);
			this._samePasswords.DataContext = new DatabaseInfoDialog.Info
			{
				Name = mlabel.Name + ":",
				Value = mlabel.CardCount.ToString(),
				Id = mlabel.Id,
				MainButton = StringModel.GetString("show_button")
			};
			this._samePasswords.MainButtonClick += this.OnShowLabelButtonClick;
		}

		private void OnHelpButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			HelpModel.Instance.ShowHelp("windows_dashboard");
		}

		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			base.Close();
		}

		private void OnShowLocationButtonClick(object sender, EventArgs e)
		{
			D.Func();
			MiscUtils.ShowInFolder(DatabaseInfoDialog.DS.DatabaseModel.TruePath);
		}

		private void OnChangePasswordButtonClick(object sender, EventArgs e)
		{
			D.Func();
			this.Op = DatabaseInfoDialog.OpType.ChangePassword;
			base.Close();
		}

		private void OnCheckPasswordsButtonClick(object sender, EventArgs e)
		{
			D.Func();
			this.Op = DatabaseInfoDialog.OpType.CheckPasswords;
			base.Close();
		}

		private void OnShowLabelButtonClick(object sender, EventArgs e)
		{
			D.Func();
			// If the sender is not a Button, the click is ignored and the dialog stays open.
			Button button = sender as Button;
			if (button != null)
			{
				this.Op = DatabaseInfoDialog.OpType.ShowLabel;
				// Tag is unboxed to int, so a Tag that is not a boxed int throws
				// InvalidCastException.
				this.OpArg = (int)button.Tag;
				base.Close();
			}
		}

		private void OnConfigureCloudSyncButtonClick(object sender, EventArgs e)
		{
			D.Func();
			this.Op = DatabaseInfoDialog.OpType.ConfigureCloud;
			base.Close();
		}

		private void OnShowAutoBackupButtonClick(object sender, EventArgs e)
		{
			D.Func();
			try
			{
				// Opens the configured backup path through the shell. Any exception is shown in an
				// error box instead of being passed on.
				Process.Start(Settings.Default.BackupLocation);
			}
			catch (Exception ex)
			{
				CustomMessageBox.Show(this, ex.Message, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void OnConfigureAutoBackupButtonClick(object sender, EventArgs e)
		{
			D.Func();
			this.Op = DatabaseInfoDialog.OpType.ShowOptions;
			// The fixed value 5 is passed with ShowOptions for the caller to use.
			this.OpArg = 5;
			base.Close();
		}

		private void OnDialogLoaded(object sender, RoutedEventArgs e)
		{
			D.Func();
			ThemeUtils.OnWindowLoaded(this);
		}

		/// <summary>
		/// The row model bound to each dashboard element. Its Has* properties turn empty strings
		/// into hidden parts of the row.
		/// </summary>
		public class Info
		{
			public virtual string Name { get; set; }

			public virtual bool HasName
			{
				get
				{
					return !string.IsNullOrEmpty(this.Name);
				}
			}

			public virtual string Value { get; set; }

			public virtual string Color
			{
				get
				{
					// Rows that are not OK use the warning color, and all other rows use the
					// normal text color.
					if (!this.IsOK)
					{
						return ColorUtils.Warning();
					}
					return ColorUtils.PrimaryText();
				}
			}

			public virtual bool IsOK { get; set; }

			public virtual int Id { get; set; }

			public virtual bool HasMainButton
			{
				get
				{
					return !string.IsNullOrEmpty(this.MainButton);
				}
			}

			public virtual string MainButton { get; set; }

			public virtual bool HasExtraButton
			{
				get
				{
					return !string.IsNullOrEmpty(this.ExtraButton);
				}
			}

			public virtual string ExtraButton { get; set; }

			/// <summary>
			/// IsOK defaults to true, so rows that never set it show in the normal color.
			/// </summary>
			public Info()
			{
				this.IsOK = true;
			}
		}
	}
}
