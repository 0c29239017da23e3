/*
 * Navigation window that hosts the setup pages and exposes itself through Instance from
 * construction until it closes. Closing it while WindowModel.Instance.IsSetup is still true shuts
 * the whole application down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using TallaTec.Models;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for SetupWindow.xaml
    /// </summary>
    public partial class SetupWindow : System.Windows.Navigation.NavigationWindow
    {
        public static SetupWindow Instance { get; private set; } = null;

        public SetupWindow()
        {
            D.Func();
            // Set before InitializeComponent, so Instance already refers to this window while its
            // content loads.
            Instance = this;
            InitializeComponent();
        }

        private void OnWindowActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        private void OnWindowClosed(object sender, EventArgs e) {
            D.Func();
            Instance = null;
            // Closing after setup has finished leaves the application running.
            if (WindowModel.Instance.IsSetup) {
                Application.Current.Shutdown();
            }
        }
    }
}
