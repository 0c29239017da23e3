/*
 * Backs the card list panel: it mirrors the card list, selection and search text held by
 * CardListModel, and runs the card commands offered in the list. Typed search text is held locally
 * and sent to the model only after a short pause in typing. Model events, subscribed while the
 * control is loaded, refresh the list, the selection and the query binding. Each command's enabled
 * state comes from a CanExecute handler that checks the selection and a per-view strategy object,
 * which CurrentStrategy picks from the current label id. The _isUpdating flag lets Update copy the
 * model's selection into the list without writing that selection back to the model.
 */
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Models.Totp;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WPFCustomMessageBox;

namespace TallaTec
{
	/// <summary>
	/// Interaction logic for CardListControl.xaml
	/// </summary>
	public partial class CardListControl : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		// CardList action strategies, per label type
		private static CommonStrategy _commonStrategy = new CommonStrategy();
		private static ArchivedStrategy _archivedStrategy = new ArchivedStrategy();
		private static TemplatesStrategy _templatesStrategy = new TemplatesStrategy();
		private static TrashStrategy _trashStrategy = new TrashStrategy();

		/// <summary>
		/// True only while Update runs. It tells the SelectedCard setter that the selection is
		/// coming from the model, so the setter must not pass it back through SetCurrentCardId.
		/// </summary>
		bool _isUpdating = false;

		//////////////////////////////////////////////////////////////////////////////
		// Search control

		private const int SEARCH_DELAY = 150; // ms

		/// <summary>
		/// One-shot debounce timer that runs on the application dispatcher. Each keystroke restarts
		/// it, and only its Tick hands the text to the model.
		/// </summary>
		DispatcherTimer _updateSearchTimer;

		/// <summary>
		/// Property name strings passed to NotifyPropertyChanged. Each must match its property's
		/// name exactly, or bindings on that property will not refresh.
		/// </summary>
		public const string SEARCH_BOX_TEXT_PROPERTY = "SearchBoxText";
		string _searchBoxText;
		public string SearchBoxText
		{
			get { return _searchBoxText; }
			// The check and the store run only when the text changes, but the debounce timer
			// restarts on every assignment, even one that repeats the current value.
			set
			{
				// The label switch happens only when the box goes from empty (null or "") to
				// non-empty. With search-all enabled, typing "a" while a normal label is shown
				// moves the list to SHOW_ALL. The four special views keep their own scope.
				if (this._searchBoxText != value)
				{
					// If this is the first character typed and global search filter, switch to all labels
					if (
						String.IsNullOrEmpty(_searchBoxText) &&
						!string.IsNullOrEmpty(value) &&
						Properties.Settings.Default.SearchAllCards &&
						LabelListModel.Instance.CurrentLabelId != LabelListModel.SHOW_ALL &&
						LabelListModel.Instance.CurrentLabelId != LabelListModel.SHOW_TEMPLATES &&
						LabelListModel.Instance.CurrentLabelId != LabelListModel.SHOW_ARCHIVED &&
						LabelListModel.Instance.CurrentLabelId != LabelListModel.SHOW_TRASH	)
					{
						// This runs before _searchBoxText is stored.
						// OnLabelListCurrentLabelUpdated only clears the search for labels other
						// than SHOW_ALL, so this switch does not cancel the search being started.
						LabelListModel.Instance.SetCurrentLabelId(LabelListModel.SHOW_ALL);
					}

					_searchBoxText = value;
					NotifyPropertyChanged(SEARCH_BOX_TEXT_PROPERTY);
				}

				StartUpdateSearchTimer();
			}
		}

		public const string SERACH_QUERY_PROPERTY = "SearchQuery";
		/// <summary>
		/// Read straight from the model, which receives text only after the debounce, so this can
		/// lag SearchBoxText by up to SEARCH_DELAY. OnSearchQueryUpdated raises its change
		/// notification.
		/// </summary>
		public string SearchQuery
		{
			get { return CardListModel.Instance.SearchQuery; }
		}

		public const string CARDS_PROPERTY = "Cards";
		List<XCard> _cards;
		public List<XCard> Cards
		{
			get { return _cards; }
			private set
			{
				if (_cards != value)
				{
					_cards = value;
					NotifyPropertyChanged(CARDS_PROPERTY);
				}
			}
		}

