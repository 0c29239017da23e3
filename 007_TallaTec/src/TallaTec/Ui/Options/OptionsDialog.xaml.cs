/*
 * Runs an options window that opens on a chosen tab, given as one of the index constants at its
 * end, and saves application settings when it closes. Help opens at the anchor held in the
 * selected tab's Tag, or with a null anchor when no tab is selected.
 */
using System.Windows;
using System.Windows.Controls;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Ui.Options
{
	public partial class OptionsDialog : Window
	{
		public OptionsDialog(int initialTab = DATABASES_TAB)
		{
			D.Func();
			_initialTab = initialTab;
			InitializeComponent();
		}


		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			Close();
		}


		private void OnHelpButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func(_tabControl.SelectedIndex);
			string anchor = null;

			var selectedTab = _tabControl.SelectedItem as TabItem;
			if (selectedTab != null)
			{
				anchor = selectedTab.Tag as string;
			}

			HelpModel.Instance.ShowHelp(anchor);
		}


		private void OnDialogLoaded(object sender, RoutedEventArgs e)
		{
			D.Func();
			if (MiscUtils.IsUwp())
			{
				// On UWP the last tab is dropped, so the highest index constant no longer names a
				// tab there.
				_tabControl.Items.RemoveAt(_tabControl.Items.Count - 1);
			}

			// The initial index is applied after that removal, so it counts positions in the
			// trimmed item list.
			AsyncUtils.Call(() => _tabControl.SelectedIndex = _initialTab);
			ThemeUtils.OnWindowLoaded(this);
		}


		protected override void OnSourceInitialized(System.EventArgs e)
		{
			D.Func();
			base.OnSourceInitialized(e);
			this.HideMinimizeAndMaximizeButtons();
		}


		private void OnDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			D.Func();
			Properties.Settings.Default.Save();
		}


		private int _initialTab;

		/// <summary>
		/// Each value is a tab position in the TabControl, in display order, and is used directly
		/// as SelectedIndex.
		/// </summary>
		public const int DATABASES_TAB = 0;
		public const int SECURITY_TAB = 1;
		public const int PREFERENCES_TAB = 2;
		public const int APPEARANCE_TAB = 3;
		public const int AUTOFILL_TAB = 4;
		public const int AUTO_BACKUP_TAB = 5;
	}
}
