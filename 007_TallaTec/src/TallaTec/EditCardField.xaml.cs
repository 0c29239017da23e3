/*
 * Code-behind for one editable card field, which fills the bound field adapter's Value from a
 * recent-login menu, a password generator dialog or a calendar popup, and offers a delete
 * confirmation menu. Typing only raises a flag, and the model is told editing is complete on the
 * next focus loss, so a burst of keystrokes produces one notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Models;
using TallaTec.Strings;

namespace TallaTec
{
    public partial class EditCardField : UserControl
    {
        private bool _isValueChanged;

        /// <summary>
        /// Resolved from the DataContext on each access, so it follows rebinding; it is null when
        /// the DataContext is of any other type.
        /// </summary>
        private EditCardModel.FieldAdapter Field => DataContext as EditCardModel.FieldAdapter;

        public EditCardField()
        {
            D.Func();
            InitializeComponent();
        }

        /// <summary>
        /// WPF reads a single underscore in a menu header as an access key marker, so doubling
        /// every one makes a login like "a_b" display literally as header "a__b".
        /// </summary>
        private string EscapeMenuHeader(string header)
        {
            return header.Replace("_", "__");
        }

        /// <summary>
        /// Reverses EscapeMenuHeader before the value is stored: header "a__b" becomes "a_b" again.
        /// </summary>
        private string UnescapeMenuHeader(string header)
        {
            return header.Replace("__", "_");
        }

        private void OnInsertLoginClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            var recentLogins = EditCardModel.Instance.GetRecentLogins();
            var menu = new ContextMenu {PlacementTarget = _insertLoginButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom};

            // With no recent logins a single disabled item is shown, so the menu still opens and
            // says why nothing can be inserted.
            if (recentLogins.Count == 0)
            {
                var menuItem = new MenuItem();
                menuItem.Header = StringModel.GetString("no_logins_command");
                menuItem.IsEnabled = false;
                menu.Items.Add(menuItem);
            }
            else
            {
                foreach (var login in recentLogins)
                {
                    var menuItem = new MenuItem();
                    menuItem.Header = EscapeMenuHeader(login);
                    menuItem.Click += OnInsertLoginMenuItemClick;
                    menu.Items.Add(menuItem);
                }
            }

            menu.IsOpen = true;
        }

        private void OnInsertLoginMenuItemClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            var menuItem = sender as MenuItem;
            Field.Value = UnescapeMenuHeader(menuItem.Header.ToString());
        }

        private void OnGeneratePasswordClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            var dlg = new GeneratePasswordDialog();
            dlg.Owner = Window.GetWindow(this);
            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool; only an explicit true replaces the value, so
            // cancelling leaves the field untouched.
            if (result == true)
            {
                Field.Value = dlg.Password;
            }
        }

        private void OnDeleteFieldClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            // Only the first item deletes; the cancel item has no handler and just lets the menu
            // close.
            var menu = new ContextMenu {PlacementTarget = _deleteFieldButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom};
            var menuItem = new MenuItem();
            menuItem.Header = StringModel.GetString("delete_command");
            menuItem.Click += OnDeleteFieldMenuItemClick;
            menu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = StringModel.GetString("cancel_button");
            menu.Items.Add(menuItem);

            menu.IsOpen = true;
        }

        private void OnDeleteFieldMenuItemClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            Models.EditCardModel.Instance.Adapter.DeleteField(this.Field);
        }

        private void OnSelectDateClick(object sender, RoutedEventArgs e)
        {
            D.Func();
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            D.Func();

            // The flag is cleared before reporting, so a later focus loss without new edits sends
            // nothing.
            if (this._isValueChanged)
            {
                this._isValueChanged = false;
                Models.EditCardModel.Instance.Adapter.OnFieldEditingCompleted(this.Field);
            }
        }

        private void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            _isValueChanged = true;
        }

        private void OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selected date today's date is used, written in the current culture's short
            // date format.
            var date = _calendar.SelectedDate ?? DateTime.Now;
            Field.Value = date.ToShortDateString();
            _calendarPopup.IsOpen = false;
        }
    }
}
