/*
 * Drives the WPF application's lifetime. On startup it repairs a damaged per-user configuration,
 * gives the default web proxy the user's credentials, starts App Center reporting as the settings
 * allow, brings up the services and writes per-executable registry values. The order matters
 * because every step after RepairConfiguration reads TallaTec settings, which come from the user
 * configuration file. Activation and deactivation keep a foreground flag and notify the license
 * manager, and on exit the shutdown service runs before settings are saved. ConfirmExit is the
 * shared way to quit.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Net;
using Microsoft.Win32;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace App.Ui
{
	public sealed partial class MainApplication : Application
	{
		/// <summary>
		/// False until the first Activated event; after that it follows Activated and Deactivated.
		/// </summary>
		private bool isForeground;

		public MainApplication()
		{
		}

		public static MainApplication GetInstance()
		{
			// Application.Current is cast to this type, so the cast throws InvalidCastException if
			// the running application is another Application subclass.
			return (MainApplication)Current;
		}

		public bool IsForeground()
		{
			return isForeground;
		}

		private void SetForeground(bool value)
		{
			isForeground = value;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			Log.aty();
			Log.aty();
			ModuleLoader.alf().ejm();
			// Runs first because a corrupt user.config makes any later read of
			// TallaTec.Properties.Settings fail.
			RepairConfiguration();
			ConfigureProxy();
			StartTelemetry();
			// Contains does an exact, case-sensitive match, so only the argument spelled exactly
			// "/autostart" marks the start as silent.
			InitializeServices(e.Args.Contains("/autostart"));
			AppContext2.ceh().cei();
			ApplyRegistrySettings();
		}

		private void StartTelemetry()
		{
			Log.aty();
			List<Type> list = new List<Type>();
			// The list holds only the App Center services the user has allowed, and the country
			// code is set only when analytics is on.
			if (TallaTec.Properties.Settings.Default.CrashReporting)
			{
				list.Add(typeof(Crashes));
			}
			if (TallaTec.Properties.Settings.Default.UsageStatistics)
			{
				list.Add(typeof(Analytics));
				AppCenter.SetCountryCode(RegionInfo.CurrentRegion.TwoLetterISORegionName);
			}
			// With both options off, App Center is never started.
			if (list.Count != 0)
			{
				// Browser.ccx() chooses which of two App Center app secrets is used, and the same
				// check gates AppInfo in InitializeServices.
				if (Browser.ccx())
				{
					AppCenter.Start("APP_CENTER_SECRET_STORE", list.ToArray());
					return;
				}
				AppCenter.Start("APP_CENTER_SECRET", list.ToArray());
			}
		}

		private void InitializeServices(bool startedSilently)
		{
			Log.aty();
			TallaTec.Properties.Settings.Default.Init();
			Localizer.btb().epj();
			DataService.civ().esc();
			LicenseManager.aou().aou(startedSilently);
			ShutdownService.cfd().ern();
			Passwords.bxx().eql();
			NotificationService.awr().eko();
			BackupService.bak().elb();
			if (Browser.ccx())
			{
				AppInfo.cic().erw();
			}
		}

		private void OnApplicationExit(object sender, ExitEventArgs e)
		{
			Log.aty();
			// Settings are saved after ShutdownService.cfd().cfe() runs, so any setting it changes
			// is still written.
			ShutdownService.cfd().cfe();
			TallaTec.Properties.Settings.Default.Save();
			AppContext2.ceh().cej();
			TelemetryService.yt().ehp();
		}

		private void OnApplicationDeactivated(object sender, EventArgs e)
		{
			Log.aty();
			Log.aty();
			SetForeground(false);
			LicenseManager.aou().ejy();
		}

		private void OnApplicationActivated(object sender, EventArgs e)
		{
			Log.aty();
			Log.aty();
			SetForeground(true);
			LicenseManager.aou().ejx();
		}

		public static void ConfirmExit()
		{
			Log.aty();
			// ParanoidMode skips the prompt and quits at once. WarnAppExit is cleared and saved
			// before the answer is known, so even after a No the question is not asked again
			// unless the setting is turned back on.
			if (TallaTec.Properties.Settings.Default.WarnAppExit && !TallaTec.Properties.Settings.Default.ParanoidMode)
			{
				TallaTec.Properties.Settings.Default.WarnAppExit = false;
				TallaTec.Properties.Settings.Default.Save();
				if (MessageBox.Show(Localizer.btb("Close the application entirely?"), "TallaTec", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
			}
			Current.Shutdown();
		}

		private void ApplyRegistrySettings()
		{
			Log.aty();
			try
			{
				string value = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
				// Both keys are created under HKEY_CURRENT_USER if they are missing. The value
				// name is the executable's file name, for example "App.exe", and an existing value
				// is never overwritten.
				using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringTable.ano(-30529736)))
				{
					if (registryKey.GetValue(value) == null)
					{
						registryKey.SetValue(value, 1, RegistryValueKind.DWord);
					}
				}
				using (RegistryKey registryKey2 = Registry.CurrentUser.CreateSubKey(StringTable.ano(-30529715)))
				{
					if (registryKey2.GetValue(value) == null)
					{
						registryKey2.SetValue(value, 10000, RegistryValueKind.DWord);
					}
				}
			}
			catch (Exception exception)
			{
				// Registry failures are only logged, and startup continues.
				Log.atx(exception);
			}
		}

		private void ConfigureProxy()
		{
			Log.aty();
			try
			{
				if (WebRequest.DefaultWebProxy != null)
				{
					// Lets requests through a proxy that requires authentication use the logged-on
					// user's credentials. A missing proxy is skipped, and errors are only logged.
					WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
				}
			}
			catch (Exception exception)
			{
				Log.atx(exception);
			}
		}

		public static void RepairConfiguration()
		{
			Log.aty();
			try
			{
				// Opening the per-user configuration forces it to be parsed, so a corrupt
				// user.config throws here instead of at the first settings read.
				ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			}
			catch (ConfigurationErrorsException ex)
			{
				Log.atx(ex);
				string text = string.Empty;
				// The path comes from the exception, or from an inner ConfigurationErrorsException
				// when the outer one has none. If neither gives a path, nothing is deleted and no
				// message is shown.
				if (!string.IsNullOrEmpty(ex.Filename))
				{
					text = ex.Filename;
				}
				else
				{
					ConfigurationErrorsException ex2;
					if ((ex2 = (ex.InnerException as ConfigurationErrorsException)) != null && !string.IsNullOrEmpty(ex2.Filename))
					{
						text = ex2.Filename;
					}
				}
				if (!string.IsNullOrEmpty(text) && File.Exists(text))
				{
					FileInfo fileInfo = new FileInfo(text);
					// The watcher exists before the delete so that a deletion which has not
					// finished yet can be waited for. WaitForChanged blocks until the file is
					// gone.
					using (FileSystemWatcher fileSystemWatcher = new FileSystemWatcher(fileInfo.Directory.FullName, fileInfo.Name))
					{
						File.Delete(text);
						if (File.Exists(text))
						{
							fileSystemWatcher.WaitForChanged(WatcherChangeTypes.Deleted);
						}
					}
					Log.atx(new object[]
					{
						"Exception"
					});
					MessageBox.Show(StringTable.ano(-30525190), "TallaTec", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}
		}
	}
}
