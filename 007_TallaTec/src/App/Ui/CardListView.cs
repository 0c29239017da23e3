using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

#pragma warning disable CS1591

namespace App.Ui
{
	public sealed partial class CardListView : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		private bool isRefreshing;

		private DispatcherTimer searchTimer;

		private string searchBoxText;

		private List<Card> cards;

		private Card selectedCard;

		internal TextBox SearchBox;

		internal ListBox CardList;

		internal Grid ContentGrid;

		private bool contentLoaded;

		private static DefaultCardRules defaultRules = new DefaultCardRules();

		private static TrashCardRules trashRules = new TrashCardRules();

		private static ArchiveCardRules archiveRules = new ArchiveCardRules();

		private static LabelCardRules labelRules = new LabelCardRules();

		public event PropertyChangedEventHandler PropertyChanged;

		public string SearchBoxText
		{
			get
			{
				return searchBoxText;
			}
			set
			{
				if (searchBoxText != value)
				{
					if (string.IsNullOrEmpty(searchBoxText) && !string.IsNullOrEmpty(value) && TallaTec.Properties.Settings.Default.GlobalSearch && DatabaseManager.bwa().eqc() != -1 && DatabaseManager.bwa().eqc() != -2 && DatabaseManager.bwa().eqc() != -12 && DatabaseManager.bwa().eqc() != -3)
					{
						DatabaseManager.bwa().bwb(-1);
					}
					searchBoxText = value;
					OnPropertyChanged(StringTable.ano(-30526082));
				}
				RestartSearchTimer();
			}
		}

		public string SearchQuery => CardService.caf().SearchQuery;

		public List<Card> Cards
		{
			get
			{
				return cards;
			}
			private set
			{
				if (cards != value)
				{
					cards = value;
					OnPropertyChanged(StringTable.ano(-30526126));
				}
			}
		}

		public Card SelectedCard
		{
			get
			{
				return selectedCard;
			}
			set
			{
				if (selectedCard != value)
				{
					selectedCard = value;
					OnPropertyChanged(StringTable.ano(-30526114));
					FocusSelectedItem();
				}
				if (!isRefreshing)
				{
					CardService.caf().cag(oq.brm((oq)value));
				}
				ScrollToSelectedItem();
			}
		}

		public CardListView()
		{
			Log.aty();
			InitializeComponent();
			searchTimer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
			searchTimer.Tick += OnSearchTimerTick;
			searchBoxText = CardService.caf().SearchQuery;
			base.DataContext = this;
			LoadCards();
		}

		private ICardCommandRules CurrentRules()
		{
			int num = DatabaseManager.bwa().eqc();
			if (num == -3)
			{
				return labelRules;
			}
			if (num == -12)
			{
				return trashRules;
			}
			if (num == -2)
			{
				return archiveRules;
			}
			return defaultRules;
		}

		private void TrackCardUsage(Card card)
		{
			Log.aty();
			if (DatabaseManager.bwa().eqc() != -11 && card != null && !card.bgw() && !card.IsDeleted && !card.bgx())
			{
				UsageTracker.aod().aod(card.Id, 0, 15);
			}
		}

		public void ResetSearchBox()
		{
			Log.aty();
			SearchBoxText = string.Empty;
		}

		private void RestartSearchTimer()
		{
			if (searchTimer.IsEnabled)
			{
				searchTimer.Stop();
			}
			searchTimer.Interval = TimeSpan.FromMilliseconds(150.0);
			searchTimer.Start();
		}

		private void OnSearchTimerTick(object sender, EventArgs e)
		{
			Log.aty();
			if (searchTimer.IsEnabled)
			{
				searchTimer.Stop();
			}
			CardService.caf().caf(searchBoxText);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Log.aty();
			Keyboard.Focus(SearchBox);
			CardService.caf().caf(new Action(OnCardsChanged));
			CardService.caf().cah(new Action(OnSelectionChanged));
			CardService.caf().caj(new Action(OnSearchQueryChanged));
			DatabaseManager.bwa().bwc(new Action(OnDatabaseFilterChanged));
			CardList.ItemContainerGenerator.StatusChanged += OnItemContainerStatusChanged;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Log.aty();
			CardService.caf().cag(new Action(OnCardsChanged));
			CardService.caf().cai(new Action(OnSelectionChanged));
			CardService.caf().cak(new Action(OnSearchQueryChanged));
			DatabaseManager.bwa().bwd(new Action(OnDatabaseFilterChanged));
			CardList.ItemContainerGenerator.StatusChanged -= OnItemContainerStatusChanged;
		}

