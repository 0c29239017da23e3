/*
 * Shows which newer versions UpdateService reports and lets the user get the update. On load it
 * subscribes to the service's update-checked callback. If checkOnLoad is true, it also starts a
 * check and shows a modal PromptWindow until the callback closes it and refreshes the bindings.
 * Download either opens the download URL for a store version or runs a modal ProgressWindow, then
 * closes this window. Closing saves settings and unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using TallaTec.Models;
using TallaTec.Properties;

namespace App.Ui
{
    public sealed partial class UpdateWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passing false skips the check and the prompt, so the window shows whatever UpdateService
        /// already holds.
        /// </summary>
        public UpdateWindow(bool checkOnLoad = true)
        {
            Log.Trace();
            this.checkOnLoad = checkOnLoad;
            this.InitializeComponent();
            base.DataContext = this;
        }

        /// <summary>
        /// Built anew on each read. Each version gets a header from Major, Minor and Build, one
        /// formatted line per feature, and then a '\n'. With no update available it returns a
        /// translated fallback message instead. Because it is computed, bindings refresh only after
        /// OnUpdateChecked raises PropertyChanged.
        /// </summary>
        public string VersionsText
        {
            get
            {
                if (UpdateService.GetInstance().IsUpdateAvailable())
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (XVersion xVersion in UpdateService.GetInstance().GetVersions())
                    {
                        stringBuilder.AppendFormat(StringTable.Get(-30537540), xVersion.Major, xVersion.Minor, xVersion.Build);
                        foreach (string feature in xVersion.Features)
                        {
                            stringBuilder.AppendFormat(StringTable.Get(-30537575), feature);
                        }
                        stringBuilder.Append('\n');
                    }
                    return stringBuilder.ToString();
                }
                return Localizer.Translate(StringTable.Get(-30537500));
            }
        }

        public bool CanDownload
        {
            get
            {
                return UpdateService.GetInstance().IsUpdateAvailable();
            }
        }

        /// <summary>
        /// The callback is registered before CheckForUpdates starts. ShowPrompt then blocks here
        /// until the prompt window is closed.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            UpdateService.GetInstance().AddUpdateCheckedHandler(new Action(this.OnUpdateChecked));
            if (this.checkOnLoad)
            {
                UpdateService.GetInstance().CheckForUpdates(true);
                this.ShowPrompt();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.Trace();
            base.OnSourceInitialized(e);
            WindowHelper.Setup(this);
        }

        private void OnActivated(object sender, EventArgs e)
        {
            Log.Trace();
        }

        /// <summary>
        /// Kept in a field so ClosePrompt can close the modal prompt from the update-checked
        /// callback.
        /// </summary>
        private void ShowPrompt()
        {
            Log.Trace();
            this.prompt = new PromptWindow
            {
                Prompt = Localizer.Translate(StringTable.Get(-30537478)),
                Owner = Window.GetWindow(this)
            };
            this.prompt.ShowDialog();
        }

        /// <summary>
        /// The null check and reset make repeated calls do nothing, as does a call when no prompt
        /// was shown.
        /// </summary>
        private void ClosePrompt()
        {
            Log.Trace();
            if (this.prompt != null)
            {
                this.prompt.Close();
                this.prompt = null;
            }
        }

        /// <summary>
        /// Closes the prompt first, then raises two notifications so the computed properties are
        /// read again.
        /// </summary>
        private void OnUpdateChecked()
        {
            Log.Trace();
            this.ClosePrompt();
            this.OnPropertyChanged(StringTable.Get(-30537505));
            this.OnPropertyChanged(StringTable.Get(-30537680));
        }

        /// <summary>
        /// Saves Settings.Default so changes made while the window was open persist, then removes
        /// the callback registered in OnLoaded.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            Log.Trace();
            Settings.Default.Save();
            UpdateService.GetInstance().RemoveUpdateCheckedHandler(new Action(this.OnUpdateChecked));
        }

        /// <summary>
        /// For non-store builds, ShowDialog returns only after ProgressWindow closes. This window
        /// is closed afterwards in both branches.
        /// </summary>
        private void OnDownloadClick(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            if (Licensing.GetInstance().IsStoreVersion())
            {
                Browser.Open(UpdateService.GetInstance().GetDownloadUrl());
            }
            else
            {
                new ProgressWindow
                {
                    Owner = Window.GetWindow(this)
                }.ShowDialog();
            }
            base.Close();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            base.Close();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool checkOnLoad;

        private PromptWindow prompt;
    }
}
