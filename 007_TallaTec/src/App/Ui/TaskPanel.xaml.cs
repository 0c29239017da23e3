using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Ui
{
	public sealed class TaskPanel : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		private bool _contentLoaded;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Title => string.Format(StringTable.ano(-30442162), Localizer.btb(StringTable.ano(-30441824)), AppUnlock.bov().eor(), AppUnlock.bov().bow());

		public List<AppUnlock.TaskItem> Tasks { get; private set; }

		public TaskPanel()
		{
			Log.aty();
			InitializeComponent();
			base.DataContext = this;
			Tasks = new List<AppUnlock.TaskItem>(AppUnlock.bov().Tasks);
			UpdateVisibility();
		}

		private void OnLoaded(object a, RoutedEventArgs d)
		{
			Log.aty();
			AppUnlock.bov().bov(RefreshTasks);
			AppUnlock.bov().box(UpdateVisibility);
		}

		private void UpdateVisibility()
		{
			Log.aty();
			base.Visibility = (AppUnlock.bov().eop() ? Visibility.Visible : Visibility.Collapsed);
		}

		private void RefreshTasks()
		{
			Tasks = new List<AppUnlock.TaskItem>(AppUnlock.bov().Tasks);
			NotifyPropertyChanged(StringTable.ano(-30537267));
			NotifyPropertyChanged(StringTable.ano(-30441752));
		}

		private void OnUnloaded(object a, RoutedEventArgs d)
		{
			Log.aty();
			AppUnlock.bov().bow(RefreshTasks);
		}

		private void OnHideClick(object a, RoutedEventArgs d)
		{
			Log.aty();
			AppUnlock.bov().bov(false);
		}

		private void OnTaskClick(object a, RoutedEventArgs d)
		{
			Log.aty();
			Button button;
			if ((button = (a as Button)) != null)
			{
				AppUnlock.TaskItem task = Tasks.Find((AppUnlock.TaskItem o) => o.eou == (string)button.DataContext);
				if (task != null)
				{
					task.eov()(Window.GetWindow(this));
					task.l1lilliIililI = true;
				}
			}
		}

		private void NotifyPropertyChanged(string a)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(a));
			}
		}

		private void OnFinishClick(object a, RoutedEventArgs d)
		{
			Log.aty();
			AppUnlock.bov().eot();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(StringTable.ano(-30441740), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IComponentConnector.Connect(int A_1, object A_2)
		{
			switch (A_1)
			{
			case 1:
				((TaskPanel)A_2).Loaded += OnLoaded;
				((TaskPanel)A_2).Unloaded += OnUnloaded;
				break;
			case 3:
				((Button)A_2).Click += OnHideClick;
				break;
			case 4:
				((Button)A_2).Click += OnFinishClick;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IStyleConnector.Connect(int A_1, object A_2)
		{
			if (A_1 == 2)
			{
				((Button)A_2).Click += OnTaskClick;
			}
		}
	}
}
