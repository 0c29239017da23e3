using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Ui
{
	public sealed class AboutWindow : Window, IComponentConnector
	{
		public AboutWindow()
		{
			Log.aty(new object[0]);
			this.InitializeComponent();
			base.DataContext = this;
		}

		public string Text
		{
			get
			{
				StringBuilder stringBuilder = new StringBuilder(Localizer.btb(StringTable.ano(-30446167)));
				stringBuilder.Append(StringTable.ano(-30446203)).Append(Localizer.btb(StringTable.ano(-30446190)));
				stringBuilder.Append(StringTable.ano(-30446098)).Append(Localizer.btb(StringTable.ano(-30446083)));
				return stringBuilder.ToString();
			}
		}

		public string Price
		{
			get
			{
				if (!string.IsNullOrEmpty(AppInfo.cic().Price))
				{
					return string.Format(StringTable.ano(-30524261), Localizer.btb(StringTable.ano(-30446122)), AppInfo.cic().Price);
				}
				return null;
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			Log.aty(new object[0]);
			base.OnSourceInitialized(e);
			WindowHelper.bdn(this);
		}

		private void OnActivated(object sender, EventArgs e)
		{
			Log.aty(new object[0]);
			Analytics.aql(StringTable.ano(-30446293));
		}

		private void OnPurchaseClick(object sender, RoutedEventArgs e)
		{
			Log.aty(new object[0]);
			Analytics.aql(StringTable.ano(-30446274));
			string text;
			if (AppInfo.cic().cic(out text))
			{
				Analytics.aql(StringTable.ano(-30446315));
				MessageBox.Show(Localizer.btb(StringTable.ano(-30446228)), StringTable.ano(-30529754), MessageBoxButton.OK, MessageBoxImage.None);
				base.Close();
				return;
			}
			if (!string.IsNullOrEmpty(text))
			{
				Analytics.aql(StringTable.ano(-30446260));
				MessageBox.Show(text, Localizer.btb(StringTable.ano(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			Analytics.aql(StringTable.ano(-30445915));
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Log.aty(new object[0]);
			Analytics.aql(StringTable.ano(-30445891));
			base.Close();
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((AboutWindow)target).Activated += this.OnActivated;
				return;
			case 2:
				((Button)target).Click += this.OnCloseClick;
				return;
			case 3:
				((Button)target).Click += this.OnPurchaseClick;
				return;
			default:
				this._contentLoaded = true;
				return;
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri uri = new Uri(StringTable.ano(-30445934), UriKind.Relative);
			Application.LoadComponent(this, uri);
		}

		private bool _contentLoaded;
	}
}
