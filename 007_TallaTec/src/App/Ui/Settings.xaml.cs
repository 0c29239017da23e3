/*
 * A tabbed settings window that opens on the requested tab and saves the application settings when
 * it closes. While it is open, it listens to AccountContext; when the account status reports a
 * change, it brings itself forward and reloads DataService. The listener is added on load and
 * removed on closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
	public sealed partial class TabSelectorWindow : Window
	{
		int m_tabIndex;

		public TabSelectorWindow(int tab = 0)
		{
			Log.Debug();

			m_tabIndex = tab;
			InitializeComponent();
		}

		private void OnClose(object sender , RoutedEventArgs e)
		{
			Log.Debug();
			Close();
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			Log.Debug();

			AccountContext.Instance.AddListener(OnStateChanged);

			if (Browser.HasWindowsHello())
			{
				// When Windows Hello is available, the last tab is removed, so the tab index
				// refers to the tabs that remain.
				tabControl.Items.RemoveAt(tabControl.Items.Count - 1);
			}

			// Deferred through the dispatcher so the selection is made after loading finishes and
			// after any tab is removed.
			Dispatcher.BeginInvoke(new Action(SelectTab));
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			Log.Debug();

			base.OnSourceInitialized(e);
			WindowHelper.RemoveIcon(this);
		}

		private void OnActivated(object sender , EventArgs e)
		{
			Log.Debug();
		}

		private void OnWindowClosing(object sender , CancelEventArgs e)
		{
			Log.Debug();

			AccountContext.Instance.RemoveListener(OnStateChanged);

			TallaTec.Properties.Settings.Default.Save();
		}

		private void OnStateChanged()
		{
			Log.Debug();

			if (AccountContext.Instance.GetStatus().IsChanged())
			{
				Activate();
				DataService.Instance.Reload();
			}
		}

		private void SelectTab()
		{
			tabControl.SelectedIndex = m_tabIndex;
		}
	}
}
