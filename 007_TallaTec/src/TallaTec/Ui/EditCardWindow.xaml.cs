/*
 * Edits one entry through the adapter held by the shared EditCardModel singleton, and uses that
 * adapter as the data context so dialogs, icon choices, fields and attachments all write straight
 * into it. Save and Close saves only when the adapter reports changes. Any other close goes
 * through the closing handler, which asks the user, or saves without asking while the app is
 * locked. CloseWithResult clears the ask flag first so an explicit save or discard is not
 * questioned again. Saved entries that are not templates, deleted or archived are added to the
 * recent list, and the window placement is kept in settings between openings.
 */
using WPFCustomMessageBox;
using Microsoft.Win32;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Converters;
using TallaTec.Ui.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTec.Ui
{
    /// <summary>
    /// Interaction logic for EditCardWindow.xaml
    /// </summary>
    public partial class EditCardWindow
    {
        /// <summary>
        /// Static, so it is fetched once for the type and shared by every window. Here it is used
        /// only to reload a card by id after saving.
        /// </summary>
        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

        /// <summary>
        /// Set only by SaveCard; it stays 0 if the window closes without saving, so callers can
        /// read it after the dialog returns.
        /// </summary>
        public int CardId { get; private set; }

        /// <summary>
        /// Reads the singleton on every access rather than keeping a copy, so the window always
        /// works on whatever adapter the model holds now.
        /// </summary>
        private EditCardModel.CardAdapter CardAdapter => EditCardModel.Instance.Adapter;

        /// <summary>
        /// True from construction and cleared only by CloseWithResult. OnCloseWindowCommand leaves
        /// it set, so that path still prompts when the entry has changes.
        /// </summary>
        private bool _shouldAskToSave;
        
        public EditCardWindow()
        {
            D.Func();

            _shouldAskToSave = true;

            InitializeComponent();

            DataContext = CardAdapter;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            D.Func();

            // Placement is stored on every closing attempt, including one the user then cancels.
            Settings.Default.EditCardWindowPlacement = WindowPlacement.GetPlacement(this);

            if (_shouldAskToSave && CardAdapter.IsModified())
            {
                // When the app is locked no dialog can be answered, so the result is forced to Yes
                // and the changes are saved. A No answer falls through and the window closes
                // without saving.
                var result = WindowModel.Instance.IsLocked ? 
                    MessageBoxResult.Yes : CustomMessageBox.Show(this, StringModel.GetString("save_changes_query"),
                    CardAdapter.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    SaveCard();
                    // True tells the caller the entry was saved on this path too.
                    DialogResult = true;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();

            // Placement is applied here, after the native window exists and before it is shown.
            WindowPlacement.SetPlacement(this, Settings.Default.EditCardWindowPlacement);
        }

        private void OnSetLabelsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // The dialog starts from the current label ids; the labels are replaced only when the
            // dialog returns true.
            var dialog = new SetLabelsDialog(CardAdapter.LabelIds)
            {
                Owner = this,
            };

            if (dialog.ShowDialog() == true)
            {
                CardAdapter.LabelIds = dialog.GetLabelsToSet().AsReadOnly();
            }
        }

        private void OnOrganizeFieldsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new OrganizeFieldsDialog {Owner = this};
            dialog.ShowDialog();
        }

        private void OnAutofillCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new SetAutofillDialog { Owner = this };
            dialog.ShowDialog();
        }

        private void SaveCard()
        {
            D.Func();

            // The model returns the saved id. The card is then looked up again so recency is
            // decided from the stored state, and a null lookup records nothing.
            CardId = EditCardModel.Instance.SaveCard();
            AddRecentCard(DS.Model.GetCard(CardId));
        }

        private void AddRecentCard(XCard card)
        {
            D.Func();

            // Only ordinary active cards count; the category "cards" and 15 are passed to
            // RecentModel as they stand.
            if(card != null && !card.IsTemplate && !card.IsDeleted && !card.IsArchived)
                RecentModel.Instance.AddRecent(card.Id, "cards", 15);
        }

        private void OnSaveAndCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // An unmodified entry closes with false, so the caller can tell nothing was written.
            // Both branches clear the ask flag through CloseWithResult.
            if (CardAdapter.IsModified())
            {
                SaveCard();
                CloseWithResult(true);
            }
            else
            {
                CloseWithResult(false);
            }
        }

        private void OnSaveAsTemplateCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new EditTextDialog
            {
                Prompt = StringModel.GetString("title_prompt"),
                Owner = this,
                Title = StringModel.GetString("save_as_template_title")
            };

            if (dialog.ShowDialog() == true)
            {
                // The wait cursor covers only the template save. An id of 0 means no template was
                // made, so no confirmation is shown.
                Mouse.OverrideCursor = Cursors.Wait;
                var id = EditCardModel.Instance.SaveCardAsTemplate(dialog.Text);
                Mouse.OverrideCursor = null;
                if (id != 0)
                {
                    CustomMessageBox.Show(this, StringModel.GetString("template_saved_message"),
                        CardAdapter.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void CloseWithResult(bool result)
        {
            D.Func(result);

            // This must come before DialogResult. Setting DialogResult closes the modal window and
            // raises Closing at once, and with the flag still set the user would be asked to save
            // a second time.
            _shouldAskToSave = false;
            DialogResult = result;
        }

        private void OnDiscardChangesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            CloseWithResult(false);
        }

        private void OnCloseWindowCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            DialogResult = false;
        }

        private void OnUseWebsiteIconCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            CardAdapter.UseWebsiteIcon = true;
        }

        private void OnSelectSymbolCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new SelectSymbolDialog(CardAdapter.Symbol, CardAdapter.Color) {Owner = this};
            if (dialog.ShowDialog() == true)
                CardAdapter.Symbol = dialog.Symbol;
        }

        private void OnSelectColorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dialog = new SelectColorDialog { Symbol = CardAdapter.Symbol, Color = CardAdapter.Color, Owner = this };
            if (dialog.ShowDialog() == true)
            {
                CardAdapter.Color = dialog.Color;
            }
        }

        private void OnUseCustomIconCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var data = CustomIconUtils.SelectCustomIcon(this);
            if (data != null)
                CardAdapter.CustomIcon = data;
        }

        private void OnAddAnotherFieldCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // The menu item supplies the field type. The type "text" gets an empty default name;
            // any other type gets its display name from FieldTypeConverter as a default the user
            // can edit.
            var type = e.Parameter as string;
            var name = type == "text" ? "" : (string)new FieldTypeConverter().Convert(type, null, null, null);
            var dialog = new AddFieldDialog {FieldType = type, FieldName = name, Owner = this};

            if (dialog.ShowDialog() == true)
            {
                CardAdapter.AddField(dialog.FieldName, dialog.FieldValue, type);
                // AddField appends, so the new field sits at Count - 1. For example, with three
                // fields the new one is at index 3.
                FocusField(CardAdapter.Fields.Count - 1);
            }
        }

        private void FocusField(int index)
        {
            D.Func();

            // The container may not have been generated yet, in which case the cast gives null and
            // nothing is focused. Otherwise focus moves to the first TextBox inside the field once
            // its presenter raises Loaded.
            var presenter = FindVisualChild<ItemsControl>(_cardPresenter, "FieldsControl").ItemContainerGenerator.
                ContainerFromIndex(index) as ContentPresenter;
            
            if(presenter != null)
                presenter.Loaded += (s, e) => FindVisualChild<TextBox>(e.Source as DependencyObject)?.Focus();
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own children, and the
        /// first match wins. With a name, only FrameworkElements whose Name matches count. A null
        /// start returns null.
        /// </summary>
        static T FindVisualChild<T>(DependencyObject obj, string name = null) where T : DependencyObject
        {
            if (obj == null) return default(T);
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && (name == null || (child is FrameworkElement && (child as FrameworkElement).Name == name))) 
                    return (T)child;
                var result = FindVisualChild<T>(child, name);
                if (result != null) return result;
            }
            return null;
        }
        
        private void CanUseWebsiteIcon(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute keeps its default of false when the card has no website, which disables
            // the command.
            if (!string.IsNullOrEmpty(CardAdapter.Card.Website))
            {
                e.CanExecute = true;
            }
        }

        private void CanSaveAsTemplate(object sender, CanExecuteRoutedEventArgs e)
        {
            // Templates cannot be saved again as templates, and only entries of type "card"
            // qualify. Organizing fields and autofill are likewise limited to "card".
            e.CanExecute = !CardAdapter.Card.IsTemplate && CardAdapter.Card.Type == "card";
        }

        private void CanOrganizeFields(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CardAdapter.Card.Type == "card";
        }
        
        private void CanAutofill(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CardAdapter.Card.Type == "card";
        }

        private void OnCardIconClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            if (sender is Button btn)
            {
                // The resource menu is reused and opened under the icon button. Marking the event
                // handled stops the click from going further.
                var menu = FindResource("CardIconContextMenu") as ContextMenu;
                menu.PlacementTarget = btn;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.IsOpen = true;
                e.Handled = true;
            }
        }

        private void OnAddAnotherFieldClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            if (sender is Button btn)
            {
                var menu = FindResource("AddAnotherFieldMenu") as ContextMenu;
                menu.PlacementTarget = btn;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                menu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Plain files may be at most 150 * 1024 = 153600 bytes. Images are instead passed to
        /// ScaleBitmapDown with 1080 and re-encoded as JPEG at quality 80, so they have no byte
        /// limit here.
        /// </summary>
        private const int MAX_FILE_SIZE = 150 * 1024;
        private const int MAX_IMAGE_SIZE = 1080;
        private const int IMAGE_QUALITY = 80;

        private void OnAttachImageClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            // The warning is shown once. The flag is cleared and saved at once so the warning does
            // not return in later sessions.
            if (Settings.Default.WarnImageAttachments)
            {
                CustomMessageBox.Show(this, StringModel.GetString("attach_image_warning"),
                    StringModel.GetString("warning_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Settings.Default.WarnImageAttachments = false;
                Settings.Default.Save();
            }

            var dialog = new OpenFileDialog { Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tiff" };
            if (dialog.ShowDialog() == true)
            {
                AttachImage(dialog.FileName);
            }
        }

        private void AttachImage(string path)
        {
            D.Func();

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    // The whole file is read, decoded, scaled and re-encoded before anything
                    // reaches the adapter. A failure at any step is logged and shown, and the
                    // entry is left unchanged.
                    var scaled = ImageUtils.ScaleBitmapDown(
                        ImageUtils.ByteArrayToBitmap(StreamUtils.ReadFully(stream)), MAX_IMAGE_SIZE);
                    var data = ImageUtils.BitmapToJpegByteArray(scaled, IMAGE_QUALITY);
                    EditCardModel.Instance.Adapter.AddImage(data);
                }
            }
            catch (Exception ex)
            {
                D.Error(ex);

                CustomMessageBox.Show(this, ex.Message, StringModel.GetString("error_title"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OnAttachFileClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            if (Settings.Default.WarnFileAttachments)
            {
                CustomMessageBox.Show(this, StringModel.GetString("attach_file_warning"),
                    StringModel.GetString("warning_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Settings.Default.WarnFileAttachments = false;
                Settings.Default.Save();
            }

            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                var fileInfo = new FileInfo(dialog.FileName);
                // Both ends are checked: a 0-byte file is refused, 153600 bytes is accepted and
                // 153601 is refused.
                if(fileInfo.Length > 0 && fileInfo.Length <= MAX_FILE_SIZE)
                    AttachFile(dialog.FileName);
                else
                    CustomMessageBox.Show(this, StringModel.GetString("attach_file_error"),
                        StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AttachFile(string path)
        {
            D.Func(path);

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var data = StreamUtils.ReadFully(stream);
                    // Only the file name is stored with the data; the folder path is dropped.
                    var name = System.IO.Path.GetFileName(path);

                    EditCardModel.Instance.Adapter.AddFile(name, data);
                }
            }
            catch (Exception ex)
            {
                D.Error(ex);
                CustomMessageBox.Show(this, ex.Message, StringModel.GetString("error_title"),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        
        private void OnTitleGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            D.Func();

            // For an entry whose Id is still 0, the whole title is selected so typing replaces it.
            // Titles of stored entries keep the usual caret behaviour.
            if (CardAdapter.Card.Id == 0)
                _titleTextBox.SelectAll();
        }

        void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();

            // The theme is applied once the window has loaded.
            ThemeUtils.OnWindowLoaded(this);
        }
    }
}
