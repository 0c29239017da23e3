/*
 * Shows every label as a checkbox and reports which ones are ticked, starting either from a plain
 * set of label ids or from a group of Card objects. Each constructor fills Items before
 * InitializeComponent and then binds the window to itself, so the XAML rows read Items and
 * IsThreeState directly. While the window is open, OnLabelsChanged is passed to
 * DatabaseManager.bwa().bwa, and on closing it is passed to bwb. Each call to OnLabelsChanged
 * rebuilds Items from a fresh wg and keeps the ticks already made. GetCheckedIds and
 * GetUncheckedIds read the final state of Items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;

namespace App.Ui
{
    public partial class LabelPickerDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// With plain ids, every row starts either ticked or unticked, so the checkboxes stay
        /// two-state; a label is ticked when its Id appears in checkedIds.
        /// </summary>
        public LabelPickerDialog(IEnumerable<int> checkedIds)
        {
            Log.aty();
            IsThreeState = false;
            LoadItems(checkedIds);
            InitializeComponent();
            DataContext = this;
            DatabaseManager.bwa().bwa(OnLabelsChanged);
        }

        /// <summary>
        /// Three-state rows are used only for more than one card, because with a single card a
        /// label is either on it or not.
        /// </summary>
        public LabelPickerDialog(IEnumerable<Card> cards)
        {
            Log.aty();
            IsThreeState = cards.Count() > 1;

            LoadItems(cards);
            InitializeComponent();
            DataContext = this;
            DatabaseManager.bwa().bwa(OnLabelsChanged);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A change notification is raised only when a different list instance is assigned, so
        /// ReloadItems builds a new list; adding to the current list raises nothing.
        /// </summary>
        public List<LabelItem> Items
        {
            get
            {
                return items;
            }
            private set
            {
                if (items != value)
                {
                    items = value;
                    OnPropertyChanged(StringTable.ano(-30442445));
                }
            }
        }

        public bool IsThreeState
        {
            get
            {
                return isThreeState;
            }
            private set
            {
                isThreeState = value;
            }
        }

        /// <summary>
        /// Runs once the native window handle exists; the stored SetLabelsDialogPlacement value is
        /// applied here, and the one-argument bwy result is written back in OnWindowClosing.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            Log.aty();
            base.OnSourceInitialized(e);
            WindowHelper.bdn(this);

            WindowPlacement.bwy(this, TallaTec.Properties.Settings.Default.SetLabelsDialogPlacement);
        }

        private void OnWindowActivated(object sender, System.EventArgs e)
        {
            Log.aty();
        }

        /// <summary>
        /// Also runs after OK or Cancel sets DialogResult, so placement is saved and bwb is called
        /// however the window closes.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Log.aty();
            TallaTec.Properties.Settings.Default.SetLabelsDialogPlacement = WindowPlacement.bwy(this);
            DatabaseManager.bwa().bwb(OnLabelsChanged);
        }

        private void LoadItems(IEnumerable<int> checkedIds)
        {
            Log.aty();

            Items = new List<LabelItem>();

            var labels = new wg();
            foreach (var label in labels)
            {
                var item = new LabelItem
                {
                    Name = label.Name,
                    Id = label.Id,
                    Value = checkedIds.Contains(label.Id)
                };

                Items.Add(item);
            }
        }

        private void LoadItems(IEnumerable<Card> cards)
        {
            Log.aty();

            // Counts, for each label id returned by emw, how many of the cards carry it.
            var counts = new Dictionary<int, int>();
            foreach (var card in cards)
            {
                foreach (var id in card.emw())
                {
                    if (counts.ContainsKey(id))
                    {
                        ++counts[id];
                    }
                    else
                    {
                        counts.Add(id, 1);
                    }
                }
            }

            Items = new List<LabelItem>();

            var labels = new wg();
            foreach (var label in labels)
            {
                var item = new LabelItem
                {
                    Name = label.Name,
                    Id = label.Id
                };

                // Example with three cards: a label on all three has count 3 and is ticked; one on
                // two cards has count 2 and becomes null (indeterminate); one on none is absent
                // from counts and stays unticked.
                if (counts.ContainsKey(label.Id))
                {
                    if (counts[label.Id] == cards.Count())
                    {
                        item.Value = true;
                    }
                    else
                    {
                        item.Value = null;
                    }
                }
                else
                {
                    item.Value = false;
                }

                Items.Add(item);
            }
        }

        /// <summary>
        /// Rows are matched to the old list by Name, not Id, so a label keeps its tick, including a
        /// null state, while its name stays the same; new labels start unticked and labels no
        /// longer yielded are dropped.
        /// </summary>
        private void ReloadItems()
        {
            Log.aty();

            var newItems = new List<LabelItem>();

            var labels = new wg();

            foreach (var label in labels)
            {
                var item = Items.Find(x => x.Name == label.Name);

                var newItem = new LabelItem
                {
                    Name = label.Name,
                    Id = label.Id,
                    Value = item != null ? item.Value : false
                };

                newItems.Add(newItem);
            }

            Items = newItems;
        }

        /// <summary>
        /// Only rows whose Value is true are returned; null rows appear in neither this list nor
        /// GetUncheckedIds, so an id absent from both is still indeterminate.
        /// </summary>
        public List<int> GetCheckedIds()
        {
            Log.aty();

            var items = new List<int>();

            foreach (var item in Items)
            {
                if (item.Value == true)
                {
                    items.Add(item.Id);
                }
            }

            return items;
        }

        public List<int> GetUncheckedIds()
        {
            Log.aty();

            var items = new List<int>();

            foreach (var item in Items)
            {
                if (item.Value == false)
                {
                    items.Add(item.Id);
                }
            }

            return items;
        }

        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog closes it, which raises
        /// OnWindowClosing.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            DialogResult = false;
        }

        /// <summary>
        /// Items is not changed here; a new row appears only when OnLabelsChanged runs and
        /// ReloadItems rebuilds the list.
        /// </summary>
        private void OnAddLabelClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            var dialog = new LabelEditWindow { Owner = GetWindow(this) };
            if (dialog.ShowDialog() == true)
            {
                DatabaseManager.bwa().bwa(dialog.LabelName, dialog.LabelColor, dialog.IsPinToTop);
            }
        }

        private void OnLabelsChanged()
        {
            Log.aty();
            ReloadItems();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private System.Collections.Generic.List<LabelItem> items;
        private bool isThreeState;

        /// <summary>
        /// One checkbox row, whose Value is bound to IsChecked: true is ticked, false is unticked,
        /// and null is indeterminate.
        /// </summary>
        public sealed class LabelItem
        {
            public LabelItem() { }

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }

            public bool? Value
            {
                get
                {
                    return value;
                }
                set
                {
                    this.value = value;
                }
            }

            public int Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            private string name;
            private bool? value;
            private int id;
        }
    }
}
