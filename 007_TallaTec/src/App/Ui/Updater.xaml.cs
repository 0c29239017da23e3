using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace App.Ui
{
	public sealed class MainNavigationWindow : NavigationWindow, IComponentConnector
	{
		private static MainNavigationWindow instance;

		private bool _contentLoaded;

		public MainNavigationWindow()
		{
			Log.aty();
			SetInstance(this);
			InitializeComponent();
		}

		public static MainNavigationWindow GetInstance()
		{
			return instance;
		}

		private static void SetInstance(MainNavigationWindow A_0)
		{
			instance = A_0;
		}

		private void OnActivated(object a, EventArgs d)
		{
			Log.aty();
		}

		private void OnClosed(object a, EventArgs d)
		{
			Log.aty();
			SetInstance(null);
			if (LicenseManager.aou().aow())
			{
				Application.Current.Shutdown();
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(StringTable.ano(-30441944), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int A_1, object A_2)
		{
			if (A_1 == 1)
			{
				((MainNavigationWindow)A_2).Closed += OnClosed;
				((MainNavigationWindow)A_2).Activated += OnActivated;
			}
			else
			{
				_contentLoaded = true;
			}
		}
	}
}
