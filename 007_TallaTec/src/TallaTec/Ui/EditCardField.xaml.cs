/*
 * Editing row for one card field, bound through DataContext to a FieldAdapter. Buttons fill the
 * value from a drop-down of recent logins, from the password generator dialog or from the calendar
 * popup. A small confirm menu deletes the field from the shared EditCardModel adapter. Typing only
 * marks the value as changed; the adapter hears that editing is complete when the text box loses
 * focus after a change, once per run of edits.
 */
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Models;
using TallaTec.Ui.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

// ReSharper disable InconsistentNaming

namespace TallaTec.Ui {
    public partial class EditCardField : UserControl {
        public EditCardField() {
            D.Func();
            InitializeComponent();
        }

        /// <summary>
        /// Menu headers treat a single underscore as an access-key marker, so underscores are
        /// doubled to show logins literally: "a_b" becomes "a__b".
        /// </summary>
        private string EscapeMenuHeader(string header) {
            return header.Replace("_", "__");
        }

        /// <summary>
        /// Reverses the escaping when a clicked header is read back: "a__b" returns to "a_b".
        /// </summary>
        private string UnescapeMenuHeader(string header) {
            return header.Replace("__", "_");
        }

        private void OnInsertLoginClick(object sender, RoutedEventArgs e) {
            D.Func();
            List<string> logins = RecentLoginUtils.GetRecentLogins();

            ContextMenu menu = new ContextMenu();

            menu.PlacementTarget = _insertLoginButton;
            menu.Placement = PlacementMode.Bottom;

            // An empty list still opens a menu, holding one disabled item, so the click always
            // shows something.
            if (logins.Count == 0) {
                MenuItem item = new MenuItem();

                item.Header = StringModel.GetString("no_logins_command");
                item.IsEnabled = false;

                menu.Items.Add(item);
            }
            else {
                foreach (string login in logins) {
                    MenuItem item = new MenuItem();

                    item.Header = EscapeMenuHeader(login);

                    // All items share one handler, which recovers the login from the clicked
                    // item's own header.
                    item.Click += OnInsertLoginMenuItemClick;

                    menu.Items.Add(item);
                }
            }

            // The menu is built fresh on each click and opened below the button by setting IsOpen
            // directly.
            menu.IsOpen = true;
        }

        private void OnInsertLoginMenuItemClick(object sender, RoutedEventArgs e) {
            D.Func();
            MenuItem menuItem = sender as MenuItem;

            Field.Value = UnescapeMenuHeader(menuItem.Header.ToString());
        }

        private void OnGeneratePasswordClick(object sender, RoutedEventArgs e) {
            D.Func();

            GeneratePasswordDialog dialog = new GeneratePasswordDialog();
            dialog.Owner = Window.GetWindow(this);

            if (dialog.ShowDialog() == true) {
                // Only a confirmed dialog replaces the value; cancelling keeps the old one.
                Field.Value = dialog.Password;
            }
        }

        private void OnDeleteFieldClick(object sender, RoutedEventArgs e) {
            D.Func();

            ContextMenu menu = new ContextMenu();

            menu.PlacementTarget = _deleteFieldButton;
            menu.Placement = PlacementMode.Bottom;

            MenuItem deleteMenuItem = new MenuItem();

            deleteMenuItem.Header = StringModel.GetString("delete_command");
            deleteMenuItem.Click += OnDeleteFieldMenuItemClick;

            menu.Items.Add(deleteMenuItem);

            MenuItem cancelMenuItem = new MenuItem();

            // The cancel item has no handler; clicking it just closes the menu.
            cancelMenuItem.Header = StringModel.GetString("cancel_button");

            menu.Items.Add(cancelMenuItem);

            menu.IsOpen = true;
        }

        private void OnDeleteFieldMenuItemClick(object sender, RoutedEventArgs e) {
            D.Func();
            // Deletes by adapter reference, so this control never needs its position in the list.
            EditCardModel.Instance.Adapter.DeleteField(Field);
        }

        private void OnSelectDateClick(object sender, RoutedEventArgs e) {
            D.Func();
        }

        private void OnLostFocus(object sender, RoutedEventArgs e) {
            D.Func();
            // The flag is cleared before notifying, so each run of changes reports completion
            // once; losing focus without typing reports nothing.
            if (_isValueChanged) {
                _isValueChanged = false;
                EditCardModel.Instance.Adapter.OnFieldEditingCompleted(Field);
            }
        }

        private void OnValueChanged(object sender, TextChangedEventArgs e) {
            _isValueChanged = true;
        }

        private void OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e) {
            // A cleared selection falls back to today; the date is written in the current
            // culture's short date pattern.
            DateTime date = _calendar.SelectedDate ?? DateTime.Now;
            Field.Value = date.ToShortDateString();
            _calendarPopup.IsOpen = false;
        }

        /// <summary>
        /// Null when DataContext is not a FieldAdapter.
        /// </summary>
        private EditCardModel.FieldAdapter Field {
            get {
                return DataContext as EditCardModel.FieldAdapter;
            }
        }

        /// <summary>
        /// Set by every TextChanged and reset in OnLostFocus.
        /// </summary>
        private bool _isValueChanged;
    }
}
