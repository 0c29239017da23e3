/*
 * Lets the user tick labels for one card or for several, and reports which label ids to add and
 * which to remove. Each constructor fills Items before InitializeComponent, so the bindings find a
 * list when they first evaluate. Each checkbox writes straight into its ListItem.Value. While the
 * dialog is open, any change to the shared label list rebuilds Items and keeps the ticks the user
 * already made. The subscription taken in the constructor is released in OnDialogClosing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Ui.Models;

namespace TallaTec
{
	public partial class SetLabelsDialog : Window, INotifyPropertyChanged
	{
		public class ListItem
		{
			public string Name { get; set; }
			/// <summary>
			/// True means the label is set, false means it is cleared, and null means the cards
			/// disagree and the label is left as it is.
			/// </summary>
			public bool? Value { get; set; }
			public int Id { get; set; }
		}

		private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

		public const string ITEMS_PROPERTY = @"Items";

		public SetLabelsDialog(IEnumerable<int> labelIds)
		{
			D.Func();

			IsThreeState = false;

			Populate(labelIds);
			
			InitializeComponent();
			
			DataContext = this;
			
			LabelListModel.Instance.DataUpdated += OnLabelListDataUpdated;
		}

		public SetLabelsDialog(IEnumerable<XCard> cards)
		{
			D.Func();

			// A mixed state can only occur with more than one card, so a single card gets plain
			// two-state checkboxes.
			IsThreeState = cards.Count() > 1;

			Populate(cards);
			
			InitializeComponent();
			
			DataContext = this;
			
			LabelListModel.Instance.DataUpdated += OnLabelListDataUpdated;
		}

		protected override void OnSourceInitialized(System.EventArgs e)
		{
			D.Func();

			base.OnSourceInitialized(e);

			WindowExtensions.HideMinimizeAndMaximizeButtons(this);
			
			// Runs here because the native window exists by now, so the saved placement can be
			// applied to it.
			WindowPlacement.SetPlacement(this, Properties.Settings.Default.SetLabelsDialogPlacement);
		}

		private void OnDialogActivated(object sender, System.EventArgs e)
		{
			D.Func();
		}

		private void OnDialogClosing(object sender, CancelEventArgs e)
		{
			D.Func();

			Properties.Settings.Default.SetLabelsDialogPlacement = WindowPlacement.GetPlacement(this);
			
			// The label model is a singleton, so without this it would keep the closed dialog
			// alive and keep calling Update on it.
			LabelListModel.Instance.DataUpdated -= OnLabelListDataUpdated;
		}

		private void Populate(IEnumerable<int> labelIds)
		{
			D.Func();

			Items = new List<ListItem>();

			foreach (var label in new XLabelList(DS.Model))
			{
				var item = new ListItem
				{
					Name = label.Name,
					Id = label.Id,
					Value = labelIds.Contains(label.Id)
				};
					
				Items.Add(item);
			}
		}

		private void Populate(IEnumerable<XCard> cards)
		{
			D.Func();

			// Maps each label id to the number of the given cards that carry it.
			var labelCount = new Dictionary<int, int>();

			foreach (var card in cards)
			{
				foreach (var labelId in card.LabelIds)
				{
					if (labelCount.ContainsKey(labelId))
						++labelCount[labelId];
					else
						labelCount.Add(labelId, 1);
				}
			}

			Items = new List<ListItem>();

			foreach (var label in new XLabelList(DS.Model))
			{
				var item = new ListItem
				{
					Name = label.Name,
					Id = label.Id
				};

				if (labelCount.ContainsKey(label.Id))
				{
					// For example, with 3 cards a label found on all 3 is ticked, one found on 2
					// is shown mixed (null), and one found on none is unticked.
					if (labelCount[label.Id] == cards.Count())
						item.Value = true;
					else
						item.Value = null;
				}
				else
					item.Value = false;
					
				Items.Add(item);
			}

		}

		private void Update()
		{
			D.Func();

			var newItems = new List<ListItem>();

			foreach (var label in new XLabelList(DS.Model))
			{
				// Keeps the user's current choice for labels that still exist; labels added since
				// then start unticked, and deleted ones drop out.
				var oldItem = Items.Find(i => i.Id == label.Id);

				var item = new ListItem
				{
					Name = label.Name,
					Id = label.Id,
					Value = oldItem != null ? oldItem.Value : false
				};
					
				newItems.Add(item);
			}
			
			// Always a new list, so the setter raises the change and the ListBox rebinds.
			Items = newItems;
		}

		public List<int> GetLabelsToSet()
		{
			D.Func();

			var labelIds = new List<int>();

			foreach (var item in Items)
			{
				// Mixed (null) items appear in neither this list nor GetLabelsToRemove, so those
				// labels stay as they are on each card.
				if (item.Value == true)
					labelIds.Add(item.Id);
			}

			return labelIds;
		}

		public List<int> GetLabelsToRemove()
		{
			D.Func();

			var labelIds = new List<int>();

			foreach (var item in Items)
			{
				if (item.Value == false)
					labelIds.Add(item.Id);
			}

			return labelIds;
		}

		private void OnOkButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			DialogResult = true;
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			DialogResult = false;
		}

		private void OnAddLabelButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			var dialog = new AddLabelDialog {Owner = Window.GetWindow(this)};

			// The new label reaches this list only through DataUpdated, which calls Update.
			if (dialog.ShowDialog() == true)
				LabelListModel.Instance.AddLabel(dialog.LabelName, dialog.LabelColor, dialog.IsPinToTop);
		}

		public List<ListItem> Items
		{
			get => _items;

			private set
			{
				// Compares references only, so assigning the same list again raises no
				// notification.
				if (_items != value)
				{
					_items = value;
					NotifyPropertyChanged(ITEMS_PROPERTY);
				}
			}
		}

		public bool IsThreeState { get; private set;	}

		private void OnLabelListDataUpdated()
		{
			D.Func();

			Update();
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
		
		private List<ListItem> _items;
	}
}
