using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace App.Ui
{
	public sealed class FieldEditorWindow : Window, INotifyPropertyChanged, IComponentConnector
	{
		public FieldEditorWindow()
		{
			Log.aty(new object[0]);
			this.InitializeComponent();
			base.DataContext = this;
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri uri = new Uri(StringTable.ano(-30529821), UriKind.Relative);
			Application.LoadComponent(this, uri);
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((FieldEditorWindow)target).Activated += this.OnActivated;
				return;
			case 2:
				this.NameBox = (TextBox)target;
				return;
			case 3:
				this.ValueBox = (TextBox)target;
				return;
			case 4:
				((Button)target).Click += this.OnGeneratePasswordClick;
				return;
			case 5:
				this.PickerButton = (Button)target;
				this.PickerButton.Click += this.OnPickerButtonClick;
				return;
			case 6:
				this.DropdownToggle = (ToggleButton)target;
				this.DropdownToggle.Click += this.OnDropdownToggleClick;
				return;
			case 7:
				this.DatePopup = (Popup)target;
				return;
			case 8:
				this.DatePicker = (Calendar)target;
				this.DatePicker.SelectedDatesChanged += this.OnDateSelected;
				return;
			case 9:
				((Button)target).Click += this.OnOkClick;
				return;
			case 10:
				((Button)target).Click += this.OnCancelClick;
				return;
			default:
				this._contentLoaded = true;
				return;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string FieldType { get; set; }

		public string FieldName { get; set; }

		public string FieldValue
		{
			get
			{
				return this._fallbackValue;
			}
			set
			{
				if (this._fallbackValue != value)
				{
					this._fallbackValue = value;
					this.OnPropertyChanged(StringTable.ano(-30530200));
				}
			}
		}

		public bool CanInsertLogin
		{
			get
			{
				return this.FieldType == StringTable.ano(-30530181) || this.FieldType == StringTable.ano(-30530233);
			}
		}

		public bool CanGeneratePassword
		{
			get
			{
				return this.FieldType == StringTable.ano(-30530221);
			}
		}

		public bool CanSelectDate
		{
			get
			{
				return this.FieldType == StringTable.ano(-30529888) || this.FieldType == StringTable.ano(-30529875);
			}
		}

		private void OnActivated(object sender, EventArgs e)
		{
			Log.aty(new object[0]);
			if (string.IsNullOrEmpty(this.FieldName))
			{
				this.NameBox.Focus();
				return;
			}
			this.ValueBox.Focus();
		}

		private string EscapeMenuHeader(string text)
		{
			return text.Replace(StringTable.ano(-30529864), StringTable.ano(-30529920));
		}

		private string UnescapeMenuHeader(string text)
		{
			return text.Replace(StringTable.ano(-30529920), StringTable.ano(-30529864));
		}

		private void OnPickerButtonClick(object sender, RoutedEventArgs e)
		{
			Log.aty(new object[0]);
			List<string> list = DataStore.bul().epw();
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.PlacementTarget = this.PickerButton;
			contextMenu.Placement = PlacementMode.Bottom;
			bool flag = list.Count == 0;
			if (flag)
			{
				MenuItem menuItem = new MenuItem();
				menuItem.Header = Localizer.btb(StringTable.ano(-30529909));
				menuItem.IsEnabled = false;
				contextMenu.Items.Add(menuItem);
			}
			else
			{
				foreach (string text in list)
				{
					MenuItem menuItem2 = new MenuItem();
					menuItem2.Header = this.EscapeMenuHeader(text);
					menuItem2.Click += this.OnPickerItemClick;
					contextMenu.Items.Add(menuItem2);
				}
			}
			contextMenu.IsOpen = true;
		}

		private void OnPickerItemClick(object sender, RoutedEventArgs e)
		{
			Log.aty(new object[0]);
			MenuItem menuItem = sender as MenuItem;
			this.FieldValue = this.UnescapeMenuHeader(menuItem.Header.ToString());
		}

		private void OnGeneratePasswordClick(object sender, RoutedEventArgs e)
		{
			Log.aty(new object[0]);
			PasswordGeneratorWindow passwordGenerator = new PasswordGeneratorWindow();
			passwordGenerator.Owner = Window.GetWindow(this);
			bool? flag = passwordGenerator.ShowDialog();
			if (flag.GetValueOrDefault() == true && flag != null)
			{
				this.FieldValue = passwordGenerator.Password;
			}
		}

		private void OnDropdownToggleClick(object sender, RoutedEventArgs e)
		{
			Log.aty(new object[0]);
		}

		private void OnDateSelected(object sender, SelectionChangedEventArgs e)
		{
			DateTime valueOrDefault = this.DatePicker.SelectedDate.GetValueOrDefault(DateTime.Now);
			this.FieldValue = valueOrDefault.ToShortDateString();
			this.DatePopup.IsOpen = false;
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			base.DialogResult = new bool?(true);
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			base.DialogResult = new bool?(false);
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private string _fallbackValue;

		internal TextBox NameBox;

		internal TextBox ValueBox;

		internal Button PickerButton;

		internal ToggleButton DropdownToggle;

		internal Popup DatePopup;

		internal Calendar DatePicker;

		private bool _contentLoaded;
	}
}
