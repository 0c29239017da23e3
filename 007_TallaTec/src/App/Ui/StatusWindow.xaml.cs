/*
 * Shows a one-screen status summary of the database file, its encryption, cloud sync, automatic
 * backup and three account entries. Each appears as a StatusItemControl whose DataContext is a
 * StatusItemData built in the constructor. A row that needs attention is flagged, which turns its
 * Color from Silver to Red. Some actions happen in place, such as opening the database or backup
 * folder. The others record a StatusKind and a selected index and close the window, so the opener
 * can read GetState and GetSelectedIndex afterwards. Closing without such an action leaves the
 * state at None.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;

namespace App.Ui
{
	public sealed partial class StatusWindow : Window
	{
		/// <summary>
		/// Starts as None, and the navigation handlers set it just before Close.
		/// </summary>
		private StatusWindow.StatusKind state;

		/// <summary>
		/// Has meaning only with Item, where it holds the clicked button's Tag, or with Settings,
		/// where it is 0 for the sync click and 5 for the backup-interval click. Otherwise it stays
		/// 0.
		/// </summary>
		private int selectedIndex;

		public StatusWindow()
		{
			Log.aty();
			InitializeComponent();
			// Makes the window's own members the binding source for its XAML. Each row then gets
			// its own DataContext below.
			DataContext = this;
			SetState(StatusKind.None);
			ShowDatabaseInfo();
			ShowSyncInfo();
			ShowBackupInfo();
			ShowItemsInfo();
		}

		public StatusWindow.StatusKind GetState()
		{
			return state;
		}

		private void SetState(StatusWindow.StatusKind value)
		{
			state = value;
		}

		public int GetSelectedIndex()
		{
			return selectedIndex;
		}

		private void SetSelectedIndex(int value)
		{
			selectedIndex = value;
		}

		private void OnActivated(object sender, EventArgs e)
		{
			Log.aty();
		}

		private void ShowDatabaseInfo()
		{
			fileItem.DataContext = new StatusWindow.StatusItemData()
			{
				Name = Localizer.btb("File path"),
				Value = Licensing.cdq().cdr(),
				ActionText = Localizer.btb(StringTable.ano(-30539552))
			};
			fileItem.din(OnFilePathClick);
			sizeItem.DataContext = new StatusWindow.StatusItemData()
			{
				Name = Localizer.btb("File size"),
				Value = TimeConverter.bat(TimeConverter.eli(Licensing.cdq().erb()), 0)
			};
			dateItem.DataContext = new StatusWindow.StatusItemData()
			{
				Name = Localizer.btb("Last changed"),
				Value = TimeConverter.elh(Licensing.cdq().erb()).ToString("")
			};
			Passwords.PasswordStrength strength = Passwords.bxx().bxx(Licensing.cdq().Password.ehl());
			StatusItemControl itemControl = encryptionItem;
			StatusWindow.StatusItemData data = new StatusWindow.StatusItemData()
			{
				Name = Localizer.btb("Database decrypted using"),
				Value = PasswordStrengthView.FormatElapsed(strength.eqm())
			};
			// The encryption row turns red when byd() reports 1 or lower.
			data.SetWarning(strength.byd() <= 1);
			data.ActionText = Localizer.btb(StringTable.ano(-30539728));
			itemControl.DataContext = data;
			encryptionItem.din(OnEncryptionClick);
		}

		private void ShowSyncInfo()
		{
			Log.aty();
			AccountInfo account = AccountContext.ahs().eiv();
			StatusItemControl itemControl = syncStatusItem;
			// The account named "WiFi" is a special case: its name shows as the localized "Wi-Fi",
			// the row is flagged, and the account and last-sync rows below are left blank.
			StatusWindow.StatusItemData data = new StatusWindow.StatusItemData()
			{
				Name = Localizer.btb("Last synced with"),
				Value = ((account.Name == "WiFi") ? Localizer.btb("Wi-Fi") : account.Title())
			};
			data.SetWarning(account.Name == "WiFi");
			data.ActionText = Localizer.btb(StringTable.ano(-30539652));
			itemControl.DataContext = data;
			syncStatusItem.din(OnSyncClick);
			StatusItemControl itemControl2 = syncAccountItem;
			StatusWindow.StatusItemData data2 = new StatusWindow.StatusItemData()
			{
				Value = ((account.Name == "WiFi") ? "" : account.__n95aca004005f6cfc10866cf9())
			};
			// The account row turns red when account.err() returns false.
			data2.SetWarning(!account.err());
			itemControl2.DataContext = data2;
			StatusItemControl itemControl3 = syncErrorItem;
			StatusWindow.StatusItemData data3 = new StatusWindow.StatusItemData()
			{
				Value = ((account.Name == "WiFi") ? "" : CloudSyncPanel.BuildLastSyncText())
			};
			// Any nonzero LastSyncError flags the last-sync row, even when its text is blank in
			// the Wi-Fi case.
			data3.SetWarning(TallaTec.Properties.Settings.Default.LastSyncError != 0);
			itemControl3.DataContext = data3;
		}

		private void ShowBackupInfo()
		{
			Log.aty();
			StatusItemControl itemControl = backupIntervalItem;
			// A BackupInterval of 0 means automatic backup is off. The row then shows Off and is
			// flagged, and the next-backup row stays empty.
			StatusWindow.StatusItemData data = new StatusWindow.StatusItemData()
			{
				Name = Localizer.btb("Automatic backup interval"),
				Value = (TallaTec.Properties.Settings.Default.BackupInterval == 0) ? Localizer.btb("Off") : BackupSettingsView.FormatInterval(TallaTec.Properties.Settings.Default.BackupInterval)
			};
			data.SetWarning(TallaTec.Properties.Settings.Default.BackupInterval == 0);
			data.ActionText = Localizer.btb(StringTable.ano(-30539652));
			itemControl.DataContext = data;
			backupIntervalItem.din(OnBackupIntervalClick);
			// With no backup location set, the row keeps its empty or null Value but gets no name
			// or action text.
			backupLocationItem.DataContext = new StatusWindow.StatusItemData()
			{
				Name = (string.IsNullOrEmpty(TallaTec.Properties.Settings.Default.BackupLocation) ? "" : Localizer.btb("Backup location")),
				Value = TallaTec.Properties.Settings.Default.BackupLocation,
				ActionText = (string.IsNullOrEmpty(TallaTec.Properties.Settings.Default.BackupLocation) ? "" : Localizer.btb(StringTable.ano(-30539552)))
			};
			backupLocationItem.din(OnBackupLocationClick);
			StatusItemControl itemControl2 = lastBackupItem;
			StatusWindow.StatusItemData data2 = new StatusWindow.StatusItemData()
			{
				Value = BackupSettingsView.GetLastBackupText()
			};
			// The last-backup row is flagged while LastBackupFailed is true.
			data2.SetWarning(TallaTec.Properties.Settings.Default.LastBackupFailed);
			itemControl2.DataContext = data2;
			nextBackupItem.DataContext = new StatusWindow.StatusItemData()
			{
				Value = ((TallaTec.Properties.Settings.Default.BackupInterval == 0) ? "" : BackupSettingsView.GetNextBackupText())
			};
		}

		private void ShowItemsInfo()
		{
			Log.aty();
			// Entries are fetched by the fixed ids -13, -6 and -7, and the same variable is reused
			// for each of them.
			AccountEntry entry = AccountRepository.bxe(-13);
			StatusItemControl itemControl = subscriptionItem;
			// If CompromiseChecker.bli().ens() still holds the default DateTime, the value reads
			// "Failed to retrieve" instead of the entry's field. The row is flagged whenever that
			// field is nonzero, and it is the only row with a second action, wired through dip.
			StatusWindow.StatusItemData data = new StatusWindow.StatusItemData()
			{
				Name = entry.Name + " date/time",
				Value = ((CompromiseChecker.bli().ens() == default(DateTime)) ? Localizer.btb("Failed to retrieve") : entry.l1lilliIililI.ToString()),
				Id = entry.Id
			};
			data.SetWarning(entry.l1lilliIililI != 0);
			data.ActionText = Localizer.btb(StringTable.ano(-30539552));
			data.SecondActionText = Localizer.btb(StringTable.ano(-30539369));
			itemControl.DataContext = data;
			subscriptionItem.din(OnItemClick);
			subscriptionItem.dip(OnItemActionClick);
			entry = AccountRepository.bxe(-6);
			primaryAccountItem.DataContext = new StatusWindow.StatusItemData()
			{
				Name = entry.Name + " date/time",
				Value = entry.l1lilliIililI.ToString(),
				Id = entry.Id,
				ActionText = Localizer.btb(StringTable.ano(-30539552))
			};
			primaryAccountItem.din(OnItemClick);
			entry = AccountRepository.bxe(-7);
			secondaryAccountItem.DataContext = new StatusWindow.StatusItemData()
			{
				Name = entry.Name + " date/time",
				Value = entry.l1lilliIililI.ToString(),
				Id = entry.Id,
				ActionText = Localizer.btb(StringTable.ano(-30539552))
			};
			secondaryAccountItem.din(OnItemClick);
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Log.aty();
			Close();
		}

		private void OnFilePathClick(object sender, EventArgs e)
		{
			Log.aty();
			// Opens the folder that holds the database file, the same path shown in the file-path
			// row.
			Process.Start(Path.GetDirectoryName(Licensing.cdq().cdr()));
		}

		private void OnEncryptionClick(object sender, EventArgs e)
		{
			Log.aty();
			SetState(StatusKind.Password);
			Close();
		}

		private void OnItemActionClick(object sender, EventArgs e)
		{
			Log.aty();
			SetState(StatusKind.ItemAction);
			Close();
		}

		private void OnItemClick(object sender, EventArgs e)
		{
			Log.aty();
			Button button;
			// Only a Button sender is handled, and its Tag must hold a boxed int or the cast
			// throws InvalidCastException. With any other sender the window stays open.
			if ((button = sender as Button) != null)
			{
				SetState(StatusKind.Item);
				SetSelectedIndex((int)button.Tag);
				Close();
			}
		}

		private void OnSyncClick(object sender, EventArgs e)
		{
			Log.aty();
			SetState(StatusKind.Settings);
			SetSelectedIndex(0);
			Close();
		}

		private void OnBackupLocationClick(object sender, EventArgs e)
		{
			Log.aty();
			try
			{
				// If Process.Start fails, for example because the folder no longer exists, the
				// error text is shown and the window stays open.
				Process.Start(TallaTec.Properties.Settings.Default.BackupLocation);
			}
			catch (Exception exception)
			{
				MessageBox.Show(exception.Message, Localizer.btb("Backup folder has been moved or deleted"), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void OnBackupIntervalClick(object sender, EventArgs e)
		{
			Log.aty();
			SetState(StatusKind.Settings);
			SetSelectedIndex(5);
			Close();
		}

		/// <summary>
		/// Tells the opener what to do after the window closes; None means nothing follows.
		/// </summary>
		public enum StatusKind
		{
			None,
			Password,
			Item,
			ItemAction,
			Settings
		}

		/// <summary>
		/// Binding model for one status row. Every member is plain storage except Color, which is
		/// derived from the warning flag.
		/// </summary>
		public sealed class StatusItemData
		{
			private string name;

			private string value;

			private bool isWarning;

			private int id;

			private string actionText;

			private string secondActionText;

			public StatusItemData()
			{
			}

			public string Name
			{
				get
				{
					return this.name;
				}
				set
				{
					this.name = value;
				}
			}

			public string Value
			{
				get
				{
					return this.value;
				}
				set
				{
					this.value = value;
				}
			}

			/// <summary>
			/// Returns "Red" when SetWarning(true) was the last call, otherwise "Silver", which
			/// includes a fresh instance.
			/// </summary>
			public string Color
			{
				get
				{
					if (this.isWarning)
					{
						return "Red";
					}
					return "Silver";
				}
			}

			public int Id
			{
				get
				{
					return this.id;
				}
				set
				{
					this.id = value;
				}
			}

			public string ActionText
			{
				get
				{
					return this.actionText;
				}
				set
				{
					this.actionText = value;
				}
			}

			public string SecondActionText
			{
				get
				{
					return this.secondActionText;
				}
				set
				{
					this.secondActionText = value;
				}
			}

			/// <summary>
			/// The only way to set the flag. Nothing reads it back except Color.
			/// </summary>
			public void SetWarning(bool warning)
			{
				this.isWarning = warning;
			}
		}
	}
}
