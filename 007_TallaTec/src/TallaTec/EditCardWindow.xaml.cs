/*
 * Code-behind for the modal card editor, bound to the model's shared card adapter; its commands
 * open dialogs whose accepted results are written back onto that adapter. The window closes either
 * through command handlers that set DialogResult or through its own close, and the Closing handler
 * then prompts, saves automatically or cancels, using _shouldAskToSave to skip the prompt once a
 * command has decided. Saving goes through the model, records the returned id in CardId and adds
 * the card to recent items. Images are scaled and recompressed as JPEG before attaching, while
 * other files are attached as raw bytes after a size check.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using TallaTec.Converters;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec
{
    public partial class EditCardWindow : Window
    {
        /// <summary>
        /// Attachments must be 1 to 153600 bytes (150 * 1024); a 153601-byte file is rejected
        /// before it is read.
        /// </summary>
        private const int MAX_FILE_SIZE = 150 * 1024; // 150 KiB
        /// <summary>
        /// Evaluates to 1080 and is the limit passed to ScaleBitmapDown for every attached image.
        /// </summary>
        private const int MAX_IMAGE_SIZE = 360 * 3;
        private const int IMAGE_QUALITY = 80; // in %

        /// <summary>
        /// Cleared by CloseWithResult so Closing does not prompt again after a command has already
        /// chosen to save or discard.
        /// </summary>
        private bool _shouldAskToSave;

        /// <summary>
        /// Only SaveCard sets this, so it stays 0 if the window closes without saving.
        /// </summary>
        public int CardId { get; private set; }

        private EditCardModel.CardAdapter CardAdapter => EditCardModel.Instance.Adapter;

        public EditCardWindow()
        {
            D.Func();

            _shouldAskToSave = true;
            InitializeComponent();
            DataContext = CardAdapter;
        }

        private void OnWindowActivated(object sender, System.EventArgs e)
        {
            D.Func();
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            D.Func();

            // Placement is stored before any prompt, so it is kept even when the close is
            // cancelled.
            Settings.Default.EditCardWindowPlacement = WindowPlacement.GetPlacement(this);

            if (_shouldAskToSave && CardAdapter.IsModified())
            {
                // While the application is locked no dialog appears and changes are saved as if
                // Yes was chosen; No closes unsaved and Cancel keeps the window open.
                var result = !WindowModel.Instance.IsLocked
                    ? MessageBox.Show(StringModel.GetString("save_changes_query"), "TallaTec", MessageBoxButton.YesNoCancel, MessageBoxImage.Question)
                    : MessageBoxResult.Yes;

                if (result == MessageBoxResult.Yes)
                {
                    SaveCard();
                    DialogResult = true;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            
            // Both calls run here because OnSourceInitialized is raised once the native window
            // handle exists, before the window is first shown.
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            WindowPlacement.SetPlacement(this, Settings.Default.EditCardWindowPlacement);
        }

        private void OnSetLabelsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dlg = new SetLabelsDialog(CardAdapter.LabelIds) {Owner = Window.GetWindow(this)};
            var result = dlg.ShowDialog();

            if (result == true)
            {
                CardAdapter.LabelIds = dlg.GetLabelsToSet().AsReadOnly();
            }
        }

        private void OnOrganizeFieldsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dlg = new OrganizeFieldsDialog {Owner = Window.GetWindow(this)};
            dlg.ShowDialog();
        }

        private void OnAutofillCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dlg = new SetAutofillDialog {Owner = Window.GetWindow(this)};
            dlg.ShowDialog();
        }

        private void SaveCard()
        {
            D.Func();

            // The returned id is looked up again to decide whether the saved card belongs in the
            // recent list.
            CardId = EditCardModel.Instance.SaveCard();

            AddRecentCard(Models.Model.Instance.GetCard(CardId));
        }

        private void AddRecentCard(XCard card)
        {
            D.Func();

            // Template, deleted or archived cards, and a failed lookup, are kept out of the recent
            // list.
            if (card != null && !card.IsTemplate && !card.IsDeleted && !card.IsArchived)
            {
                RecentModel.Instance.AddRecent(card.Id, 0, 15);
            }
        }

        private void OnSaveAndCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            // An unmodified card closes with false, so the caller sees that nothing was saved.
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

            var dlg = new EditTextDialog {Prompt = StringModel.GetString("title_prompt")};
            dlg.Owner = Window.GetWindow(this);
            dlg.Title = StringModel.GetString("save_as_template_title");
            var result = dlg.ShowDialog();

            if (result == true)
            {
                // The wait cursor covers the synchronous save; a nonzero result counts as success
                // and is confirmed, while zero shows no message.
                Mouse.OverrideCursor = Cursors.Wait;
                bool OK = (EditCardModel.Instance.SaveCardAsTemplate(dlg.Text) != 0);
                Mouse.OverrideCursor = null;

                if (OK)
                {
                    MessageBox.Show(StringModel.GetString("template_saved_message"), "TallaTec",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void CloseWithResult(bool result)
        {
            D.Func(result);

            _shouldAskToSave = false;

            // Setting DialogResult on a modal window closes it and raises Closing, which finds
            // _shouldAskToSave false and skips the prompt.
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

            // Unlike CloseWithResult this leaves _shouldAskToSave set, so Closing still asks about
            // unsaved changes.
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

            var dlg = new SelectSymbolDialog(CardAdapter.Symbol, CardAdapter.Color) {Owner = Window.GetWindow(this)};
            var result = dlg.ShowDialog();

            if (result == true)
            {
                CardAdapter.Symbol = dlg.Symbol;
            }
        }

        private void OnSelectColorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var dlg = new SelectColorDialog {Symbol = CardAdapter.Symbol, Color = CardAdapter.Color};
            dlg.Owner = Window.GetWindow(this);
            var result = dlg.ShowDialog();

            if (result == true)
            {
                CardAdapter.Color = dlg.Color;
            }
        }

        private void OnUseCustomIconCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var bytes = CustomIconUtils.SelectCustomIcon();

            if (bytes != null)
            {
                CardAdapter.CustomIcon = bytes;
            }
        }

        private void OnAddAnotherFieldCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();

            var fieldType = e.Parameter as string;
            // The parameter is the field type; the converter's display name pre-fills the dialog,
            // except for "text", where the name starts empty for the user to type.
            var fieldName = (string)new FieldTypeConverter().Convert(fieldType, null, null, null);

            var dlg = new AddFieldDialog {FieldType = fieldType, FieldName = fieldType == "text" ? "" : fieldName};
            dlg.Owner = Window.GetWindow(this);
            var result = dlg.ShowDialog();

            if (result == true)
            {
                CardAdapter.AddField(dlg.FieldName, dlg.FieldValue, fieldType);
                // The new field is taken to be the last item, so its index is Count - 1.
                FocusField(CardAdapter.Fields.Count - 1);
            }
        }

        private void FocusField(int index)
        {
            D.Func();

            var presenter = FindVisualChild<ItemsControl>(_cardPresenter, "FieldsControl").ItemContainerGenerator.ContainerFromIndex(index) as ContentPresenter;

            if (presenter != null)
            {
                // The container may not have its template applied yet, so focusing waits for
                // Loaded and then focuses the first TextBox inside it; if no container exists yet,
                // nothing is focused.
                presenter.Loaded += (s, e) =>
                {
                    var field = FindVisualChild<TextBox>(e.Source as DependencyObject);

                    if (field != null)
                    {
                        field.Focus();
                    }
                };
            }
        }

        // Helper function to find controls in DataTemplates
        private static T FindVisualChild<T>(DependencyObject obj, string name = null) where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }

            // Depth-first search: each child is tested before its descendants and the first match
            // wins; with a name given, only FrameworkElements whose Name equals it match.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is T)
                {
                    if (name == null || ((child as FrameworkElement)?.Name == name))
                    {
                        return (T) child;
                    }
                }

                var childOfChild = FindVisualChild<T>(child, name);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }

        private void CanUseWebsiteIcon(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute keeps its default false when the card has no website, which disables the
            // command.
            if (!string.IsNullOrEmpty(CardAdapter.Card.Website))
            {
                e.CanExecute = true;
            }
        }

        private void CanSaveAsTemplate(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only non-template cards of type "card" can become templates; other types also
            // disable organizing fields and autofill below.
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

            if (sender is Button button)
            {
                // The menu is a shared resource, so target and placement are set again on every
                // click; Handled stops the click from bubbling further.
                var menu = this.FindResource("CardIconContextMenu") as ContextMenu;
                menu.PlacementTarget = button;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.IsOpen = true;
                e.Handled = true;
            }
        }

        private void OnAddAnotherFieldClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            if (sender is Button button)
            {
                var menu = this.FindResource("AddAnotherFieldMenu") as ContextMenu;
                menu.PlacementTarget = button;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                menu.IsOpen = true;
                e.Handled = true;
            }
        }

        private void OnAttachImageClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            // The warning shows once: the flag is cleared and saved immediately, so later
            // attachments and later sessions skip it.
            if (Settings.Default.WarnImageAttachments)
            {
                MessageBox.Show(StringModel.GetString("attach_image_warning"), StringModel.GetString("warning_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Settings.Default.WarnImageAttachments = false;
                Settings.Default.Save();
            }

            var dlg = new OpenFileDialog();
            dlg.Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tiff";
            var result = dlg.ShowDialog();

            if (result == true)
            {
                AttachImage(dlg.FileName);
            }
        }

        private void AttachImage(string path)
        {
            D.Func();

            try
            {
                using (var inputStream = File.OpenRead(path))
                {
                    var bytes = StreamUtils.ReadFully(inputStream);
                    // Each image is decoded, scaled with the 1080 limit and re-encoded as JPEG at
                    // quality 80, so the stored bytes differ from the file on disk.
                    var bmp = ImageUtils.ScaleBitmapDown(ImageUtils.ByteArrayToBitmap(bytes), MAX_IMAGE_SIZE);
                    var compressedBytes = ImageUtils.BitmapToJpegByteArray(bmp, IMAGE_QUALITY);
                    EditCardModel.Instance.Adapter.AddImage(compressedBytes);
                }
            }
            catch (System.Exception ex)
            {
                // A failure while reading, decoding or adding is logged and its message shown in a
                // warning box.
                D.Error(ex);
                MessageBox.Show(ex.Message, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OnAttachFileClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            if (Settings.Default.WarnFileAttachments)
            {
                MessageBox.Show(StringModel.GetString("attach_file_warning"), StringModel.GetString("warning_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Settings.Default.WarnFileAttachments = false;
                Settings.Default.Save();
            }

            var dlg = new OpenFileDialog();
            var result = dlg.ShowDialog();

            if (result == true)
            {
                var fileInfo = new FileInfo(dlg.FileName);
                // Size comes from file metadata before reading, so empty and oversized files never
                // reach AttachFile.
                if (fileInfo.Length > 0 && fileInfo.Length <= MAX_FILE_SIZE)
                {
                    AttachFile(dlg.FileName);
                }
                else
                {
                    MessageBox.Show(StringModel.GetString("attach_file_error"), StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        private void AttachFile(string path)
        {
            D.Func(path);

            try
            {
                using (var inputStream = File.OpenRead(path))
                {
                    var bytes = StreamUtils.ReadFully(inputStream);
                    // Only the file name is stored with the bytes, not the folder it came from.
                    var fileName = Path.GetFileName(path);
                    EditCardModel.Instance.Adapter.AddFile(fileName, bytes);
                }
            }
            catch (System.Exception ex)
            {
                D.Error(ex);
                MessageBox.Show(ex.Message, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OnTitleGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            D.Func();

            // A card with Id 0 gets its whole title selected so typing replaces it; other cards
            // keep the caret where focus put it.
            if (CardAdapter.Card.Id == 0)
                _titleTextBox.SelectAll();
        }
    }
}
