/*
 * A WPF dialog that collects a field's type, name and value, and binds its own controls to itself
 * as the data context. The field type decides which helper action applies: a recent-login menu, a
 * password generator dialog or a calendar popup. Each helper writes into FieldValue, whose change
 * notification refreshes the bound value box. OK and Cancel set DialogResult, which closes the
 * dialog when it is shown modally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Ui.Utils;
using TallaTec.Strings;

namespace TallaTec
{
	/// <summary>
	/// Interaction logic for AddFieldDialog.xaml
	/// </summary>
	public partial class AddFieldDialog : Window, INotifyPropertyChanged
	{
		#region Public Properties

		/// <summary>
		/// Setting this raises no change notification, so the Can* properties below are only seen
		/// by bindings that read them after it is set.
		/// </summary>
		public string FieldType { set; get; }

		public string FieldName { set; get; }

		public string FieldValue
		{
			get => _fieldValue;
			set
			{
				if (_fieldValue != value)
				{
					_fieldValue = value;
					NotifyPropertyChanged(FIELD_VALUE_PROPERTY);
				}
			}
		}

		/// <summary>
		/// These compare exact lowercase strings, so a type of "Email" gives false.
		/// </summary>
		public bool CanInsertLogin => FieldType == "login" || FieldType == "email";
		public bool CanGeneratePassword => FieldType == "password";
		public bool CanSelectDate => FieldType == "date" || FieldType == "expiry";

		#endregion

		#region Constructors

		public AddFieldDialog()
		{
			D.Func();
			this.InitializeComponent();
			this.DataContext = this;
		}

		#endregion

		#region Event handling

		private void OnDialogActivated(object sender, EventArgs e)
		{
			D.Func();
			// Focus goes to the name box when no name is set, and otherwise straight to the value
			// box, as when the caller pre-filled FieldName.
			if (string.IsNullOrEmpty(FieldName))
			{
				_fieldNameTextBox.Focus();
			}
			else
			{
				_fieldValueTextBox.Focus();
			}
		}

		/// <summary>
		/// WPF menu headers treat a single underscore as an access key marker, so doubling it shows
		/// a login like "a_b" literally; UnescapeMenuHeader turns "a__b" back into "a_b" on click.
		/// </summary>
		private string EscapeMenuHeader(string header)
		{
			return header.Replace("_", "__");
		}

		private string UnescapeMenuHeader(string header)
		{
			return header.Replace("__", "_");
		}

		private void OnInsertLoginClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			// Initialize the menu
			List<string> logins = RecentLoginUtils.GetRecentLogins();
			ContextMenu menu = new ContextMenu
			{
				PlacementTarget = _insertLoginButton,
				Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom
			};
			// With no recent logins, one disabled item shows a message instead of an empty menu.
			if (logins.Count == 0)
			{
				MenuItem item = new MenuItem();
				item.Header = StringModel.GetString("no_logins_command");
				item.IsEnabled = false;
				menu.Items.Add(item);
			}
			else
			{
				foreach (string login in logins)
				{
					MenuItem item = new MenuItem();
					item.Header = this.EscapeMenuHeader(login);   
					item.Click += OnInsertLoginMenuItemClick;
					menu.Items.Add(item);
				}
			}
			menu.IsOpen = true;
		}

		private void OnInsertLoginMenuItemClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			MenuItem item = sender as MenuItem;
			FieldValue = UnescapeMenuHeader(item.Header.ToString());
		}

		private void OnGeneratePasswordClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			GeneratePasswordDialog dlg = new GeneratePasswordDialog();
			dlg.Owner = Window.GetWindow(this);
			if (dlg.ShowDialog() == true)
			{
				FieldValue = dlg.Password;
			}
		}

		private void OnSelectDateClick(object sender, RoutedEventArgs e)
		{
			D.Func();
		}

		private void OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			// This falls back to the current date when the selection is cleared, and formats the
			// value in the current culture's short date form.
			DateTime selectedDate = _calendar.SelectedDate ?? DateTime.Now;
			FieldValue = selectedDate.ToShortDateString();
			_calendarPopup.IsOpen = false;
		}

		private void OnOkButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#endregion

		#region Property Change Notifications

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region Data Members

		/// <summary>
		/// This is the name passed to PropertyChanged, and it must match the FieldValue property
		/// name or the bindings will not update.
		/// </summary>
		public const string FIELD_VALUE_PROPERTY = "FieldValue";

		private string _fieldValue;

		#endregion
	}
}
