using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Ui
{
	public sealed class LabelEditWindow : Window, INotifyPropertyChanged, IComponentConnector
	{
		private string labelColor = StringTable.ano(-30529838);

		private string iconSource = StringTable.ano(-30530011);

		internal TextBox labelNameTextBox;

		private bool _contentLoaded;

		public event PropertyChangedEventHandler PropertyChanged;

		public string LabelName { get; set; }

		public bool IsPinToTop { get; set; }

		public string LabelColor
		{
			get
			{
				return labelColor;
			}
			set
			{
				labelColor = value;
				NotifyPropertyChanged(StringTable.ano(-30529990));
			}
		}

		public string IconSource
		{
			get
			{
				return iconSource;
			}
			set
			{
				iconSource = value;
				NotifyPropertyChanged(StringTable.ano(-30530035));
			}
		}

		public LabelEditWindow()
		{
			Log.aty();
			InitializeComponent();
			base.DataContext = this;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			Log.aty();
			base.OnSourceInitialized(e);
			WindowHelper.bdn(this);
		}

		private void OnActivated(object a, EventArgs d)
		{
			Log.aty();
		}

		private void OnColorClick(object a, RoutedEventArgs d)
		{
			Log.aty();
			ColorPickerWindow picker = new ColorPickerWindow
			{
				Color = LabelColor,
				Owner = Window.GetWindow(this)
			};
			if (picker.ShowDialog() == true)
			{
				IconSource = StringTable.ano(-30530020);
				LabelColor = picker.Color;
			}
			d.Handled = true;
		}

		private void OnOkClick(object a, RoutedEventArgs d)
		{
			base.DialogResult = true;
		}

		private void OnCancelClick(object a, RoutedEventArgs d)
		{
			base.DialogResult = false;
		}

		private void NotifyPropertyChanged(string A_0)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(A_0));
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(StringTable.ano(-30529928), UriKind.Relative);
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
				((LabelEditWindow)A_2).Activated += OnActivated;
				break;
			case 2:
				labelNameTextBox = (TextBox)A_2;
				break;
			case 3:
				((Button)A_2).Click += OnColorClick;
				break;
			case 4:
				((Button)A_2).Click += OnOkClick;
				break;
			case 5:
				((Button)A_2).Click += OnCancelClick;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
