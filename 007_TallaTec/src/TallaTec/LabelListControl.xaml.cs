/*
 * A user control that shows the label list held by the shared LabelListModel and keeps its
 * selection in step with the model's current label in both directions. Loading subscribes to the
 * model's data and current-label events, and unloading removes those handlers; each event reloads
 * Labels or SelectedLabel from the model. Setting SelectedLabel writes the id back to the model
 * unless _isUpdating is set, which Update does so that reloading does not echo back. The command
 * handlers act on the model's current label, with CanExecute handlers gating them on meta labels
 * or on specific negative label ids. Group expander state is read from and written to
 * MGroupFactory groups keyed by group name.
 */
using TallaTec.Models;
using TallaTec.Ui.Models;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WPFCustomMessageBox;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for LabelListControl.xaml
    /// </summary>
    public partial class LabelListControl : UserControl, INotifyPropertyChanged
    {
        //
        // Constructor, destructor
        //
        public LabelListControl()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
            // Filling Labels and SelectedLabel here means the control has data before Loaded
            // attaches the model event handlers.
            Update();
        }

        //
        // Event handlers
        //
        void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            LabelListModel.Instance.DataUpdated += OnLabelListDataUpdated;
            LabelListModel.Instance.CurrentLabelUpdated += OnLabelListCurrentLabelUpdated;
            // Whenever item containers are regenerated while the list has focus, keyboard focus is
            // moved back onto the selected item's container.
            _labelListBox.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
        }

        void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            // The model is a shared singleton, and its events keep subscribers reachable. Removing
            // the handlers here stops a detached control from reacting; Loaded adds them again if
            // the control returns to the tree.
            LabelListModel.Instance.DataUpdated -= OnLabelListDataUpdated;
            LabelListModel.Instance.CurrentLabelUpdated -= OnLabelListCurrentLabelUpdated;
        }

        //
        // Selects label for label list currebt label
        //
        public bool SelectLabel(int labelId)
        {
            D.Func(labelId);
            // The lookup uses only the current Labels list. If no label has the id, the selection
            // is left as it is and false is returned. If one is found, the setter also passes the
            // id to the model, because _isUpdating is false outside Update.
            var selectedItem = Labels.Find(label => label.Id == labelId);
            if (selectedItem != null)
            {
                SelectedLabel = selectedItem;
                return true;
            }
            return false;
        }

        #region Command handlers

        //
        // Export
        //
        void OnExportLabelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            var window = Window.GetWindow(this);
            // Exports the cards currently in CardListModel, with the containing window as owner.
            ExportUtils.ExportCards(window, CardListModel.Instance.Cards, "label");
        }

        void CanExportLabel(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute defaults to false and is only ever set to true here, so export is
            // disabled while the card list is empty.
            if (CardListModel.Instance.Cards.Count != 0)
            {
                e.CanExecute = true;
            }
        }

        //
        // Delete
        //
        void OnDeleteLabelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            if (CustomMessageBox.ShowOKCancel(
                StringModel.GetString("delete_label_query"),
                "TallaTec",
                StringModel.GetString("delete_command"),
                StringModel.GetString("cancel_button"),
                MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                // The wait cursor is shown only for the duration of the model call and is then
                // cleared by resetting the override to null.
                Mouse.OverrideCursor = Cursors.Wait;
                LabelListModel.Instance.DeleteCurrentLabel();
                Mouse.OverrideCursor = null;
            }
        }

        void CanDeleteLabel(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete, rename, color and pin all use this same rule: a label must be selected and
            // it must not be a meta label.
            e.CanExecute = SelectedLabel != null && !SelectedLabel.IsMeta;
        }

        void OnRenameLabelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            // The dialog starts with the selected label's current name. The model is changed only
            // when ShowDialog returns true; a false or null result leaves the name alone.
            var dialog = new EditTextDialog
            {
                Owner = Window.GetWindow(this),
                Title = StringModel.GetString("rename_label_title"),
                Prompt = StringModel.GetString("name_prompt"),
                Text = SelectedLabel.Name
            };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                // The rename targets the model's current label, which matches SelectedLabel
                // because the SelectedLabel setter pushes its id to the model.
                LabelListModel.Instance.RenameCurrentLabel(dialog.Text);
            }
        }

        void CanRenameLabel(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedLabel != null && !SelectedLabel.IsMeta;
        }

        void OnSelectColorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            // The picker starts from the label's existing color, and the new color is applied only
            // if the dialog returns true.
            var dialog = new SelectColorDialog { Color = SelectedLabel.Color };
            dialog.Owner = Window.GetWindow(this);
            var result = dialog.ShowDialog();
            if (result == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                LabelListModel.Instance.SetCurrentLabelColor(dialog.Color);
                Mouse.OverrideCursor = null;
            }
        }

        void CanSelectColor(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedLabel != null && !SelectedLabel.IsMeta;
        }

        void OnPinToTopCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            Mouse.OverrideCursor = Cursors.Wait;
            // The new value passed is the negation of the current flag, so each call toggles
            // pinning. For example, a pinned label becomes unpinned.
            LabelListModel.Instance.PinCurrentLabelToTop(!SelectedLabel.IsPinToTop);
            Mouse.OverrideCursor = null;
        }

        void CanPinToTop(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedLabel != null && !SelectedLabel.IsMeta;
        }

        void OnEmptyTrashCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            EmptyTrash();
        }

        /// <summary>
        /// This method is public, so it can be called directly as well as through the command. It
        /// asks for confirmation before the model empties the trash.
        /// </summary>
        public void EmptyTrash()
        {
            D.Func();
            if (MessageBox.Show(
                    StringModel.GetString("empty_trash_query"),
                    "TallaTec",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                LabelListModel.Instance.EmptyTrash();
                Mouse.OverrideCursor = null;
            }
        }

        void CanEmptyTrash(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the label with id -3 enables this command, and only while its card count is
            // non-zero, so an already empty list cannot be emptied again.
            e.CanExecute = SelectedLabel != null &&
                           SelectedLabel.Id == -3 &&
                           SelectedLabel.CardCount != 0;
        }

        void OnClearRecentCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            Mouse.OverrideCursor = Cursors.Wait;
            // The recent list is cleared by passing the key "cards" to RecentModel, without asking
            // for confirmation.
            RecentModel.Instance.ClearRecent("cards");
            Mouse.OverrideCursor = null;
        }

        void CanClearRecent(object sender, CanExecuteRoutedEventArgs e)
        {
            // This is enabled only for the label with id -11, and only while that label has cards.
            e.CanExecute = SelectedLabel != null &&
                           SelectedLabel.Id == -11 &&
                           SelectedLabel.CardCount != 0;
        }

        void OnRestoreTemplatesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            if (CustomMessageBox.ShowOKCancel(
                StringModel.GetString("restore_templates_query"),
                "TallaTec",
                StringModel.GetString("ok_button"),
                StringModel.GetString("cancel_button"),
                MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                LabelListModel.Instance.RestoreTemplates();
                Mouse.OverrideCursor = null;
            }
        }

        void CanRestoreTemplates(object sender, CanExecuteRoutedEventArgs e)
        {
            // Template restore is available only while the label with id -2 is selected; there is
            // no card-count condition.
            e.CanExecute = SelectedLabel != null &&
                           SelectedLabel.Id == -2;
        }

        void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            D.Func();
            if (SelectedLabel != null && !SelectedLabel.IsMeta)
            {
                // OnRenameLabelCommand never reads its event arguments, so null is passed. Marking
                // the click handled stops it from being processed further.
                OnRenameLabelCommand(this, null);
                e.Handled = true;
            }
        }

        #endregion

        //
        // Update
        //
        private void Update()
        {
            D.Func();
            // While this flag is set, the SelectedLabel setter does not send the id back to the
            // model that just supplied it.
            _isUpdating = true;
            Labels = LabelListModel.Instance.Labels;
            SelectedLabel = Labels.Find(label => label.Id == LabelListModel.Instance.CurrentLabelId);
            _isUpdating = false;
        }

        //
        // Updates label list data
        //
        private void OnLabelListDataUpdated()
        {
            D.Func();
            // Focus is read before the reload and restored after it, so a data refresh leaves the
            // list focused if it was focused before.
            bool isFocused = _labelListBox.IsFocused;
            Update();
            if (isFocused)
            {
                _labelListBox.Focus();
            }
        }

        //
        // Current label id is changed
        //
        private void OnLabelListCurrentLabelUpdated()
        {
            D.Func();
            // This method does not set _isUpdating, so the setter passes the same id back to
            // SetCurrentLabelId.
            SelectedLabel = Labels.Find(label => label.Id == LabelListModel.Instance.CurrentLabelId);
        }

        //
        // Notification handlers
        //
        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (_labelListBox.IsFocused)
            {
                FocusSelectedItem();
            }
        }

        #region Helper functions

        //
        // Set keyboard fourcus on listbox item container
        //
        private void FocusSelectedItem()
        {
            if (_labelListBox != null && SelectedLabel != null)
            {
                // Get corresponding ListBoxItem from selected *view model* item.
                var listBoxItem = (ListBoxItem)_labelListBox.ItemContainerGenerator.ContainerFromItem(SelectedLabel);

                // Set keyboard focus on the ListBoxItem.
                if (listBoxItem != null && !listBoxItem.IsFocused)
                {
                    listBoxItem.Focus();
                }
            }
        }

        //
        // Scrolls selected item to visible area
        //
        private void ShowSelectedItem()
        {
            if (_labelListBox != null && SelectedLabel != null)
            {
                _labelListBox.ScrollIntoView(SelectedLabel);
            }
        }

        //
        // Notifies about property change
        //
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //
        // Group expanded/collapsed handlers
        //
        void OnGroupExpanded(object sender, RoutedEventArgs e)
        {
            D.Func();
            // The expanded state is stored on the group object that matches this header's group
            // name, not on the Expander itself.
            var group = MGroupFactory.CreateGroup(GetGroupId(sender));
            if (group != null)
            {
                group.IsExpanded = true;
            }
        }

        string GetGroupId(object sender)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                var group = element.DataContext as CollectionViewGroup;
                if (group != null)
                {
                    // Group.Name is an object, so it is turned into a string to serve as the key
                    // for MGroupFactory.
                    return group.Name.ToString();
                }
            }
            return null;
        }

        void OnGroupCollapsed(object sender, RoutedEventArgs e)
        {
            D.Func();
            var group = MGroupFactory.CreateGroup(GetGroupId(sender));
            if (group != null)
            {
                group.IsExpanded = false;
            }
        }

        void OnGroupLoaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                var group = MGroupFactory.CreateGroup(GetGroupId(sender));
                if (group != null)
                {
                    // The "_expander" name is looked up in the name scope of the group element
                    // that raised Loaded.
                    var expander = (Expander)element.FindName("_expander");
                    // When a group element loads, its expander is set from the stored state, so
                    // regenerated groups keep their expanded or collapsed state.
                    expander.IsExpanded = group.IsExpanded;
                }
            }
        }

        #endregion

        //
        // Properties
        //
        public event PropertyChangedEventHandler PropertyChanged;

        public const string LABELS_PROPERTY = "Labels";
        private MLabelList _labels;
        public MLabelList Labels
        {
            get
            {
                return _labels;
            }

            private set
            {
                // The check compares references, so assigning the same list instance again raises
                // no notification.
                if (_labels != value)
                {
                    _labels = value;
                    NotifyPropertyChanged(LABELS_PROPERTY);
                }
            }
        }

        public const string SELECTED_LABEL_PROPERTY = "SelectedLabel";
        private MLabel _selectedLabel;
        public MLabel SelectedLabel
        {
            get
            {
                return _selectedLabel;
            }

            set
            {
                if (_selectedLabel != value)
                {
                    // The log line uses -1 when the new value is null.
                    D.Print("LabelListControl.SelectedLabel.Id=" + (value != null ? value.Id : -1));
                    _selectedLabel = value;
                    NotifyPropertyChanged(SELECTED_LABEL_PROPERTY);
                }

                // This step sits outside the change check, so selecting the same label again still
                // calls SetCurrentLabelId. A null value is never forwarded to the model.
                if (!_isUpdating && value != null)
                {
                    LabelListModel.Instance.SetCurrentLabelId(value.Id);
                }
                // Scrolling runs on every set; ShowSelectedItem does nothing when the selection is
                // null.
                ShowSelectedItem();
            }
        }

        //
        // Fields
        //
        private bool _isUpdating;
    }
}
