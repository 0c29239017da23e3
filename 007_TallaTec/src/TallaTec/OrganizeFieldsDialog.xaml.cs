/*
 * Lets the user reorder, add, edit and delete the fields of the card held by EditCardModel's
 * adapter, with the list bound to the adapter's Fields. Each command handler reads the list's
 * current selection, changes the adapter, then reselects the affected row. The matching CanExecute
 * handler keeps a command disabled whenever that index would fall out of range. Edits and
 * additions go through a modal EditFieldDialog, and its values are copied back only when it
 * returns true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;

namespace TallaTec
{
    public partial class OrganizeFieldsDialog
    {
        /// <summary>
        /// Read from the EditCardModel singleton on every use, so all handlers act on whichever
        /// adapter it holds at that moment.
        /// </summary>
        private EditCardModel.CardAdapter CardAdapter
        {
            get { return EditCardModel.Instance.Adapter; }
        }

        /// <summary>
        /// Gives -1 when the list does not exist yet or has no selection, which the CanExecute
        /// handlers treat as no field to act on.
        /// </summary>
        private int SelectedIndex
        {
            get
            {
                if (_fieldsListView != null)
                {
                    return _fieldsListView.SelectedIndex;
                }
                return -1;
            }
        }

        public OrganizeFieldsDialog()
        {
            InitializeComponent();
            DataContext = CardAdapter;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            # pragma warning disable CS0618
            this.HideMinimizeAndMaximizeButtons();
            WindowPlacement.SetPlacement(this, Settings.Default.OrganizeFieldsDialogPlacement);
            # pragma warning restore CS0618
        }

        private void OnDialogActivated(object sender, System.EventArgs e)
        {
        }

        private void OnMoveUpCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var index = SelectedIndex;

            // CanMoveUp enables this only from index 1 upward, so the target is at least 0; the
            // selection then follows the field to its new row.
            CardAdapter.MoveField(index, index - 1);

            _fieldsListView.SelectedIndex = index - 1;
        }

        private void OnMoveDownCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var index = SelectedIndex;

            // CanMoveDown keeps this off the last row: with 4 fields, index 3 fails 3 < 3, so the
            // target stays inside the list.
            CardAdapter.MoveField(index, index + 1);

            _fieldsListView.SelectedIndex = index + 1;
        }

        private void OnEditFieldCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var index = SelectedIndex;

            var editFieldDialog = new EditFieldDialog
                                  {
                                      Title = StringModel.GetString("edit_field_title"),
                                      FieldName = CardAdapter.Fields[index].Name,
                                      FieldType = CardAdapter.Fields[index].Type
                                  };

            editFieldDialog.Owner = GetWindow(this);

            var result = editFieldDialog.ShowDialog();
            // Cancelling leaves the field untouched; only an OK result writes the new name and
            // type back.
            if (result == true)
            {
                CardAdapter.Fields[index].Name = editFieldDialog.FieldName;
                CardAdapter.Fields[index].Type = editFieldDialog.FieldType;
            }
        }

        private void OnDeleteFieldCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (CustomMessageBox.ShowOKCancel(
                    StringModel.GetString("delete_field_query"),
                    "TallaTec",
                    StringModel.GetString("delete_command"),
                    StringModel.GetString("cancel_button"),
                    MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                var index = SelectedIndex;
                CardAdapter.DeleteField(index);

                // Keeps the same row selected if one still exists there, else the new last row:
                // deleting index 2 of 3 fields leaves 2, so row 1 is selected, and deleting the
                // only field gives 0.
                _fieldsListView.SelectedIndex = index < CardAdapter.Fields.Count
                                                ? index : (CardAdapter.Fields.Count > 0 ? CardAdapter.Fields.Count - 1 : 0);
            }
        }

        private void OnAddFieldCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var editFieldDialog = new EditFieldDialog
                                  {
                                      Title = StringModel.GetString("add_field_title"),
                                      FieldType = "text"
                                  };

            editFieldDialog.Owner = GetWindow(this);

            var result = editFieldDialog.ShowDialog();
            if (result == true)
            {
                // New fields start with a null value and type text unless changed in the dialog;
                // the new row is appended last and becomes the selection.
                CardAdapter.AddField(editFieldDialog.FieldName, null, editFieldDialog.FieldType);
                _fieldsListView.SelectedIndex = CardAdapter.Fields.Count - 1;
            }
        }

        private void CanMoveUp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedIndex > 0;
        }

        private void CanMoveDown(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (SelectedIndex >= 0) && (SelectedIndex < CardAdapter.Fields.Count - 1);
        }

        private void CanEditField(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedIndex >= 0;
        }

        private void CanDeleteField(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedIndex >= 0;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            // Climbs from the clicked visual to its nearest Control, so the editor opens only when
            // that control is a list row.
            while (!(obj is Control))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }

            if (obj is ListViewItem)
            {
                // The edit handler never reads its event args, so null is passed.
                OnEditFieldCommand(sender, null);
            }
        }

        private void OnDialogClosing(object sender, CancelEventArgs e)
        {
            # pragma warning disable CS0618
            // Stored here and restored in OnSourceInitialized, so the dialog reopens where it was
            // closed.
            Settings.Default.OrganizeFieldsDialogPlacement = WindowPlacement.GetPlacement(this);
            # pragma warning restore CS0618
        }
    }
}
