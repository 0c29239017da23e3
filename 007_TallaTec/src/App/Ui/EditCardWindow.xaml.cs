/*
 * Edits the card held by the shared editor model that AppContext returns; DataContext and every
 * handler reach that model through GetModel, so the window keeps no card state of its own. Command
 * handlers open child dialogs owned by this window and write accepted results back into the model.
 * The Save and Close commands end through CloseWithResult, which turns off the save prompt. Any
 * other close, including Cancel, reaches Window_Closing with the prompt still on, so it asks to
 * save a modified card or saves it at once when auto-save is enabled. Attachments are read from
 * disk; images are decoded, resized and re-encoded first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TallaTec.Properties;

// ReSharper disable RedundantMemberAccessQualifier

namespace App.Ui
{
	/// <summary>
	/// Interaction logic for EditCardWindow.xaml
	/// </summary>
	public sealed partial class EditCardWindow : Window
	{
		#region fields

		/// <summary>
		/// Set to true at construction and cleared only by CloseWithResult, so a close started by
		/// the Save or Close command skips the save prompt in Window_Closing.
		/// </summary>
		private bool askOnClose;
		private int selectedTab;

		#endregion

		public EditCardWindow()
		{
            Log.Enter();

			askOnClose = true;
			InitializeComponent();

			// This makes sense as DataContext is used everywhere in the Window
			DataContext = GetModel();
		}

		#region properties

		public int GetSelectedTab()
		{
			return selectedTab;
		}

		#endregion

		/// <summary>
		/// Fetches the editor model from the AppContext singleton on every call instead of caching
		/// it, so each handler sees whatever model the context holds at that moment.
		/// </summary>
		private AppContext.CardEditorModel GetModel()
		{
			return AppContext.GetInstance().GetEditor();
		}

		///<inheritdoc />
		private void Window_Activated(object sender, EventArgs e)
		{
			Log.Enter();
		}

		///<inheritdoc />
		private void Window_Closing(object sender, CancelEventArgs e)
		{
            Log.Enter();

			// Placement is stored on every close attempt, even one the user then cancels, and
			// OnSourceInitialized restores it the next time the window opens.
			Settings.Default.EditCardWindowPlacement = WindowPlacement.Get(this);

			// Prompts only when the close did not come through CloseWithResult and the model
			// reports unsaved changes.
			if (askOnClose && GetModel().IsModified())
			{
				MessageBoxResult mbr;
				// With auto-save enabled no question is asked and the answer counts as Yes, so the
				// card is saved silently.
				if (LicenseManager.GetInstance().IsAutoSaveEnabled())
				{
					mbr = MessageBoxResult.Yes;
				}
				else
				{
					mbr = MessageBox.Show(
						Localizer.Translate("Сard have changed. Save it before close?"),
						"TallaTec",
						MessageBoxButton.YesNoCancel,
						MessageBoxImage.Question);
				}

				// Yes saves and reports true to the caller of ShowDialog; No closes without
				// saving; Cancel sets e.Cancel and keeps the window open.
				if (mbr == MessageBoxResult.Yes)
				{
					Save(); // save
					DialogResult = true; // we modified the card, so report it
				}
				else if (mbr == MessageBoxResult.Cancel)
				{
					e.Cancel = true;
				}
			}
		}

		///<inheritdoc />
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			WindowHelper.SetIcon(this);
			// Runs once the window's native handle exists and applies the placement recorded by
			// Window_Closing.
			WindowPlacement.Set(this, Settings.Default.EditCardWindowPlacement);
		}

		///<inheritdoc />
		private void EditLabels_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            Log.Enter();

			// The picker starts from the model's current label ids, and its selection is written
			// back, wrapped read-only, only when the dialog is accepted.
			var dlg = new LabelPickerWindow(GetModel().LabelIds)
			          {
				          Owner = GetWindow(this)
			          };

			if (dlg.ShowDialog() == true)
			{
				GetModel().LabelIds = dlg.GetSelectedLabelIds().AsReadOnly();
			}
		}

		///<inheritdoc />
		private void OrganizeFields_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			var dlg = new OrganizeFieldsWindow
			{
				Owner = GetWindow(this)
			};

			dlg.ShowDialog();
		}

		///<inheritdoc />
		private void SetAutofill_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			var dlg = new SetAutofillWindow
			{
				Owner = GetWindow(this)
			};

			dlg.ShowDialog();
		}

		/// <summary>
		/// Saves the card and records its usage
		/// </summary>
		private void Save()
		{
			Log.Enter();

			// The card returned by SaveCard is tracked, and then so is the card that AppHost
			// returns for the GetSelectedTab index; TrackUsage ignores a null card.
			var card = AppContext.GetInstance().SaveCard();
			TrackUsage(card);
			TrackUsage(AppHost.GetInstance().GetCard(GetSelectedTab()));
		}

		///<inheritdoc />
		private void TrackUsage(Card card)
		{
			Log.Enter();

			if (card != null)
			{
				// Records usage only for cards that are already stored, not deleted and not
				// locked.
				if (!card.IsNew() && !card.IsDeleted && !card.IsLocked())
				{
					UsageTracker.GetInstance().Track(card.Id, 0, 15);
				}
			}
		}

		///<inheritdoc />
		private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			var state = GetModel();
			// An unchanged card closes with false so the caller can tell that nothing was saved; a
			// changed card is saved first and closes with true.
			if (state.IsModified())
			{
				Save();
				CloseWithResult(true);
			}
			else
			{
				CloseWithResult(false);
			}
		}

		///<inheritdoc />
		private void ApplyInput_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			var dlg = new InputDialog
			          {
				          Prompt = Localizer.Translate(""),
				          Owner = GetWindow(this),
				          Title = Localizer.Translate("")
			          };

			if (dlg.ShowDialog() == true)
			{
				// Shows the wait cursor while ApplyInput runs; a non-zero return counts as applied
				// and triggers the message box.
				Mouse.OverrideCursor = Cursors.Wait;
				var applied = AppContext.GetInstance().ApplyInput(dlg.Text) != 0;
				Mouse.OverrideCursor = null;

				if (applied)
				{
					MessageBox.Show(Localizer.Translate(""), "TallaTec", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
		}

		/// <summary>
		/// Finally closes window by setting DialogResult to `value`
		/// </summary>
		/// <param name="value">Value of DialogResult</param>
		private void CloseWithResult(bool value)
		{
			Log.Enter(value);

			// Must be cleared before DialogResult is set, because setting DialogResult closes the
			// window and raises Closing, which would otherwise ask about saving again.
			askOnClose = false; // do not ask about modifications
			DialogResult = value;
		}

		///<inheritdoc />          
		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			CloseWithResult(false);
		}

		///<inheritdoc />          
		private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			// Unlike Close_Executed, this leaves askOnClose set, so Window_Closing still offers to
			// save a modified card.
			DialogResult = false;
		}

		///<inheritdoc />
		private void UseWebsiteIcon_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			GetModel().UseWebsiteIcon = true;
		}

		///<inheritdoc />
		private void ChooseSymbol_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			var dlg = new SymbolPickerDialog(GetModel().Symbol, GetModel().Color)
			          {
				          Owner = GetWindow(this)
			          };

			if (dlg.ShowDialog() == true)
			{
				GetModel().Symbol = dlg.Symbol;
			}
		}

		///<inheritdoc />
		private void ChooseColor_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			var dlg = new ColorPickerWindow
				      {
					      Symbol = GetModel().Symbol,
					      Color = GetModel().Color,
					      Owner = GetWindow(this)
				      };

			if (dlg.ShowDialog() == true)
			{
				GetModel().Color = dlg.Color;
			}
		}

		///<inheritdoc />
		private void CustomIcon_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.Enter();

			var imageData = FilePicker.PickImage();
			if (imageData != null)
			{
				GetModel().CustomIcon = imageData;
			}
		}

		///<inheritdoc />
		private void AddField_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            Log.Enter();

			string fieldType = e.Parameter as string;

			// The field type from the command parameter is converted into a display name; when the
			// type is the empty string the name box starts empty instead.
			var fieldName = (string)new ResourceKeyConverter().Convert(fieldType, null, null, null);

			var dlg = new FieldEditorWindow
			          {
				          Owner = GetWindow(this),
				          FieldType = fieldType,
				          FieldName = fieldType == "" ? string.Empty : fieldName
			          };

			if (dlg.ShowDialog() == true)
			{
				GetModel().AddField(dlg.FieldName, dlg.FieldValue, fieldType);
				// AddField appends, so the new field's container is the last one, at index Count -
				// 1.
				ScrollToField(GetModel().Fields.Count - 1);
			}
		}

		/// <summary>
		/// Handles loading of the field container with given index
		/// </summary>
		/// <param name="index">
		/// First container's index is 0
		/// </param>
		private void ScrollToField(int index)
		{
			Log.Enter();

			// Делаем это с задержкой до завершения загрузки contentPresenter
			var obj = FindChild<ItemsControl>(FieldsPresenter, "DataItemList").ItemContainerGenerator.ContainerFromIndex(index)
				as ContentPresenter;

			if (obj != null)
			{
				obj.Loaded += FieldContainer_Loaded;
			}
		}

		/// <summary>
		/// Find a descendant of the given `parent` with given `name`.
		/// If `name` is `null` returns the first found descendant of *type*. 
		/// </summary>
		/// <typeparam name="T">Indicates the descendant type to look for</typeparam>
		/// <param name="parent">Visual tree branch to search from</param>
		/// <param name="name">Name of the element or `null`</param>
		/// <returns>First found descendant with given name & type</returns>
		private static T FindChild<T>(DependencyObject parent, string name) where T : DependencyObject
		{
			// Depth-first search: each child is tested before the search descends into it. For
			// example, a match nested inside the first child wins over a direct match that is the
			// second child.
			if (parent == null)
				return null;

			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);

				// If the child is not of the request child type child
				if (child != null && child is T)
				{
					// When a name is given, only a FrameworkElement with exactly that Name
					// matches; a child of the right type with another name is still searched
					// below.
					if (name == null
				        || child is FrameworkElement && (child as FrameworkElement).Name == name)
					{
						return (T)child;
					}
				}

				T childItem = FindChild<T>(child, name);
				if (childItem != null) return childItem;
			}

			return null;
		}

		///<inheritdoc />
		private void UseWebsiteIcon_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// CanExecute stays at its default false when the card's URL is null or empty.
			if (!string.IsNullOrEmpty(GetModel().Card.GetUrl()))
				e.CanExecute = true; // any text (even with no http/https schema) is fine
		}

		///<inheritdoc />
		private void ApplyInput_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Applying input needs a saved card of type "$Note"; organizing fields and autofill
			// only need that type.
			e.CanExecute = !GetModel().Card.IsNew() && GetModel().Card.Type == "$Note";
		}

		///<inheritdoc />
		private void OrganizeFields_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = GetModel().Card.Type == "$Note";
		}

		///<inheritdoc />
		private void SetAutofill_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = GetModel().Card.Type == "$Note";
		}

		///<inheritdoc />
		private void TopMenuButton_Click(object sender, RoutedEventArgs e)
		{
			Log.Enter();

			// Проверяем, что пришли из сенки
			if (sender is Button btn)
			{
				// The menu comes from the window resources, is anchored below the clicked button
				// and opened in code, and e.Handled stops further routing of the click.
				ContextMenu resource = FindResource("cmButtonTop") as ContextMenu;

				resource.PlacementTarget = btn;
				resource.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				resource.IsOpen = true;
				e.Handled = true;
			}
		}

		///<inheritdoc />
		private void AddMenuButton_Click(object sender, RoutedEventArgs e)
		{
			Log.Enter();

			// Проверяем, что пришли из сенки
			if (sender is Button btn)
			{
				ContextMenu resource = FindResource("addButtonMenu") as ContextMenu;

				resource.PlacementTarget = btn;
				resource.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
				resource.IsOpen = true;
				e.Handled = true;
			}
		}

		///<inheritdoc />
		private void AttachImage_Click(object sender, RoutedEventArgs e)
		{
			Log.Enter();

			// The warning appears only once, because the flag is cleared and the settings are
			// saved at once.
			if (Settings.Default.WarnImageAttachments)
			{
				System.Windows.MessageBox.Show(
					Localizer.Translate("Make sure that you keep image size within reasonable limits.\n\n1080p resolution is the default and best choice in most cases"),
					Localizer.Translate("Please hold on"),
					MessageBoxButton.OK,
					MessageBoxImage.Exclamation);
				Settings.Default.WarnImageAttachments = false;
				Settings.Default.Save();
			}

			var dlg = new Microsoft.Win32.OpenFileDialog
			{
				Filter = "Images|*.png;*.jpeg;*.jpg;*.bmp;*.tiff;*.gif;"
			};

			if (dlg.ShowDialog() == true)
			{
				AttachImage(dlg.FileName);
			}
		}

		private void AttachImage(string fileName)
		{
			Log.Enter();

			try
			{
				using (var fs = File.OpenRead(fileName))
				{
					// Reads the bytes, decodes them as a bitmap, resizes with 1080, encodes with
					// 80 and hands the result to the editor; a failure in any step, including the
					// cast, is logged and shown, and nothing is attached.
					var bytes = ImageProcessor.Encode(ImageProcessor.Resize((BitmapSource)ImageProcessor.Decode(ImageDecoder.ReadBytes(fs)), 1080), 80);
					AppContext.GetInstance().GetEditor().AttachImage(bytes);
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
				MessageBox.Show(e.Message, Localizer.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		///<inheritdoc />
		private void AttachFile_Click(object sender, RoutedEventArgs e)
		{
			Log.Enter();

			if (Settings.Default.WarnFileAttachments)
			{
				System.Windows.MessageBox.Show(
					Localizer.Translate("Mind the file size. Consider attaching files lesser that 150 Kbytes."),
					Localizer.Translate("Please hold on"),
					MessageBoxButton.OK,
					MessageBoxImage.Exclamation);
				Settings.Default.WarnFileAttachments = false;
				Settings.Default.Save();
			}

			var dlg = new Microsoft.Win32.OpenFileDialog();
			if (dlg.ShowDialog() == true)
			{
				var fi = new FileInfo(dlg.FileName);

				// Accepts sizes from 1 to 153600 bytes: a file of exactly 150 * 1024 bytes passes,
				// while one of 153601 bytes or an empty file is rejected.
				if (fi.Length > 0 && fi.Length <= 150 * 1024)
				{
					AttachFile(dlg.FileName);
				}
				else
				{
					System.Windows.MessageBox.Show(
						Localizer.Translate("Please attach files lesser that 150 Kbytes."),
						Localizer.Translate("Error"),
						MessageBoxButton.OK,
						MessageBoxImage.Stop);
				}
			}
		}

		private void AttachFile(string fileName)
		{
			Log.Enter(fileName);

			try
			{
				using (var fs = File.OpenRead(fileName))
				{
					var fileData = ImageDecoder.ReadBytes(fs);
					// Only the bare file name, without its directory, is stored alongside the
					// data.
					var fileNameOnly = System.IO.Path.GetFileName(fileName);

					AppContext.GetInstance().GetEditor().AttachFile(fileNameOnly, fileData);
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
				System.Windows.MessageBox.Show(e.Message, Localizer.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		///<inheritdoc />
		private void TitleTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
            Log.Enter();

			// An Id of 0 marks a card not yet stored; its whole title is selected so typing
			// replaces it.
			if (GetModel().Card.Id == 0)
			{
				// new card - select title automatically
				TitleTextBox.SelectAll();
			}
		}
	}
}
