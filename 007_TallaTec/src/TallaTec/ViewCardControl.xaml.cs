/*
 * Shows the card held by ViewCardModel and sends every user action back to CardListModel or to a
 * dialog. Card is reloaded from the model at construction and on each DataUpdated. The derived
 * warning flags are refreshed whenever Card changes. The model subscriptions exist only while the
 * control is loaded. Star and autofill are bound one way, so their displayed state comes from the
 * stored card rather than from the click.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Ui;
using TallaTec.Ui.Models;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec
{
	public partial class ViewCardControl : UserControl, INotifyPropertyChanged
	{
		public ViewCardControl()
		{
			D.Func();

			InitializeComponent();
			
			DataContext = this;

			// Catches ClearHistoryEvent as it routes up from the ViewCardField elements inside
			// this control.
			AddHandler(ViewCardField.ClearHistoryEvent, new RoutedEventHandler(OnClearHistoryEvent));
			
			Update();
		}

		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			D.Func();

			ViewCardModel.Instance.DataUpdated += OnViewCardDataUpdated;
			// Paired with the removals in OnControlUnloaded, so a control out of the visual tree
			// gets no updates from the singletons.
			CardListModel.Instance.SearchQueryUpdated += OnSearchQueryUpdated;
		}

		private void OnControlUnloaded(object sender, RoutedEventArgs e)
		{
			D.Func();

			ViewCardModel.Instance.DataUpdated -= OnViewCardDataUpdated;
			CardListModel.Instance.SearchQueryUpdated -= OnSearchQueryUpdated;
		}

		private void OnSearchQueryUpdated()
		{
			// SearchQuery only forwards the model's value, so raising the name is enough for
			// bindings to read it again.
			NotifyPropertyChanged(SERACH_QUERY_PROPERTY);
		}

		private void Update()
		{
			D.Func();

			Card = ViewCardModel.Instance.Card;
		}

		private void OnViewCardDataUpdated()
		{
			D.Func();

			Update();
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnTitleMouseDown(object sender, MouseButtonEventArgs e)
		{
			D.Func();

			if (e.ChangedButton == MouseButton.Left)
				CopyToClipboard(Card.Title);
		}

		private void CopyToClipboard(string text)
		{
			D.Func();

			// A null or empty value copies nothing and shows no toast.
			if (!string.IsNullOrEmpty(text))
			{
				// Fades in the "Copied to clipboard" toast: fully visible for 1.5 s, then faded
				// out by 2 s.
				ClipboardModel.Instance.CopyToClipboard(text, true);

				((Storyboard) FindResource("ToastAnimationStoryboard")).Begin(_clipboardToast);
			}
		}

		private void OnStarClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			CardListModel.Instance.SetCardStar(Card.Id, !Card.HasStar);
		}
		
		private void OnAutofillClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			// Autofill is nullable: null becomes true, true becomes false, and false becomes true,
			// because the negation of null is null and ?? turns it into true.
			CardListModel.Instance.SetCardAutofill(Card.Id, !Card.Autofill ?? true);
		}
		
		private void OnCardIconClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			if (sender is Button button)
			{
				// A deleted card gets no icon menu, and the click is left unhandled.
				if (!Card.IsDeleted)
				{
					var menu = FindResource("CardIconContextMenu") as ContextMenu;
					// Placing the shared menu on this button lets its commands route up to this
					// control's CommandBindings.
					menu.PlacementTarget = button;
					menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
					menu.IsOpen = true;

					// Marks the click handled so it is not processed further up the tree.
					e.Handled = true;
				}
			}
		}

		private void OnClearHistoryEvent(object sender, RoutedEventArgs e)
		{
			D.Func();

			// The originating field supplies its Index, which selects which field's history is
			// cleared.
			if (e.OriginalSource is ViewCardField field)
				CardListModel.Instance.ClearFieldHistory(Card.Id, field.Index);
		}

		private void OnUseWebsiteIconCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			CardListModel.Instance.SetCardUseWebsiteIcon(Card.Id);
		}

		private void OnSelectSymbolCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			var dialog = new SelectSymbolDialog(Card.Symbol, Card.Color)
			{
				Owner = Window.GetWindow(this)
			};

			if (dialog.ShowDialog() == true)
				CardListModel.Instance.SetCardSymbol(Card.Id, dialog.Symbol);
		}

		private void OnSelectColorCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			var dialog = new SelectColorDialog{	Symbol = Card.Symbol,	Color = Card.Color };

			dialog.Owner = Window.GetWindow(this);

			if (dialog.ShowDialog() == true)
				CardListModel.Instance.SetCardColor(Card.Id, dialog.Color);
		}

		private void OnSetLabelsCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			// Built from a single card's label ids, so the dialog is two-state and the ticked
			// labels become the card's full label set.
			var dialog = new SetLabelsDialog(Card.LabelIds)
			{
				Owner = Window.GetWindow(this)
			};

			if (dialog.ShowDialog() == true)
				CardListModel.Instance.SetCardLabels(Card.Id, dialog.GetLabelsToSet());
		}

		private void OnUseCustomIconCommand(object sender, ExecutedRoutedEventArgs e)
		{
			D.Func();

			var bytes = CustomIconUtils.SelectCustomIcon();

			if (bytes != null)
				CardListModel.Instance.SetCardCustomIcon(Card.Id, bytes);
		}

		private void CanUseWebsiteIcon(object sender, CanExecuteRoutedEventArgs e)
		{
			// CanExecute starts false, so the menu item stays disabled when there is no card or it
			// has no website.
			if (Card != null && !string.IsNullOrEmpty(Card.Website))
				e.CanExecute = true;
		}

		private void CanSetLabels(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Card != null && !Card.IsDeleted)
				e.CanExecute = true;
		}

		public XCard Card
		{
			get => _card;

			// Raises the two warning flags as well, because they are computed from Card and have
			// no setters of their own.
			private set
			{
				_card = value;

				NotifyPropertyChanged(CARD_PROPERTY);
				NotifyPropertyChanged(HAS_SAME_PASSWORD_PROPERTY);
				NotifyPropertyChanged(HAS_COMPROMISED_PASSWORD_PROPERTY);
			}
		}

		/// <summary>
		/// Both flags are false while no card is loaded, which hides their warning buttons through
		/// the visibility converter.
		/// </summary>
		public bool HasSamePassword => Card != null && SamePasswordsModel.Instance.HasSamePassword(Card);

		public bool HasCompromisedPassword => Card != null && CompromisedPasswordsModel.Instance.HasCompromisedPassword(Card);
		
		public string SearchQuery => CardListModel.Instance.SearchQuery;
		
		private void OnCompromisedPasswordButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			
			MessageBox.Show(
				StringModel.GetString("compromised_password_message"),
				StringModel.GetString("warning_title"),
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
		}

		private void OnWeakPasswordButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			
			MessageBox.Show(
				StringModel.GetString("weak_password_message"),
				StringModel.GetString("warning_title"),
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
		}

		private void OnSamePasswordButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			// The domains are sorted and each one goes on its own line after a blank line below
			// the message, so two domains give message, empty line, first domain, second domain.
			var domains = new List<string>(SamePasswordsModel.Instance.GetDomains(Card));

			if (domains != null)
			{
				var message = StringModel.GetString("same_passwords_message") + "\n";
				
				domains.Sort();

				foreach (var domain in domains)
					message += "\n" + domain;
				
				MessageBox.Show(
					message,
					StringModel.GetString("warning_title"),
					MessageBoxButton.OK,
					MessageBoxImage.Warning);
			}
		}

		private void OnExpiringButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			
			// The day count follows the text after a space; for example, 5 gives the warning text
			// followed by " 5".
			MessageBox.Show(
				$"{StringModel.GetString("card_expiring_warning")} {Card.ExpiringInDays}",
				StringModel.GetString("warning_title"),
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
		}

		private void OnExpiredButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			
			MessageBox.Show(
				StringModel.GetString("card_expired_warning"),
				StringModel.GetString("warning_title"),
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
		}

		public const string CARD_PROPERTY = "Card";
		
		public const string HAS_SAME_PASSWORD_PROPERTY = "HasSamePassword";
		
		public const string HAS_COMPROMISED_PASSWORD_PROPERTY = "HasCompromisedPassword";
		
		public const string SERACH_QUERY_PROPERTY = "SearchQuery";

		private XCard _card;
	}
}
