using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Ui
{
    public sealed class ClosableWindow : Window, IComponentConnector
    {
        private bool contentLoaded;

        public ClosableWindow()
        {
            Log.aty([]);
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.aty([]);
            base.OnSourceInitialized(e);
            WindowHelper.bdn(this);
        }

        private void OnActivated(object sender, EventArgs e)
        {
            Log.aty([]);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            Close();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            Log.aty([]);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.ano(-30445886), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((ClosableWindow)target).Activated += OnActivated;
                    ((ClosableWindow)target).Closing += OnClosing;
                    break;
                case 2:
                    ((Button)target).Click += OnCloseClick;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }
    }
}
