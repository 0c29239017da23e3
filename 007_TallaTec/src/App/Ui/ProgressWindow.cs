/*
 * Shows progress for a download run by the shared UpdateService. On load it registers its
 * callbacks and starts the download, and progress reports become a percentage in Received. A
 * finished download is launched and the application shut down. An error is reported with an offer
 * to open the download page. Closing the window unregisters the callbacks and cancels any download
 * still running.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace App.Ui
{
    public sealed partial class ProgressWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ProgressWindow()
        {
            Log.Trace();
            this.InitializeComponent();
            base.DataContext = this;
        }

        /// <summary>
        /// Computed on each read from Received, so bindings see a new text only when a
        /// PropertyChanged for it is raised.
        /// </summary>
        public string Message
        {
            get
            {
                return string.Format(StringTable.Get(-30539484), Localizer.Translate(StringTable.Get(-30539465)), this.Received);
            }
        }

        public long Received
        {
            get
            {
                return this.received;
            }

            // Raises its two notifications only when the percentage actually changes, so repeated
            // reports at the same percent cause no refresh.
            private set
            {
                if (value != this.received)
                {
                    this.received = value;
                    this.OnPropertyChanged(StringTable.Get(-30539498));
                    this.OnPropertyChanged(StringTable.Get(-30539417));
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Trace();
            UpdateService.GetInstance().AddDownloadedHandler(new Action<string>(this.OnDownloaded));
            UpdateService.GetInstance().AddErrorHandler(new Action<string>(this.OnError));
            UpdateService.GetInstance().AddProgressHandler(new Action<long, long>(this.OnProgress));
            UpdateService.GetInstance().StartDownload();
        }

        /// <summary>
        /// Multiplies before dividing so integer division keeps precision: 512 of 2048 gives 51200
        /// / 2048 = 25, whereas dividing first would give 0. A total of 0 yields 0 instead of
        /// dividing by zero.
        /// </summary>
        private void OnProgress(long received, long total)
        {
            this.Received = ((total == 0L) ? 0 : ((int)(received * 100L / total)));
        }

        /// <summary>
        /// Shows the error, then asks yes or no, and Yes opens the download URL in the browser. The
        /// window closes either way, which runs OnClosing.
        /// </summary>
        private void OnError(string message)
        {
            Log.Trace(message);
            MessageBox.Show(message, Localizer.Translate(StringTable.Get(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            if (MessageBox.Show(Localizer.Translate(StringTable.Get(-30539403)), StringTable.Get(-30529754), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Browser.Open(UpdateService.GetInstance().GetDownloadUrl());
            }
            base.Close();
        }

        /// <summary>
        /// Starting the file and shutting down share one try, so if Process.Start throws the app
        /// keeps running and the error path runs instead. The finally block clears
        /// Mouse.OverrideCursor so the default cursor returns in every case.
        /// </summary>
        private void OnDownloaded(string path)
        {
            Log.Trace(path);
            try
            {
                Process.Start(path);
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                this.OnError(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            base.Close();
        }

        /// <summary>
        /// The delegates passed here are new objects, but they equal those added in OnLoaded
        /// because they share target and method. A download still in progress is cancelled, so
        /// closing mid-download stops it.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            Log.Trace();
            UpdateService.GetInstance().RemoveDownloadedHandler(new Action<string>(this.OnDownloaded));
            UpdateService.GetInstance().RemoveErrorHandler(new Action<string>(this.OnError));
            UpdateService.GetInstance().RemoveProgressHandler(new Action<long, long>(this.OnProgress));
            if (UpdateService.GetInstance().IsDownloading())
            {
                UpdateService.GetInstance().CancelDownload();
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private long received;
    }
}