		public const string SELECTED_CARD_PROPERTY = "SelectedCard";
		XCard _selectedCard;
		public XCard SelectedCard
		{
			get { return _selectedCard; }
			// A null value is sent to the model as id 0. The scroll at the end runs even when the
			// value is unchanged, so assigning the same card again still brings it into view.
			set
			{
				if (_selectedCard != value)
				{
					// The field is stored and notified before focusing, because FocusSelectedItem
					// reads SelectedCard to find the list item's container.
					_selectedCard = value;
					NotifyPropertyChanged(SELECTED_CARD_PROPERTY);

					// Fix list box focus
					FocusSelectedItem();
				}

				// Avoid cyclic updating card in update notification
				if (!_isUpdating)
				{
				    // Skipped during Update, because the selection there was just read from
				    // CardListModel.Instance.CurrentCardId.
				    CardListModel.Instance.SetCurrentCardId(value?.Id ?? 0);
				}

				// Always scroll to the selected item
				ShowSelectedItem();
			}
		}

		public CardListControl()
		{
			D.Func();

			InitializeComponent();

			// The timer is created here but not started. The first start happens when
			// SearchBoxText is assigned.
			_updateSearchTimer = new DispatcherTimer(DispatcherPriority.Normal, System.Windows.Application.Current.Dispatcher);
			_updateSearchTimer.Tick += OnUpdateSearchTimerTick;

			// Writes the field directly, bypassing the setter, so restoring the model's query
			// starts no timer and changes no label.
			_searchBoxText = CardListModel.Instance.SearchQuery;

			// Bindings in the XAML resolve against this control's own properties, such as Cards,
			// SelectedCard and SearchBoxText.
			this.DataContext = this;

			// Fills Cards and SelectedCard from the model before any model events are subscribed
			// in OnControlLoaded.
			Update();
		}

		/// <summary>
		/// Records a clicked card in the recent list. Cards clicked while the recent view is shown,
		/// and templates, deleted or archived cards, are skipped.
		/// </summary>
		private void AddRecentCard(XCard card)
		{
			D.Func();

		    var labelId = LabelListModel.Instance.CurrentLabelId;
			if (
                labelId != LabelListModel.SHOW_RECENT &&
				card != null &&
				!card.IsTemplate &&
				!card.IsDeleted &&
				!card.IsArchived)
			{
			    RecentModel.Instance.AddRecent(card.Id, "cards", 15);
            }
		}

		/////////////////////////////////////////////////////////////////////////
		// Public interface

		public void CancelSearch()
		{
			D.Func();
			// Goes through the setter, so the empty query reaches the model after the debounce
			// delay rather than at once.
			SearchBoxText = "";
		}

		///////////////////////////////////////////////////////////////////////////
		// Private

		private void StartUpdateSearchTimer()
		{
			// Stopping before starting resets the countdown. If keys arrive 100 ms apart, the 150
			// ms interval never runs out until typing pauses, so "abc" typed quickly yields one
			// query.
			if (_updateSearchTimer.IsEnabled)
			{
				_updateSearchTimer.Stop();
			}

			_updateSearchTimer.Interval = TimeSpan.FromMilliseconds(SEARCH_DELAY);
			_updateSearchTimer.Start();
		}

		private void OnUpdateSearchTimerTick(object sender, EventArgs e)
		{
			D.Func();

			// The Tick handler stops the timer so each burst of typing sends exactly one query.
			if (_updateSearchTimer.IsEnabled)
			{
				_updateSearchTimer.Stop();
			}

			CardListModel.Instance.SetSearchQuery(_searchBoxText);
		}

		/// <summary>
		/// Model events are subscribed on Loaded and removed on Unloaded. The singleton models then
		/// do not keep calling into a control that has left the visual tree, and a reload does not
		/// add a second subscription.
		/// </summary>
		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			D.Func();

			// Gives the search box keyboard focus, so typing filters the list straight away.
			Keyboard.Focus(_searchBox);

