/*
 * Lists the fields of the card being edited, read through the shared EditCardModel adapter, and
 * lets the user reorder, rename, retype, add and delete them. Every action works from the
 * ListView's selected index and writes through the adapter. Afterwards the selection moves to
 * where the affected field now sits, so repeated moves keep following the same field. CanExecute
 * handlers disable commands when nothing is selected or a move would leave the list. Window
 * placement is restored once the native window exists and saved when the dialog closes.
 */
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Models;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WPFCustomMessageBox;

namespace TallaTec.Ui {
    public partial class OrganizeFieldsDialog : Window {
        public OrganizeFieldsDialog() {
            D.Func();
            InitializeComponent();
            // Binds the adapter as it is at construction, while the CardAdapter property reads
            // EditCardModel.Instance again on every use.
            DataContext = CardAdapter;
        }

        protected override void OnSourceInitialized(EventArgs e) {
            D.Func();
            base.OnSourceInitialized(e);
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            // Runs in OnSourceInitialized, once the window handle exists and before the window is
            // shown.
            WindowPlacement.SetPlacement(this, Settings.Default.OrganizeFieldsDialogPlacement);
        }

        private void OnMoveUpCommand(object sender, ExecutedRoutedEventArgs e) {
            D.Func();
            int index = SelectedIndex;
            // Selection follows the field: moving index 3 up moves it to 2 and then selects 2.
            // CanMoveUp keeps index at 1 or more.
            CardAdapter.MoveField(index, index - 1);
            _fieldsListView.SelectedIndex = index - 1;
        }

        private void OnMoveDownCommand(object sender, ExecutedRoutedEventArgs e) {
            D.Func();
            int index = SelectedIndex;
            CardAdapter.MoveField(index, index + 1);
            _fieldsListView.SelectedIndex = index + 1;
        }

        private void OnEditFieldCommand(object sender, ExecutedRoutedEventArgs e) {
            D.Func();
            int index = SelectedIndex;

            EditFieldDialog dialog = new EditFieldDialog();
            dialog.Title = StringModel.GetString("edit_field_title");
            // Name and type are written back only when the dialog returns true; cancelling leaves
            // the field unchanged.
            dialog.FieldName = CardAdapter.Fields[index].Name;
            dialog.FieldType = CardAdapter.Fields[index].Type;
            dialog.Owner = this;

            if (dialog.ShowDialog() == true) {
                CardAdapter.Fields[index].Name = dialog.FieldName;
                CardAdapter.Fields[index].Type = dialog.FieldType;
            }
        }

        private void OnDeleteFieldCommand(object sender, ExecutedRoutedEventArgs e) {
            D.Func();
            if (CustomMessageBox.ShowOKCancel(this, StringModel.GetString("delete_field_query"), CardAdapter.Title,
                    StringModel.GetString("delete_command"), StringModel.GetString("cancel_button"), MessageBoxImage.Exclamation) != MessageBoxResult.OK) {
                return;
            }

            int index = SelectedIndex;
            CardAdapter.DeleteField(index);

            int count = CardAdapter.Fields.Count;
            // Keeps something selected after a delete. With 5 fields, deleting index 4 leaves a
            // count of 4, so index 3 is selected. Deleting index 1 selects the field that moved
            // into index 1. When the list becomes empty, index 0 is requested even though no item
            // exists.
            _fieldsListView.SelectedIndex = index < count ? index : (count > 0 ? count - 1 : 0);
        }

        private void OnAddFieldCommand(object sender, ExecutedRoutedEventArgs e) {
            D.Func();
            EditFieldDialog dialog = new EditFieldDialog();
            dialog.Title = StringModel.GetString("add_field_title");
            // New fields start with the text type already chosen in the dialog.
            dialog.FieldType = "text";
            dialog.Owner = this;

            if (dialog.ShowDialog() == true) {
                // The field is appended with a null value, so the last index is the new field.
                CardAdapter.AddField(dialog.FieldName, null, dialog.FieldType);
                _fieldsListView.SelectedIndex = CardAdapter.Fields.Count - 1;
            }
        }

        private void CanMoveUp(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = SelectedIndex > 0;
        }

        private void CanMoveDown(object sender, CanExecuteRoutedEventArgs e) {
            // With 4 fields, indices 0 to 2 can move down; index 3 and the -1 of no selection
            // cannot.
            e.CanExecute = SelectedIndex >= 0 && SelectedIndex < CardAdapter.Fields.Count - 1;
        }

        private void CanEditField(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = SelectedIndex >= 0;
        }

        private void CanDeleteField(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = SelectedIndex >= 0;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e) {
            D.Func();
            Close();
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            D.Func();
            DependencyObject source = (DependencyObject)e.OriginalSource;

            // Climbs from the clicked visual to the nearest Control, so a double-click on text or
            // borders inside a row still reaches its ListViewItem; a double-click on any other
            // control does not start an edit.
            while (!(source is Control)) {
                source = VisualTreeHelper.GetParent(source);
            }

            if (source is ListViewItem) {
                // Null arguments are passed because OnEditFieldCommand does not read them.
                OnEditFieldCommand(sender, null);
            }
        }

        private void OnDialogClosing(object sender, CancelEventArgs e) {
            D.Func();
            Settings.Default.OrganizeFieldsDialogPlacement = WindowPlacement.GetPlacement(this);
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e) {
            D.Func();
            ThemeUtils.OnWindowLoaded(this);
        }

        private EditCardModel.CardAdapter CardAdapter {
            get {
                return EditCardModel.Instance.Adapter;
            }
        }

        /// <summary>
        /// Returns -1 until InitializeComponent has connected the ListView, so CanExecute handlers
        /// called that early report false.
        /// </summary>
        private int SelectedIndex {
            get {
                if (_fieldsListView != null) {
                    return _fieldsListView.SelectedIndex;
                }

                return -1;
            }
        }
    }
}
