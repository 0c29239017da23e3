/*
 * Modal history window that lists values as radio buttons and lets the user copy one to the
 * clipboard or ask to clear the history. The window is its own data context. Values,
 * IsClearEnabled and IsCopyEnabled raise change notices by name from the string table, while
 * Prompt and ShouldClear do not. Window placement is restored from settings once the window exists
 * and is captured back into settings on closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace App.Ui
{
	public sealed partial class HistoryDialog : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Text of the last checked radio button; it stays null until OnValueChecked runs, which is
		/// also when Copy becomes enabled.
		/// </summary>
		private string selectedValue;

		private string prompt;

		/// <summary>
		/// Set only after the user confirms Clear. The dialog itself deletes nothing, so the
		/// request is carried out only through this flag.
		/// </summary>
		private bool shouldClear;

		private List<string> values;

		private bool isClearEnabled;

		private bool isCopyEnabled;

		public string Prompt
		{
			get
			{
				return prompt;
			}
			set
			{
				prompt = value;
			}
		}

		public bool ShouldClear
		{
			get
			{
				return shouldClear;
			}
			private set
			{
				shouldClear = value;
			}
		}

		public List<string> Values
		{
			get
			{
				return values;
			}
			set
			{
				// Compares references, so assigning the same list instance again raises no notice.
				if (values != value)
				{
					values = value;
					RaisePropertyChanged(StringTable.Get(-30532507));
				}
			}
		}

		public bool IsClearEnabled
		{
			get
			{
				return isClearEnabled;
			}
			private set
			{
				if (isClearEnabled != value)
				{
					isClearEnabled = value;
					RaisePropertyChanged(StringTable.Get(-30532496));
				}
			}
		}

		public bool IsCopyEnabled
		{
			get
			{
				return isCopyEnabled;
			}
			private set
			{
				if (isCopyEnabled != value)
				{
					isCopyEnabled = value;
					RaisePropertyChanged(StringTable.Get(-30532537));
				}
			}
		}

		private PropertyChangedEventHandler propertyChanged;

		/// <summary>
		/// Same compare-exchange retry loop as a thread-safe event: it repeats until the delegate
		/// field is unchanged between the read and the swap.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler current = propertyChanged;
				PropertyChangedEventHandler original;
				do
				{
					original = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, original);
				}
				while ((object)current != original);
			}
			remove
			{
				PropertyChangedEventHandler current = propertyChanged;
				PropertyChangedEventHandler original;
				do
				{
					original = current;
					PropertyChangedEventHandler reduced = (PropertyChangedEventHandler)Delegate.Remove(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, reduced, original);
				}
				while ((object)current != original);
			}
		}

		public HistoryDialog()
		{
			Log.Trace();
			InitializeComponent();
			// The backing field is set before the data context exists, so no change notice is
			// needed yet.
			isClearEnabled = true;
			base.DataContext = this;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			Log.Trace();
			base.OnSourceInitialized(e);
			// Runs once the native window handle exists, which placement restoring works on.
			WindowHelper.Initialize(this);
			WindowPlacement.Restore(this, TallaTec.Properties.Settings.Default.HistoryDialogPlacement);
		}

		private void OnActivated(object sender, EventArgs e)
		{
			Log.Trace();
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			Log.Trace();
			// Only assigns the captured placement to settings; no Save call is made here.
			TallaTec.Properties.Settings.Default.HistoryDialogPlacement = WindowPlacement.Capture(this);
		}

		private void OnCopyClick(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			ClipboardService.Instance().Copy(selectedValue, true);
			// Copy and Close both set DialogResult to false. In a modal dialog this closes the
			// window, so callers cannot tell the two apart by the result.
			base.DialogResult = false;
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			base.DialogResult = false;
		}

		private void OnClearClick(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			if (MessageBox.Show(Localizer.Translate(StringTable.Get(-30532517)), StringTable.Get(-30529754), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Clearing empties the displayed list and disables the button, so Clear works once
				// per dialog.
				Values = null;
				ShouldClear = true;
				IsClearEnabled = false;
			}
		}

		private void OnValueChecked(object sender, RoutedEventArgs e)
		{
			Log.Trace();
			// Expects the sender to be a RadioButton whose content is a TextBlock; any other shape
			// throws an InvalidCastException.
			selectedValue = ((TextBlock)((RadioButton)sender).Content).Text;
			IsCopyEnabled = true;
		}

		private void RaisePropertyChanged(string propertyName)
		{
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
