/*
 * Replaces the standard message box with a WPF window. Each constructor fills in the message and,
 * where given, the caption, button set and icon, and the icon image stays collapsed unless an icon
 * is passed. A button handler records which button was pressed and closes the window, and
 * GetResult then reports it. If the window is closed any other way, the result keeps its default,
 * MessageBoxResult.None. The Set*Text methods replace button labels, and the matching getters read
 * the label content back through ToString.
 */
using System.Windows;
using System.Windows.Controls;
using System.Drawing;

namespace App.Ui
{
	internal sealed partial class MessageBoxWindow : Window
	{
		/// <summary>
		/// Written only by SetResult, which each of the four click handlers calls just before
		/// Close.
		/// </summary>
		private MessageBoxResult result;

		internal MessageBoxWindow(string message)
		{
			InitializeComponent();
			SetMessage(message);
			iconImage.Visibility = Visibility.Collapsed;
			SetButtons(MessageBoxButton.OK);
		}

		internal MessageBoxWindow(string message, string caption)
		{
			InitializeComponent();
			SetMessage(message);
			SetCaption(caption);
			iconImage.Visibility = Visibility.Collapsed;
			SetButtons(MessageBoxButton.OK);
		}

		internal MessageBoxWindow(string message, string caption, MessageBoxButton buttons)
		{
			InitializeComponent();
			SetMessage(message);
			SetCaption(caption);
			iconImage.Visibility = Visibility.Collapsed;
			SetButtons(buttons);
		}

		internal MessageBoxWindow(string message, string caption, MessageBoxImage icon)
		{
			InitializeComponent();
			SetMessage(message);
			SetCaption(caption);
			SetIcon(icon);
			SetButtons(MessageBoxButton.OK);
		}

		/// <summary>
		/// The image is collapsed first, then SetIcon makes it visible again, because SetIcon
		/// always shows an icon once called.
		/// </summary>
		internal MessageBoxWindow(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon)
		{
			InitializeComponent();
			SetMessage(message);
			SetCaption(caption);
			iconImage.Visibility = Visibility.Collapsed;
			SetButtons(buttons);
			SetIcon(icon);
		}

		internal string GetCaption()
		{
			return Title;
		}

		internal void SetCaption(string value)
		{
			Title = value;
		}

		internal string GetMessage()
		{
			return messageText.Text;
		}

		internal void SetMessage(string value)
		{
			messageText.Text = value;
		}

		internal string GetOkText()
		{
			// Returns the ToString of whatever SetOkText stored as content, and the same holds for
			// the other label getters.
			return okLabel.Content.ToString();
		}

		internal void SetOkText(string value)
		{
			okLabel.Content = IconConverter.zm(value);
		}

		internal string GetCancelText()
		{
			return cancelLabel.Content.ToString();
		}

		internal void SetCancelText(string value)
		{
			cancelLabel.Content = IconConverter.zm(value);
		}

		internal string GetYesText()
		{
			return yesLabel.Content.ToString();
		}

		internal void SetYesText(string value)
		{
			yesLabel.Content = IconConverter.zm(value);
		}

		internal string GetNoText()
		{
			return noLabel.Content.ToString();
		}

		internal void SetNoText(string value)
		{
			noLabel.Content = IconConverter.zm(value);
		}

		public MessageBoxResult GetResult()
		{
			return result;
		}

		public void SetResult(MessageBoxResult value)
		{
			result = value;
		}

		private void SetButtons(MessageBoxButton buttons)
		{
			// Exactly one button gets focus: OK for OK and OKCancel, Yes for YesNo and
			// YesNoCancel. MessageBoxButton.OK and any unlisted value fall to the default branch,
			// which shows OK alone.
			switch (buttons)
			{
				case MessageBoxButton.OKCancel:
					okButton.Visibility = Visibility.Visible;
					okButton.Focus();
					cancelButton.Visibility = Visibility.Visible;
					yesButton.Visibility = Visibility.Collapsed;
					noButton.Visibility = Visibility.Collapsed;
					break;
				case MessageBoxButton.YesNo:
					yesButton.Visibility = Visibility.Visible;
					yesButton.Focus();
					noButton.Visibility = Visibility.Visible;
					okButton.Visibility = Visibility.Collapsed;
					cancelButton.Visibility = Visibility.Collapsed;
					break;
				case MessageBoxButton.YesNoCancel:
					yesButton.Visibility = Visibility.Visible;
					yesButton.Focus();
					noButton.Visibility = Visibility.Visible;
					// YesNoCancel is the only three-button layout, and its Cancel sets the same
					// Cancel result as in OKCancel.
					cancelButton.Visibility = Visibility.Visible;
					okButton.Visibility = Visibility.Collapsed;
					break;
				default:
					okButton.Visibility = Visibility.Visible;
					okButton.Focus();
					yesButton.Visibility = Visibility.Collapsed;
					noButton.Visibility = Visibility.Collapsed;
					cancelButton.Visibility = Visibility.Collapsed;
					break;
			}
		}

		private void SetIcon(MessageBoxImage icon)
		{
			System.Drawing.Icon source;
			// Warning, Error, Stop and Information share values with Exclamation, Hand and
			// Asterisk, so they take those branches. None and any other value still show the
			// information icon.
			switch (icon)
			{
				case MessageBoxImage.Exclamation:
					source = SystemIcons.Exclamation;
					break;
				case MessageBoxImage.Hand:
					source = SystemIcons.Hand;
					break;
				case MessageBoxImage.Asterisk:
					source = SystemIcons.Information;
					break;
				case MessageBoxImage.Question:
					source = SystemIcons.Question;
					break;
				default:
					source = SystemIcons.Information;
					break;
			}
			iconImage.Source = IconConverter.zm(source);
			iconImage.Visibility = Visibility.Visible;
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			// The result is set before Close, so it is already in place for anyone reading
			// GetResult once the window has closed.
			SetResult(MessageBoxResult.OK);
			Close();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			SetResult(MessageBoxResult.Cancel);
			Close();
		}

		private void OnYesClick(object sender, RoutedEventArgs e)
		{
			SetResult(MessageBoxResult.Yes);
			Close();
		}

		private void OnNoClick(object sender, RoutedEventArgs e)
		{
			SetResult(MessageBoxResult.No);
			Close();
		}
	}
}