		public bool HasSelection()
		{
			return CardList.SelectedItems.Count != 0;
		}

		private List<Card> GetSelectedCards()
		{
			List<Card> list = new List<Card>();
			foreach (Card selectedItem in CardList.SelectedItems)
			{
				list.Add(selectedItem);
			}
			return list;
		}

		private Card GetSelectedCard()
		{
			if (!(CardList.SelectedItem is Card))
			{
				return null;
			}
			return (Card)CardList.SelectedItem;
		}

		private void OnCopyExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			Card card = GetSelectedCard();
			if (card != null)
			{
				ClipboardService.cmd().cmd(card.end(), true);
			}
		}

		private void OnOpenWebFormExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			Card card = GetSelectedCard();
			if (card == null)
			{
				return;
			}
			try
			{
				StringBuilder stringBuilder = new StringBuilder(StringTable.ano(-30525773));
				stringBuilder.Append(Uri.EscapeDataString(card.Title)).Append(StringTable.ano(-30525816));
				foreach (CardField field in card.Fields)
				{
					if (field.HasValue)
					{
						stringBuilder.Append(Uri.EscapeDataString(string.Format(StringTable.ano(-30525801), field.Name, field.Value)));
					}
				}
				if (card.l1lilliIililI)
				{
					stringBuilder.Append(Uri.EscapeDataString(string.Format(StringTable.ano(-30525721), Localizer.btb(StringTable.ano(-30525708)), card.Notes)));
				}
				Browser.eqy(stringBuilder.ToString());
			}
			catch (Exception ex)
			{
				Log.atx(ex);
			}
		}

		private void OnPrintExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			Card card = GetSelectedCard();
			if (card != null)
			{
				PrintDialog printDialog = new PrintDialog();
				if (printDialog.ShowDialog() == true)
				{
					FlowDocument flowDocument = new FlowDocument();
					flowDocument.PagePadding = new Thickness(60.0, 80.0, 0.0, 0.0);
					Paragraph paragraph = new Paragraph();
					paragraph.Inlines.Add(card.Title);
					paragraph.Inlines.ElementAt(0).FontWeight = FontWeights.Bold;
					flowDocument.Blocks.Add(paragraph);
					StringBuilder stringBuilder = new StringBuilder();
					foreach (CardField field in card.Fields)
					{
						if (field.HasValue)
						{
							stringBuilder.Append(string.Format(StringTable.ano(-30525801), field.Name, field.Value));
						}
					}
					paragraph = new Paragraph();
					paragraph.Inlines.Add(stringBuilder.ToString());
					flowDocument.Blocks.Add(paragraph);
					if (card.l1lilliIililI)
					{
						paragraph = new Paragraph();
						paragraph.Inlines.Add(card.Notes);
						flowDocument.Blocks.Add(paragraph);
					}
					foreach (ImageItem image in card.Images)
					{
						BlockUIContainer item = new BlockUIContainer(new Image
						{
							Source = ImageProcessor.btp(image.Data)
						});
						flowDocument.Blocks.Add(item);
					}
					printDialog.PrintDocument(((IDocumentPaginatorSource)flowDocument).DocumentPaginator, StringTable.ano(-30529754));
				}
			}
		}

		private void OnShareExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			ShareDialogs.aqj(Window.GetWindow(this), GetSelectedCards(), StringTable.ano(-30525754));
		}

		private void OnDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			List<Card> list = GetSelectedCards();
			if (MessageBoxHelper.ajy((list.Count == 1) ? CurrentRules().__n2ac3a31121110c52f41d6a96() : CurrentRules().__nf3ccf910826d6f45fe7e9b7c(), StringTable.ano(-30529754), Localizer.btb(StringTable.ano(-30525742)), Localizer.btb(StringTable.ano(-30525911)), MessageBoxImage.Exclamation) == MessageBoxResult.OK)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardService.caf().caf((IEnumerable<Card>)list);
				Mouse.OverrideCursor = null;
			}
		}

		private void OnMoveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			Mouse.OverrideCursor = Cursors.Wait;
			List<Card> cards = GetSelectedCards();
			CardService.caf().cah((IEnumerable<Card>)cards);
			Mouse.OverrideCursor = null;
		}

		private void OnRemoveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			List<Card> list = GetSelectedCards();
			if (MessageBox.Show((list.Count == 1) ? Localizer.btb(StringTable.ano(-30525922)) : Localizer.btb(StringTable.ano(-30525891)), StringTable.ano(-30529754), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardService.caf().cag((IEnumerable<Card>)list);
				Mouse.OverrideCursor = null;
			}
		}

		private void OnMarkExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			Mouse.OverrideCursor = Cursors.Wait;
			List<Card> cards = GetSelectedCards();
			CardService.caf().caj((IEnumerable<Card>)cards);
			Mouse.OverrideCursor = null;
		}

		private void OnUnmarkExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			Mouse.OverrideCursor = Cursors.Wait;
			List<Card> cards = GetSelectedCards();
			CardService.caf().cai((IEnumerable<Card>)cards);
			Mouse.OverrideCursor = null;
		}

		private void OnPromptExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			Card selected = GetSelectedCard();
			InputDialog inputDialog = new InputDialog
			{
				Prompt = Localizer.btb(StringTable.ano(-30525831))
			};
			inputDialog.Owner = Window.GetWindow(this);
			inputDialog.Title = Localizer.btb(StringTable.ano(-30525878));
			if (inputDialog.ShowDialog() == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				bool hasResult = CardService.caf().caf(selected, inputDialog.Text) != 0;
				Mouse.OverrideCursor = null;
				if (hasResult)
				{
					MessageBox.Show(Localizer.btb(StringTable.ano(-30525527)), StringTable.ano(-30529754), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
		}

		private void OnLabelsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			List<Card> list = GetSelectedCards();
			LabelPickerWindow labelPicker = new LabelPickerWindow(list);
			labelPicker.Owner = Window.GetWindow(this);
			if (labelPicker.ShowDialog() == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardService.caf().caf((IEnumerable<Card>)list, labelPicker.eue(), labelPicker.dho());
				Mouse.OverrideCursor = null;
			}
		}

		private void OnClearSearchExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			SearchBoxText = null;
		}

		public void FocusSearchBox()
		{
			Log.aty();
			SearchBox.SelectAll();
			Keyboard.Focus(SearchBox);
		}

		private void OnColorExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			List<Card> list = GetSelectedCards();
			ColorPickerWindow colorPicker = new ColorPickerWindow
			{
				Symbol = list[0].Symbol,
				Color = list[0].Color
			};
			colorPicker.Owner = Window.GetWindow(this);
			if (colorPicker.ShowDialog() == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardService.caf().caf(list, colorPicker.Color);
				Mouse.OverrideCursor = null;
			}
		}

		private void OnOpenLinksExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			Mouse.OverrideCursor = Cursors.Wait;
			List<Card> cards = GetSelectedCards();
			CardService.caf().caf(cards);
			Mouse.OverrideCursor = null;
		}

		private void OnSymbolExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			List<Card> list = GetSelectedCards();
			SymbolPickerDialog symbolPicker = new SymbolPickerDialog(list[0].Symbol, list[0].Color);
			symbolPicker.Owner = Window.GetWindow(this);
			if (symbolPicker.ShowDialog() == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				CardService.caf().cag(list, symbolPicker.Symbol);
				Mouse.OverrideCursor = null;
			}
		}

		private void OnImageExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			byte[] image = FilePicker.afv();
			if (image != null)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				List<Card> list = GetSelectedCards();
				CardService.caf().caf(list, image);
				Mouse.OverrideCursor = null;
			}
		}

		private void OnMergeExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			if (MessageBox.Show(Localizer.btb(StringTable.ano(-30525564)), StringTable.ano(-30529754), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				List<Card> cards = GetSelectedCards();
				CardService.caf().eqr(cards);
				Mouse.OverrideCursor = null;
			}
		}

		private void CanExecuteMerge(object sender, CanExecuteRoutedEventArgs e)
		{
			if (CardList.SelectedItems.Count > 1)
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteShare(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteOpenWebForm(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteOpenLinks(object sender, CanExecuteRoutedEventArgs e)
		{
			if (CurrentRules().HasLinks())
			{
				foreach (Card item in GetSelectedCards())
				{
					if (!string.IsNullOrEmpty(item.emy()))
					{
						e.CanExecute = true;
						return;
					}
				}
			}
		}

		private void CanExecuteColor(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection() && CurrentRules().__n2ac3a31121110c52f41d6a96())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteSymbol(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection() && CurrentRules().__n2ac3a31121110c52f41d6a96())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteImage(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection() && CurrentRules().__n2ac3a31121110c52f41d6a96())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteMove(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection() && CurrentRules().__nf3ccf910826d6f45fe7e9b7c())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteRemove(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection() && CurrentRules().CanRemove())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteMark(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection() && CurrentRules().CanSetColor())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteUnmark(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection() && CurrentRules().CanClearColor())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecutePrompt(object sender, CanExecuteRoutedEventArgs e)
		{
			Card card = GetSelectedCard();
			if (card != null && card.Type == StringTable.ano(-30525465) && CurrentRules().CanPrompt())
			{
				e.CanExecute = true;
			}
		}

		private void CanExecuteLabels(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasSelection() && CurrentRules().CanAssignLabels())
			{
				e.CanExecute = AppHost.aan().Labels.Count() != 0;
			}
		}

		private void CanExecuteClearSearch(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !string.IsNullOrEmpty(SearchBoxText);
		}

		private void OnCopyButtonClick(object sender, RoutedEventArgs e)
		{
			Log.aty();
			if (sender is Button)
			{
				Button button = (Button)sender;
				if (button.Tag is Card)
				{
					Card card = (Card)button.Tag;
					Crypto.EncryptedValue encryptedValue = Crypto.bcu().bcu(card.enb());
					string text = Crypto.bcu().bcu(encryptedValue);
					CopyToClipboard(text);
				}
			}
		}

		private void CopyToClipboard(string text)
		{
			Log.aty();
			if (!string.IsNullOrEmpty(text))
			{
				ClipboardService.cmd().cmd(text, true);
				((Storyboard)FindResource(StringTable.ano(-30525456))).Begin(ContentGrid);
			}
		}

		private void OnStarClick(object sender, RoutedEventArgs e)
		{
			Log.aty();
			if (sender is ToggleButton)
			{
				ToggleButton toggleButton = (ToggleButton)sender;
				if (toggleButton.Tag is Card)
				{
					Card card = (Card)toggleButton.Tag;
					CardService.caf().cag(card.Id);
					CardService.caf().caf(card.Id, !card.HasStar);
				}
			}
		}

		private void OnItemPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			Log.aty();
			ListBoxItem listBoxItem = sender as ListBoxItem;
			if ((object)listBoxItem == null)
			{
				return;
			}
			Card dataContext = listBoxItem.DataContext as Card;
			if (dataContext != null)
			{
				TrackCardUsage(dataContext);
			}
		}

		private void OnItemDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Log.aty();
			if (CurrentRules().__n2ac3a31121110c52f41d6a96())
			{
				MainWindow.CurrentInstance().OnEditEntry(this, null);
				e.Handled = true;
			}
		}

		private void OnCardListKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return && CurrentRules().__n2ac3a31121110c52f41d6a96())
			{
				MainWindow.CurrentInstance().OnEditEntry(this, null);
				e.Handled = true;
			}
		}

		private void LoadCards()
		{
			Log.aty();
			isRefreshing = true;
			Cards = CardService.caf().Cards;
			SelectedCard = Cards.Find((Card card) => card.Id == CardService.caf().SelectedCardId);
			isRefreshing = false;
		}

		private void OnCardsChanged()
		{
			Log.aty();
			bool isFocused = CardList.IsFocused;
			LoadCards();
			if (isFocused)
			{
				CardList.Focus();
			}
		}

		private void OnSelectionChanged()
		{
			Log.aty();
			SelectedCard = Cards.Find((Card card) => card.Id == CardService.caf().SelectedCardId);
		}

		private void OnSearchQueryChanged()
		{
			OnPropertyChanged(StringTable.ano(-30525487));
		}

		private void OnDatabaseFilterChanged()
		{
			Log.aty();
			if (TallaTec.Properties.Settings.Default.GlobalSearch && DatabaseManager.bwa().eqc() != -1)
			{
				ResetSearchBox();
			}
		}

		private void OnItemContainerStatusChanged(object sender, EventArgs e)
		{
			if (CardList.IsFocused)
			{
				FocusSelectedItem();
			}
		}

		private void FocusSelectedItem()
		{
			if ((object)CardList != null && SelectedCard != null)
			{
				ListBoxItem listBoxItem = (ListBoxItem)CardList.ItemContainerGenerator.ContainerFromItem(SelectedCard);
				if ((object)listBoxItem != null && !listBoxItem.IsFocused)
				{
					listBoxItem.Focus();
				}
			}
		}

		private void ScrollToSelectedItem()
		{
			if ((object)CardList != null && SelectedCard != null)
			{
				CardList.ScrollIntoView(SelectedCard);
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.ano(-30525661), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateEventHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((CardListView)target).Loaded += OnLoaded;
				((CardListView)target).Unloaded += OnUnloaded;
				break;
			case 2:
				((CommandBinding)target).Executed += OnShareExecuted;
				((CommandBinding)target).CanExecute += CanExecuteShare;
				break;
			case 3:
				((CommandBinding)target).Executed += OnDeleteExecuted;
				((CommandBinding)target).CanExecute += CanExecuteDelete;
				break;
			case 4:
				((CommandBinding)target).Executed += OnMoveExecuted;
				((CommandBinding)target).CanExecute += CanExecuteMove;
				break;
			case 5:
				((CommandBinding)target).Executed += OnRemoveExecuted;
				((CommandBinding)target).CanExecute += CanExecuteRemove;
				break;
			case 6:
				((CommandBinding)target).Executed += OnMarkExecuted;
				((CommandBinding)target).CanExecute += CanExecuteMark;
				break;
			case 7:
				((CommandBinding)target).Executed += OnUnmarkExecuted;
				((CommandBinding)target).CanExecute += CanExecuteUnmark;
				break;
			case 8:
				((CommandBinding)target).Executed += OnPromptExecuted;
				((CommandBinding)target).CanExecute += CanExecutePrompt;
				break;
			case 9:
				((CommandBinding)target).Executed += OnLabelsExecuted;
				((CommandBinding)target).CanExecute += CanExecuteLabels;
				break;
			case 10:
				((CommandBinding)target).Executed += OnOpenLinksExecuted;
				((CommandBinding)target).CanExecute += CanExecuteOpenLinks;
				break;
			case 11:
				((CommandBinding)target).Executed += OnColorExecuted;
				((CommandBinding)target).CanExecute += CanExecuteColor;
				break;
			case 12:
				((CommandBinding)target).Executed += OnSymbolExecuted;
				((CommandBinding)target).CanExecute += CanExecuteSymbol;
				break;
			case 13:
				((CommandBinding)target).Executed += OnImageExecuted;
				((CommandBinding)target).CanExecute += CanExecuteImage;
				break;
			case 14:
				((CommandBinding)target).Executed += OnClearSearchExecuted;
				((CommandBinding)target).CanExecute += CanExecuteClearSearch;
				break;
			case 15:
				((CommandBinding)target).Executed += OnCopyExecuted;
				((CommandBinding)target).CanExecute += CanExecuteCopy;
				break;
			case 16:
				((CommandBinding)target).Executed += OnOpenWebFormExecuted;
				((CommandBinding)target).CanExecute += CanExecuteOpenWebForm;
				break;
			case 17:
				((CommandBinding)target).Executed += OnPrintExecuted;
				((CommandBinding)target).CanExecute += CanExecutePrint;
				break;
			case 18:
				((CommandBinding)target).Executed += OnMergeExecuted;
				((CommandBinding)target).CanExecute += CanExecuteMerge;
				break;
			case 19:
				SearchBox = (TextBox)target;
				break;
			case 20:
				CardList = (ListBox)target;
				CardList.KeyDown += OnCardListKeyDown;
				break;
			case 24:
				ContentGrid = (Grid)target;
				break;
			default:
				contentLoaded = true;
				break;
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		void IStyleConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			default:
				return;
			case 21:
			{
				EventSetter eventSetter = new EventSetter();
				eventSetter.Event = Control.MouseDoubleClickEvent;
				eventSetter.Handler = new MouseButtonEventHandler(OnItemDoubleClick);
				((Style)target).Setters.Add(eventSetter);
				eventSetter = new EventSetter();
				eventSetter.Event = UIElement.PreviewMouseDownEvent;
				eventSetter.Handler = new MouseButtonEventHandler(OnItemPreviewMouseDown);
				((Style)target).Setters.Add(eventSetter);
				break;
			}
			case 22:
				((Button)target).Click += OnCopyButtonClick;
				break;
			case 23:
				((ToggleButton)target).Click += OnStarClick;
				break;
			}
		}

		private sealed partial class TrashCardRules : ICardCommandRules
		{
		}

		private sealed partial class ArchiveCardRules : ICardCommandRules
		{
		}

		private sealed partial class DefaultCardRules : ICardCommandRules
		{
		}

		private sealed partial class LabelCardRules : ICardCommandRules
		{
		}

		private partial interface ICardCommandRules
		{
			bool CanClearColor();

			bool CanRemove();

			bool CanSetColor();

			bool CanAssignLabels();

			bool HasLinks();

			bool CanPrompt();
		}
	}
}
#pragma warning restore CS1591
