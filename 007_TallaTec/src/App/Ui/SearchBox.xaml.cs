/*
 * Editing control for one value entry taken from the DataContext. It can fill the value from a
 * menu of names supplied by the application context, from a modal password generator, or from a
 * calendar popup. Typed edits are batched: the entry is handed to the context's handler only once,
 * when the text box loses focus after a change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public sealed partial class FieldEditor : UserControl
    {
       

        public FieldEditor()
        {
            Log.aty();
            InitializeComponent();
        }

        private AppContext.ValueEntry GetEntry()
        {
            // Returns null when the DataContext is not a ValueEntry, and the handlers that write
            // Value would then throw.
            return (DataContext as AppContext.ValueEntry);
        }

        string ToDisplay(string text)
        {
            // Only the header text is converted; FromDisplay swaps the same pair of strings back
            // before the value is stored.
            return text.Replace(StringTable.ano(-30529864), StringTable.ano(-30529920));
        }
        string FromDisplay(string text)
        {
            return text.Replace(StringTable.ano(-30529920), StringTable.ano(-30529864));
        }

        private void OnMenuClick(object sender, RoutedEventArgs e)
        {
            Log.aty();

            var names = AppContext.bul().epw();
            var menu = new ContextMenu() { PlacementTarget = this.menuButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };

            if (names.Count == 0)
            {
                // With no names, the menu shows a single disabled item rather than opening empty.
                var item = new MenuItem { Header = Localizer.btb(StringTable.ano(-30529909)), IsEnabled = false };
                menu.Items.Add(item);
            }
            else
            {
                foreach (var name in names)
                {
                    var item = new MenuItem { Header = ToDisplay(name) };
                    item.Click += OnMenuItemClick;
                    menu.Items.Add(item);
                }
            }
            menu.IsOpen = true;
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            Log.aty();

            var item = sender as MenuItem;
            // The header holds the converted text, so it is converted back before being written to
            // the entry.
            GetEntry().Value = FromDisplay(item.Header.ToString());
        }

        private void OnGenerateClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            var generator = new PasswordGeneratorWindow
            {
                Owner = Window.GetWindow(this)
            };
            var result = generator.ShowDialog();
            // The value is replaced only when the generator closes with a true result; cancelling
            // leaves it unchanged.
            if (result == true)
            {
                GetEntry().Value = generator.Password;
            }
        }

        private void OnActionsClick(object sender, RoutedEventArgs e)
        {
            Log.aty();

            var menu = new ContextMenu() { PlacementTarget = this.actionsButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };

            var item = new MenuItem { Header = Localizer.btb(StringTable.ano(-30525742)) };
            item.Click += OnActionItemClick;
            menu.Items.Add(item);

            item = new MenuItem { Header = Localizer.btb(StringTable.ano(-30525911)) };
            menu.Items.Add(item);

            menu.IsOpen = true;
        }

        private void OnActionItemClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            AppContext.bul().ept().bvk(GetEntry());
        }

        private void OnToggleClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
        }

        private void OnTextLostFocus(object sender, RoutedEventArgs e)
        {
            Log.aty();
            if (textChanged)
            {
                // The flag is cleared before the call, so leaving focus again without new typing
                // does not notify twice.
                textChanged = false;
                AppContext.bul().ept().bvj(GetEntry());
            }
        }
        private bool textChanged;


        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            textChanged = true;
        }

        private void OnDateSelected(object sender, SelectionChangedEventArgs e)
        {
            // A cleared calendar selection falls back to today. ToShortDateString formats with the
            // current culture's short date pattern.
            var date = calendar.SelectedDate ?? System.DateTime.Now;
            GetEntry().Value = date.ToShortDateString();
            datePopup.IsOpen = false;
        }
    }
}
