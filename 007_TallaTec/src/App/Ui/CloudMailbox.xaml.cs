using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Ui
{
	public sealed class ImagePreviewPanel : UserControl, IComponentConnector
	{
		private bool _contentLoaded;

		public ImagePreviewPanel()
		{
			InitializeComponent();
		}

		private void OnPreviewClick(object a, RoutedEventArgs d)
		{
			Log.aty();
			new ImagePreviewWindow
			{
				Image = (base.DataContext as ImageItem).Data,
				Owner = Window.GetWindow(this)
			}.ShowDialog();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(StringTable.ano(-30454729), UriKind.Relative);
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
				((Button)A_2).Click += OnPreviewClick;
			}
			else
			{
				_contentLoaded = true;
			}
		}
	}
}
