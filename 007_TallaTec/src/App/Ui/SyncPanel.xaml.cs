using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;
using TallaTec.Properties;

namespace App.Ui
{
	public sealed class CloudSyncPanel : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		public sealed class CloudInfo
		{
			public string Name { get; set; }

			public string Title { get; set; }

			public string Logo { get; set; }
		}

		private bool handlersAttached;

		private bool restoreDatabaseMode;

		private CloudInfo selectedCloud;

		private bool _contentLoaded;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool RestoreDatabaseMode
		{
			get
			{
				return restoreDatabaseMode;
			}

			set
			{
				restoreDatabaseMode = value;
				NotifyPropertyChanged(StringTable.ano(-30537606));
			}
		}

		public string Title => AccountContext.ahs().eiv().Title();

		public string State => AccountContext.ahs().eiv().__n95aca004005f6cfc10866cf9();

		public string StateColor => AccountContext.ahs().eiv().__n495202da333c7373cce8cece();

		public bool NeedsRauthentication => AccountContext.ahs().eiv().__n894828d2d42ec84e0ae13c3f();

		public string ReauthenticateButton => AccountContext.ahs().eiv().__n6442b8210512c3e8049c22c8();

		public CloudInfo SelectedCloud
		{
			get
			{
				return selectedCloud;
			}

			set
			{
				if (value == selectedCloud)
				{
					return;
				}
				selectedCloud = value;
				if (value != null)
				{
					AccountContext.ahs().aht(value.Name);
					Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ShowSelectedCloud));
				}
			}
		}

		public List<CloudInfo> Clouds { get; private set; }

		public string LastSyncText => BuildLastSyncText();

		public string LastSyncColor
		{
			get
			{
				if (Settings.Default.LastSyncError != 0)
				{
					return StringTable.ano(-30524271);
				}
				return StringTable.ano(-30525117);
			}
		}

		public CloudSyncPanel()
		{
			Log.aty();
			LoadClouds();
			InitializeComponent();
			base.DataContext = this;
		}

		public static string BuildLastSyncText()
		{
			DateTime lastSyncTime = Settings.Default.LastSyncTime;
			if (!(lastSyncTime == default(DateTime) || !AccountContext.ahs().eiv().erq()))
			{
				if (Settings.Default.LastSyncError != 0)
				{
					return string.Format(StringTable.ano(-30524261), Localizer.btb(StringTable.ano(-30537644)), lastSyncTime.ToString(StringTable.ano(-30524217)));
				}
				return string.Format(StringTable.ano(-30524261), Localizer.btb(StringTable.ano(-30537296)), lastSyncTime.ToString(StringTable.ano(-30524217)));
			}
			return string.Empty;
		}

		private void OnLoaded(object a, RoutedEventArgs d)
		{
			Log.aty();
			if (!handlersAttached)
			{
				AccountContext.ahs().ahs(OnCloudChanged);
				AccountContext.ahs().ahu(OnSyncStateChanged);
				AccountContext.ahs().ahw(OnStateTextChanged);
				DataService.civ().cix(OnDataSynced);
				DataService.civ().ciz(OnDataChanged);
				handlersAttached = true;
			}
		}

		private void OnUnloaded(object a, RoutedEventArgs d)
		{
			Log.aty();
			AccountContext.ahs().aht(OnCloudChanged);
			AccountContext.ahs().ahv(OnSyncStateChanged);
			AccountContext.ahs().ahx(OnStateTextChanged);
			DataService.civ().ciy(OnDataSynced);
			DataService.civ().cja(OnDataChanged);
			handlersAttached = false;
		}

		private void LoadClouds()
		{
			Log.aty();
			Clouds = new List<CloudInfo>();
			int num = CloudRegistry.ye() - 1;
			for (int i = 0; i <= num; i++)
			{
				CloudInfo cloud = new CloudInfo
				{
					Name = CloudRegistry.ye(i),
					Title = CloudRegistry.yf(i),
					Logo = CloudRegistry.yg(i)
				};
				Clouds.Add(cloud);
				if (cloud.Name == AccountContext.ahs().eiv().Name)
				{
					selectedCloud = cloud;
				}
			}
		}

		private void ShowSelectedCloud()
		{
			Log.aty();
			if (SelectedCloud.Name != StringTable.ano(-30537327))
			{
				if (AccountContext.ahs().eiv().cfo() != null)
				{
					MessageBox.Show(AccountContext.ahs().eiv().cfo(), Localizer.btb(StringTable.ano(-30537318)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				AccountContext.ahs().eiv().__n436affcc913c77c2075321b1(Window.GetWindow(this));
			}
		}

		private void OnStateTextChanged()
		{
			Log.aty();
			NotifyPropertyChanged(StringTable.ano(-30537234));
			NotifyPropertyChanged(StringTable.ano(-30537222));
		}

		private void OnCloudChanged()
		{
			Log.aty();
			NotifyPropertyChanged(StringTable.ano(-30537267));
			NotifyPropertyChanged(StringTable.ano(-30537234));
			NotifyPropertyChanged(StringTable.ano(-30537222));
			NotifyPropertyChanged(StringTable.ano(-30537255));
			NotifyPropertyChanged(StringTable.ano(-30537422));
		}

		private void OnSyncStateChanged()
		{
			Log.aty();
			_ = AccountContext.ahs().eiv().State;
			NotifyPropertyChanged(StringTable.ano(-30537267));
			NotifyPropertyChanged(StringTable.ano(-30537234));
			NotifyPropertyChanged(StringTable.ano(-30537222));
			NotifyPropertyChanged(StringTable.ano(-30537255));
			NotifyPropertyChanged(StringTable.ano(-30537422));
		}

		private void OnDataChanged()
		{
			Log.aty();
			NotifyPropertyChanged(StringTable.ano(-30537457));
			NotifyPropertyChanged(StringTable.ano(-30537376));
			NotifyPropertyChanged(StringTable.ano(-30537255));
			NotifyPropertyChanged(StringTable.ano(-30537422));
		}

		private void OnDataSynced()
		{
			Log.aty();
			NotifyPropertyChanged(StringTable.ano(-30537457));
			NotifyPropertyChanged(StringTable.ano(-30537376));
			NotifyPropertyChanged(StringTable.ano(-30537255));
			NotifyPropertyChanged(StringTable.ano(-30537422));
		}

		private void NotifyPropertyChanged(string A_0)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(A_0));
			}
		}

		private void OnHyperlinkRequestNavigate(object a, RequestNavigateEventArgs d)
		{
			try
			{
				Browser.eqy(((Hyperlink)a).NavigateUri.ToString());
			}
			catch (Exception ex)
			{
				Log.atx(ex);
			}
			d.Handled = true;
		}

		private void OnReauthenticateClick(object a, RoutedEventArgs d)
		{
			Log.aty();
			if (AccountContext.ahs().eiv().cfo() != null)
			{
				MessageBox.Show(AccountContext.ahs().eiv().cfo(), Localizer.btb(StringTable.ano(-30537318)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			AccountContext.ahs().eiv().__nd5dd6445a6135bca1560f317(Window.GetWindow(this));
		}

		private void OnCopyCommandExecuted(object a, ExecutedRoutedEventArgs d)
		{
			Log.aty();
			new CopyTextWindow
			{
				Owner = Window.GetWindow(this)
			}.ShowDialog();
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(StringTable.ano(-30537356), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int A_1, object A_2)
		{
			switch (A_1)
			{
			case 1:
				((CloudSyncPanel)A_2).Loaded += OnLoaded;
				((CloudSyncPanel)A_2).Unloaded += OnUnloaded;
				break;
			case 2:
				((CommandBinding)A_2).Executed += OnCopyCommandExecuted;
				break;
			case 4:
				((Hyperlink)A_2).RequestNavigate += OnHyperlinkRequestNavigate;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IStyleConnector.Connect(int A_1, object A_2)
		{
			if (A_1 == 3)
			{
				((Button)A_2).Click += OnReauthenticateClick;
			}
		}
	}
}
