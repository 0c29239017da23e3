/*
 * A window that shows and controls the run of the CompromiseChecker singleton: it starts and stops
 * the check, shows progress as a percentage, and reports errors and the final count in message
 * boxes. Callbacks are subscribed when the window loads and unsubscribed when it closes. The
 * window is its own DataContext and raises PropertyChanged so bound controls pick up Progress and
 * the checker's state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace App.Ui
{
	public sealed partial class ProgressWindow2 : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Percent complete, from 0 to 100, set only from checker callbacks.
		/// </summary>
		long m_progress;

		public ProgressWindow2()
		{
			Log.Debug();

			InitializeComponent();
			DataContext = this;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsChecking => CompromiseChecker.Instance.IsChecking;

		public long Progress
		{
			get { return m_progress; }
			private set
			{
				// Notifies only on a real change, so repeated callbacks with the same percent
				// cause no redraw.
				if (value != m_progress)
				{
					m_progress = value;
					// Raises the notification that makes bindings read Progress again.
					RaiseEvent(StringTable.Get(-30537168));
				}
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			Log.Debug();

			base.OnSourceInitialized(e);
			WindowHelper.RemoveIcon(this);
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			Log.Debug();

			CompromiseChecker.Instance.Subscribe(new Action<long, long>(OnProgress));
			CompromiseChecker.Instance.Subscribe(new Action<string>(OnError));
			CompromiseChecker.Instance.Subscribe(new Action<long>(OnCompleted));
		}

		void OnActivated(object sender, EventArgs e)
		{
			Log.Debug();
		}

		void OnWindowClosing(object sender, CancelEventArgs e)
		{
			Log.Debug();

			// New delegate instances are passed; they equal the subscribed ones because they wrap
			// the same method on the same window.
			CompromiseChecker.Instance.Unsubscribe(new Action<long, long>(OnProgress));
			CompromiseChecker.Instance.Unsubscribe(new Action<string>(OnError));
			CompromiseChecker.Instance.Unsubscribe(new Action<long>(OnCompleted));
		}

		void OnProgress(long done, long total)
		{
			// Multiplies before dividing to keep integer precision: done 37 of 200 gives 3700 /
			// 200 = 18.
			Progress = done * 100 / total;
		}

		void OnError(string message)
		{
			Log.Debug();

			Progress = 0;
			// Error, completion and stop all reset progress and raise a second notification, so
			// the bound checker state is read again.
			RaiseEvent(StringTable.Get(-30537215));
			MessageBox.Show(message, Localizer.Get(StringTable.Get(-30524465)), MessageBoxButton.OK,
				MessageBoxImage.Warning);
		}

		void OnCompleted(long count)
		{
			Log.Debug();

			Progress = 0;
			RaiseEvent(StringTable.Get(-30537215));
			MessageBox.Show(string.Format(StringTable.Get(-30524261), Localizer.Get(StringTable.Get(-30537200)), count),
				StringTable.Get(-30529754), MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		void OnStop(object sender, RoutedEventArgs e)
		{
			Log.Debug();

			CompromiseChecker.Instance.Stop();
			RaiseEvent(StringTable.Get(-30537215));
		}

		void OnStart(object sender, RoutedEventArgs e)
		{
			Log.Debug();

			CompromiseChecker.Instance.Start();
		}

		void OnClose(object sender, RoutedEventArgs e)
		{
			Log.Debug();

			Close();
		}

		void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				// Opens the link in the browser and only logs a failure; setting Handled stops WPF
				// from navigating by itself.
				Browser.Open(((Hyperlink)sender).NavigateUri.ToString());
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			e.Handled = true;
		}

		void RaiseEvent(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