			CardListModel.Instance.DataUpdated += OnCardListDataUpdated;
			CardListModel.Instance.CurrentCardUpdated += OnCardListCurrentCardUpdated;
			CardListModel.Instance.SearchQueryUpdated += OnSearchQueryUpdated;
			LabelListModel.Instance.CurrentLabelUpdated += OnLabelListCurrentLabelUpdated;

			// The list box builds its item containers later than its data. This event lets focus
			// be moved to the selected item once its container exists.
			_cardListBox.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
		}

		private void OnControlUnloaded(object sender, RoutedEventArgs e)
		{
			D.Func();

			CardListModel.Instance.DataUpdated -= OnCardListDataUpdated;
			CardListModel.Instance.CurrentCardUpdated -= OnCardListCurrentCardUpdated;
			CardListModel.Instance.SearchQueryUpdated -= OnSearchQueryUpdated;
			LabelListModel.Instance.CurrentLabelUpdated -= OnLabelListCurrentLabelUpdated;

			_cardListBox.ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
		}

		public bool HasSelectedCards()
		{
			return _cardListBox.SelectedItems.Count != 0;
		}

		/// <summary>
		/// Copies SelectedItems into a new list. Model calls that later change the selection do not
		/// alter the list handed to them.
		/// </summary>
		private List<XCard> GetSelectedCards()
		{
			var cards = new List<XCard>();

			foreach (XCard card in _cardListBox.SelectedItems)
			{
				cards.Add(card);
			}

			return cards;
		}

		/// <summary>
		/// Returns null when nothing is selected or the selected item is not an XCard.
		/// </summary>
		private XCard GetSelectedCard()
		{
			return (_cardListBox.SelectedItem is XCard) ? (XCard)_cardListBox.SelectedItem : null;
		}

		/// <summary>
		/// Copy as text command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCopyAsTextCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			XCard card = GetSelectedCard();
			if (card != null)
			{
				ClipboardModel.Instance.CopyToClipboard(card.AsPlainText(), true);
			}
		}

		/// <summary>
		/// Send command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSendCardCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			XCard card = GetSelectedCard();
			if (card != null)
			{
				try
				{
					// Each part goes through Uri.EscapeDataString, so a title such as "A&B"
					// becomes "A%26B" and cannot end the subject early. The newline after each
					// field becomes "%0A" in the body.
					var sb = new StringBuilder("mailto:?subject=");
					sb.Append(Uri.EscapeDataString(card.Title)).Append("&body=");

					foreach (XField field in card.Fields)
					{
						// Only fields that have a value appear in the body, one "Name: Value" line
						// each. Notes come last, under the localized notes heading.
						if (field.HasValue)
						{
							sb.Append(Uri.EscapeDataString($"{field.Name}: {field.Value}\n"));
						}
					}
					if (card.HasNotes)
					{
						sb.Append(Uri.EscapeDataString($"\n{StringModel.GetString("notes_title")}\n{card.Notes}"));
					}

					MiscUtils.OpenUrl(sb.ToString());
				}
				catch (Exception ex)
				{
					// Any failure while building or opening the mailto URL is logged instead of
					// being shown to the user.
					D.Error(ex);
				}
			}
		}

		/// <summary>
		/// Print command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPrintCardCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			XCard card = GetSelectedCard();
			if (card != null)
			{
				PrintDialog dlg = new PrintDialog();
				bool? result = dlg.ShowDialog();
				// The document is built and printed only when the user confirms the print dialog.
				// A cancel prints nothing.
				if (result == true)
				{
					// Document
					FlowDocument d = new FlowDocument();
					// Left padding is 60 and top padding is 80, in device-independent units, with
					// no right or bottom padding.
					d.PagePadding = new Thickness(60, 80, 0, 0);

					// Title
					Paragraph p = new Paragraph();
					p.Inlines.Add(card.Title);
					// The title is the paragraph's only inline at this point, so ElementAt(0) is
					// that title run, which is made bold.
					p.Inlines.ElementAt(0).FontWeight = FontWeights.Bold;
					d.Blocks.Add(p);

					// Text
					var sb = new StringBuilder();
					foreach (XField field in card.Fields)
					{
						if (field.HasValue)
						{
							sb.Append(string.Format("{0}: {1}\n", field.Name, field.Value));
						}
					}
					p = new Paragraph();
					p.Inlines.Add(sb.ToString());
					d.Blocks.Add(p);

					// Notes
					if (card.HasNotes)
					{
						p = new Paragraph();
						p.Inlines.Add(card.Notes);
						d.Blocks.Add(p);
					}

					// Images
					foreach (XImage image in card.Images)
					{
						var img = new Image()
						{
							Source = ImageUtils.ByteArrayToBitmap(image.Data),
						};
						var con = new BlockUIContainer(img);
						d.Blocks.Add(con);
					}

					dlg.PrintDocument(((IDocumentPaginatorSource)d).DocumentPaginator, "TallaTec");
				}
			}
		}

		private void OnExportCardCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			Window window = Window.GetWindow(this);
			// Exports every selected card, with the containing window as dialog owner.
			ExportUtils.ExportCards(window, GetSelectedCards(), "cards");
		}

		private void OnDeleteCardCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			List<XCard> cards = GetSelectedCards();
			// The prompt depends on both the count and the view. For example, one selected card in
			// the trash view gets "delete_card_permanently_query", while several in the templates
			// view get "delete_selected_templates_query".
			string query = (cards.Count == 1) ? CurrentStrategy.DeleteCardQuery : CurrentStrategy.DeleteCardsQuery;

			if (CustomMessageBox.ShowOKCancel(query, "TallaTec", StringModel.GetString("delete_command"), StringModel.GetString("cancel_button"), MessageBoxImage.Exclamation) == MessageBoxResult.OK)
			{
				// The wait cursor covers only the model call, after the user has confirmed.
				Mouse.OverrideCursor = Cursors.Wait;
				CardListModel.Instance.DeleteCards(cards);
				Mouse.OverrideCursor = null;
			}
		}

		private void OnDuplicateCardCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			Mouse.OverrideCursor = Cursors.Wait;
			List<XCard> cards = GetSelectedCards();
			// Duplicates go to the database of the data source that is current at the time of the
			// call.
			CardListModel.Instance.DuplicateCards(cards, DataSourceFactory.GetCurrentSource().DatabaseName);
			Mouse.OverrideCursor = null;
		}

		private void OnArchiveCardCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			List<XCard> cards = GetSelectedCards();
			string query = (cards.Count == 1) ? StringModel.GetString("archive_card_query") : StringModel.GetString("archive_selected_cards_query");

			if (MessageBox.Show(query, "TallaTec", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardListModel.Instance.ArchiveCards(cards);
				Mouse.OverrideCursor = null;
			}
		}

		private void OnUnarchiveCardCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			Mouse.OverrideCursor = Cursors.Wait;
			List<XCard> cards = GetSelectedCards();
			CardListModel.Instance.UnarchiveCards(cards);
			Mouse.OverrideCursor = null;
		}

		private void OnRestoreCardCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			Mouse.OverrideCursor = Cursors.Wait;
			List<XCard> cards = GetSelectedCards();
			CardListModel.Instance.RestoreCards(cards);
			Mouse.OverrideCursor = null;
		}

		private void OnSaveAsTemplateCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			// CanSaveAsTemplate has already required a selected card of type "card", so card is
			// not null here.
			XCard card = GetSelectedCard();

			var dlg = new EditTextDialog()
			{
				Prompt = StringModel.GetString("title_prompt"),

				Owner = Window.GetWindow(this),
				Title = StringModel.GetString("save_as_template_title"),
			};

			// Show dialog and act on result
			var result = dlg.ShowDialog();
			if (result == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				// The model's return value is compared with 0, and only a non-zero value counts as
				// success and shows the confirmation.
				bool templateAdded = CardListModel.Instance.SaveCardAsTemplate(card, dlg.Text) != 0;
				Mouse.OverrideCursor = null;
				if (templateAdded)
				{
					MessageBox.Show(StringModel.GetString("template_saved_message"), "TallaTec", MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
		}

		private void OnSetLabelsCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			List<XCard> cards = GetSelectedCards();

			// The dialog starts from the selected cards. On OK it reports separately which labels
			// to add and which to remove, and both sets are applied to all the cards in one call.
			var dlg = new SetLabelsDialog(cards.AsEnumerable())
			{
				Owner = Window.GetWindow(this),
			};

			// Show dialog and act on result
			var result = dlg.ShowDialog();
			if (result == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardListModel.Instance.SetCardsLabels(cards, dlg.GetLabelsToSet(), dlg.GetLabelsToRemove());
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Reset search
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnResetSearchCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			// Null and "" are treated alike by the setter and by CanResetSearch, so the command
			// disables itself once it has run.
			SearchBoxText = null;
		}

		/// <summary>
		/// Search
		/// </summary>
		public void OnSearchCommand()
		{
			D.Func();

			// Selecting all the text lets the next keystroke replace the old query instead of
			// adding to it.
			_searchBox.SelectAll();
			Keyboard.Focus(_searchBox);
		}

		private void OnSelectColorCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			List<XCard> cards = GetSelectedCards();

			// The dialog starts from the first selected card's symbol and color. CanSelectColor
			// requires a selection, so cards[0] exists. Only the chosen color is applied to every
			// selected card.
			var dlg = new SelectColorDialog()
			{
				Symbol = cards[0].Symbol,
				Color = cards[0].Color,

				Owner = Window.GetWindow(this),
			};

			// Show dialog and act on result
			var result = dlg.ShowDialog();
			if (result == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardListModel.Instance.SetCardsColor(cards, dlg.Color);
				Mouse.OverrideCursor = null;
			}
		}

		private void OnUseWebsiteIconCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			Mouse.OverrideCursor = Cursors.Wait;
			List<XCard> cards = GetSelectedCards();
			CardListModel.Instance.SetCardsUseWebsiteIcon(cards);
			Mouse.OverrideCursor = null;
		}

		private void OnSelectSymbolCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			List<XCard> cards = GetSelectedCards();

			// As with color, the first card's symbol and color seed the dialog, and only the
			// chosen symbol is applied to all selected cards.
			var dlg = new SelectSymbolDialog(cards[0].Symbol, cards[0].Color)
			{
				Owner = Window.GetWindow(this),
			};

			// Show dialog and act on result
			var result = dlg.ShowDialog();
			if (result == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardListModel.Instance.SetCardsSymbol(cards, dlg.Symbol);
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Use custom icon
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnUseCustomIconCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			// The icon is chosen before the wait cursor is shown. A null result means no icon was
			// picked, and nothing changes.
			var iconData = CustomIconUtils.SelectCustomIcon();
			if (iconData != null)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				List<XCard> cards = GetSelectedCards();
				CardListModel.Instance.SetCardsCustomIcon(cards, iconData);
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Merge cards
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMergeCardsCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			// Merge runs only after confirmation. CanMergeCards keeps it disabled until at least
			// two cards are selected.
			if (MessageBox.Show(StringModel.GetString("merge_selected_cards_query"), "TallaTec", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				List<XCard> cards = GetSelectedCards();
				CardListModel.Instance.MergeCards(cards);
				Mouse.OverrideCursor = null;
			}
		}

		// CanExecute set

		/// <summary>
		/// CanExecute for merge cards command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CanMergeCards(object sender, CanExecuteRoutedEventArgs e)
		{
			// The CanExecute handlers only ever set true. CanExecute starts out false, so leaving
			// it unset keeps the command disabled.
			if (_cardListBox.SelectedItems.Count > 1)
			{
				e.CanExecute = true;
			}
		}

		/// <summary>
		/// CanExecute for export card command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CanExportCard(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards())
			{
				e.CanExecute = true;
			}
		}

		/// <summary>
		/// CanExecute for copy as text command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CanCopyAsText(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards())
			{
				e.CanExecute = true;
			}
		}

		/// <summary>
		/// CanExecute for send card command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CanSendCard(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards())
			{
				e.CanExecute = true;
			}
		}

		private void CanPrintCard(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards())
			{
				e.CanExecute = true;
			}
		}

		private void CanUseWebsiteIcon(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled when the view allows it and at least one selected card has a website. The
			// loop stops at the first match.
			if (CurrentStrategy.CanUseWebsiteIcon)
			{
				foreach (XCard card in GetSelectedCards())
				{
					if (!string.IsNullOrEmpty(card.Website))
					{
				        e.CanExecute = true;
                        break;
                    }
				}
			}
		}

		private void CanSelectColor(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards() && CurrentStrategy.CanModifyCard)
			{
                e.CanExecute = true;
			}
		}

		private void CanSelectSymbol(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards() && CurrentStrategy.CanModifyCard)
			{
                e.CanExecute = true;
			}
		}

		private void CanUseCustomIcon(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards() && CurrentStrategy.CanModifyCard)
			{
                e.CanExecute = true;
			}
		}

		/// <summary>
		/// CanExecute for delete card command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CanDeleteCard(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards())
			{
				e.CanExecute = true;
			}
		}

		private void CanDuplicateCard(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards() && CurrentStrategy.CanDuplicateCard)
			{
                e.CanExecute = true;
			}
		}

		private void CanArchiveCard(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards() && CurrentStrategy.CanArchiveCard)
			{
                e.CanExecute = true;
			}
		}

		private void CanUnarchiveCard(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards() && CurrentStrategy.CanUnarchiveCard)
			{
                e.CanExecute = true;
			}
		}

		private void CanRestoreCard(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards() && CurrentStrategy.CanRestoreCard)
			{
                e.CanExecute = true;
			}
		}

		private void CanSaveAsTemplate(object sender, CanExecuteRoutedEventArgs e)
		{
			// Uses the single SelectedItem, not the whole selection. Only items of type "card"
			// qualify, so a template cannot be saved as a template again.
			XCard card = GetSelectedCard();

			if (
                (card != null && card.Type == "card") &&
                CurrentStrategy.CanSaveAsTemplate)
            {
                e.CanExecute = true;
			}
		}

		private void CanSetLabels(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelectedCards() && CurrentStrategy.CanSetLabels)
			{
				// Even with a selection and a view that allows labels, the command stays disabled
				// when the current data source has no labels to assign.
				e.CanExecute = DataSourceFactory.GetCurrentSource().Model.Labels.Count() != 0;
			}
		}

		/// <summary>
		/// CanExecute for reset search
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CanResetSearch(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !String.IsNullOrEmpty(SearchBoxText);
		}

		/// <summary>
		/// Event handler for one-time click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnOneTimePasswordClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			// Each one-time password button carries its card in Tag. Other senders or tags are
			// ignored.
			if (sender is Button)
			{
				var button = (Button)sender;
				if (button.Tag is XCard)
				{
					XCard card = (XCard)button.Tag;

					// The card's stored one-time password value is turned into a secret key, and
					// the current passcode derived from that key is copied.
					OneTimePasswordModel.SecretKey key = OneTimePasswordModel.Instance.GetSecretKey(card.OneTimePassword);
					string passcode = OneTimePasswordModel.Instance.GetPasscode(key);
					CopyToClipboard(passcode);
				}
			}
		}

		private void CopyToClipboard(string text)
		{
			D.Func();

			// An empty or null text copies nothing and shows no toast.
			if (!String.IsNullOrEmpty(text))
			{
				ClipboardModel.Instance.CopyToClipboard(text, true);

				// Get the animation defined in XAML, use it as a trigger
				Storyboard storyboard = (Storyboard)FindResource("ToastAnimationStoryboard");
				storyboard.Begin(_clipboardToast);
			}
		}

		/// <summary>
		/// Event handler for star click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnStarClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			if (sender is ToggleButton)
			{
				var button = (ToggleButton)sender;
				if (button.Tag is XCard)
				{
					XCard card = (XCard)button.Tag;
					// The clicked card becomes the current card first, so the star toggle also
					// selects it. The new star state is the inverse of the card's current HasStar.
					CardListModel.Instance.SetCurrentCardId(card.Id);
					CardListModel.Instance.SetCardStar(card.Id, !card.HasStar);
				}
			}
		}

		/// <summary>
		/// User selected a card
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			D.Func();

			if (sender is ListBoxItem)
			{
				var listBoxItem = sender as ListBoxItem;
				// The container's DataContext is the card it shows. This runs on the preview pass,
				// before the list box handles the click.
				var card = listBoxItem.DataContext as XCard;
				if (card != null)
				{
					AddRecentCard(card);
				}
			}
		}

		/// <summary>
		/// Event handler for double click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			D.Func();

			// Edit card
			if (CurrentStrategy.CanModifyCard)
			{
				Ui.MainWindow.Instance.OnEditCardCommand(this, null);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Event handler for key down
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Return opens the editor under the same rule as a double-click.
			if (e.Key == Key.Return && CurrentStrategy.CanModifyCard)
			{
				// Edit card
				Ui.MainWindow.Instance.OnEditCardCommand(this, null);
				e.Handled = true;
			}
		}

		// Update card list from model
		void Update()
		{
			D.Func();

			_isUpdating = true;

			// Replaces the whole list with the model's current list, then reselects by id. If the
			// current id is not in the new list, Find gives null and the selection is cleared.
			Cards = CardListModel.Instance.Cards;

			SelectedCard = Cards.Find((XCard card) => { return card.Id == CardListModel.Instance.CurrentCardId; });

			// Reset only after the selection assignment, whose setter checks this flag.
			_isUpdating = false;
		}

		void OnCardListDataUpdated()
		{
			D.Func();

			// Focus is read before Update, because replacing the items can move focus away from
			// the list box.
			bool hasFocus = _cardListBox.IsFocused;

			Update();

			if (hasFocus)
			{
				_cardListBox.Focus();
			}
		}

		void OnCardListCurrentCardUpdated()
		{
			D.Func();

			// Unlike Update, this does not set _isUpdating, so the setter passes the found card's
			// id back to the model, or 0 when the current id is not in Cards.
			SelectedCard = Cards.Find((XCard card) => { return card.Id == CardListModel.Instance.CurrentCardId; });
		}

		void OnSearchQueryUpdated()
		{
			// Only re-raises the notification. The value itself is read from CardListModel.
			NotifyPropertyChanged(SERACH_QUERY_PROPERTY);
		}

		void OnLabelListCurrentLabelUpdated()
		{
			D.Func();

			// With search-all enabled, moving to any label other than SHOW_ALL clears the search,
			// so a search-all query does not stay applied to a single label.
			if (
                Properties.Settings.Default.SearchAllCards &&
                LabelListModel.Instance.CurrentLabelId != LabelListModel.SHOW_ALL)
			{
				CancelSearch();
			}
		}

		private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
		{
			// Fix keyboard focus
			if (_cardListBox.IsFocused)
			{
				FocusSelectedItem();
			}
		}

		private void FocusSelectedItem()
		{
			if (_cardListBox != null && SelectedCard != null)
			{
				// ContainerFromItem returns null while the item's container has not been
				// generated, for example when it is scrolled out of view. In that case nothing is
				// focused, and the status-changed handler tries again later.
				var selectedListBoxItem = (ListBoxItem)_cardListBox.ItemContainerGenerator.ContainerFromItem(SelectedCard);
				if (selectedListBoxItem != null && !selectedListBoxItem.IsFocused)
				{
					selectedListBoxItem.Focus();
				}
			}
		}

		private void ShowSelectedItem()
		{
			if (_cardListBox != null && SelectedCard != null)
			{
				// Scrolling also makes the list box generate the item's container, which lets a
				// later FocusSelectedItem call find it.
				_cardListBox.ScrollIntoView(SelectedCard);
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			// The handler is read and checked for null before being called, so setting a property
			// with no subscribers does nothing.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		// Strategy
		interface IStrategy
		{
			/// <summary>
			/// Per-view rules read by the CanExecute handlers, by double-click and by Return. The
			/// two strings are the delete prompts for one card and for several cards.
			/// </summary>
			bool CanModifyCard { get; }
			bool CanDuplicateCard { get; }
			bool CanRestoreCard { get; }
			bool CanArchiveCard { get; }
			bool CanUnarchiveCard { get; }
			bool CanSetLabels { get; }
			bool CanUseWebsiteIcon { get; }
			bool CanSaveAsTemplate { get; }

			string DeleteCardQuery { get; }
			string DeleteCardsQuery { get; }
		}

		/// <summary>
		/// Used for every label id other than the trash, archive and templates views, including
		/// SHOW_ALL and ordinary labels.
		/// </summary>
		private class CommonStrategy: IStrategy
		{
			public bool CanModifyCard { get { return true; } }
			public bool CanDuplicateCard { get { return true; } }
			public bool CanRestoreCard { get { return false; } }
			public bool CanArchiveCard { get { return true; } }
			public bool CanUnarchiveCard { get { return false; } }
			public bool CanSaveAsTemplate { get { return true; } }
			public bool CanSetLabels { get { return true; } }
			public bool CanUseWebsiteIcon { get { return true; } }
			public string DeleteCardQuery { get { return StringModel.GetString("delete_card_query"); } }
			public string DeleteCardsQuery { get { return StringModel.GetString("delete_selected_cards_query"); } }
		}

		/// <summary>
		/// Matches the common rules, except that archiving is replaced by unarchiving.
		/// </summary>
		private class ArchivedStrategy: IStrategy
		{
			public bool CanModifyCard { get { return true; } }
			public bool CanDuplicateCard { get { return true; } }
			public bool CanRestoreCard { get { return false; } }
			public bool CanArchiveCard { get { return false; } }
			public bool CanUnarchiveCard { get { return true; } }
			public bool CanSaveAsTemplate { get { return true; } }
			public bool CanSetLabels { get { return true; } }
			public bool CanUseWebsiteIcon { get { return true; } }
			public string DeleteCardQuery { get { return StringModel.GetString("delete_card_query"); } }
			public string DeleteCardsQuery { get { return StringModel.GetString("delete_selected_cards_query"); } }
		}

		/// <summary>
		/// Templates cannot be archived, unarchived, saved as templates or given website icons.
		/// Their delete prompts refer to templates.
		/// </summary>
		private class TemplatesStrategy: IStrategy
		{
			public bool CanModifyCard { get { return true; } }
			public bool CanDuplicateCard { get { return true; } }
			public bool CanRestoreCard { get { return false; } }
			public bool CanArchiveCard { get { return false; } }
			public bool CanUnarchiveCard { get { return false; } }
			public bool CanSaveAsTemplate { get { return false; } }
			public bool CanSetLabels { get { return true; } }
			public bool CanUseWebsiteIcon { get { return false; } }
			public string DeleteCardQuery { get { return StringModel.GetString("delete_template_query"); } }
			public string DeleteCardsQuery { get { return StringModel.GetString("delete_selected_templates_query"); } }
		}

		/// <summary>
		/// Cards in the trash can only be restored or deleted. Editing, duplicating, labeling and
		/// icon changes are all disabled, and the delete prompts warn of permanent deletion.
		/// </summary>
		private class TrashStrategy: IStrategy
		{
			public bool CanModifyCard { get { return false; } }
			public bool CanDuplicateCard { get { return false; } }
			public bool CanRestoreCard { get { return true; } }
			public bool CanArchiveCard { get { return true; } }
			public bool CanUnarchiveCard { get { return false; } }
			public bool CanSaveAsTemplate { get { return false; } }
			public bool CanSetLabels { get { return false; } }
			public bool CanUseWebsiteIcon { get { return false; } }
			public string DeleteCardQuery { get { return StringModel.GetString("delete_card_permanently_query"); } }
			public string DeleteCardsQuery { get { return StringModel.GetString("delete_selected_cards_permanently_query"); } }
		}

		private IStrategy CurrentStrategy
		{
			get
			{
				// Checked again on every access, so command states follow the label as soon as it
				// changes. For example, SHOW_TRASH gives the trash rules and any other id falls
				// through to the common rules.
				int labelId = LabelListModel.Instance.CurrentLabelId;
				if (labelId == LabelListModel.SHOW_TRASH)
				{
					return _trashStrategy;
				}
				else if (labelId == LabelListModel.SHOW_ARCHIVED)
				{
					return _archivedStrategy;
				}
				else if (labelId == LabelListModel.SHOW_TEMPLATES)
				{
					return _templatesStrategy;
				}
				else
				{
					return _commonStrategy;
				}
			}
		}
	}
}
