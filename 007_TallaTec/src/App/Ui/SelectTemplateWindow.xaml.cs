using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using TallaTec.Properties;

// ReSharper disable RedundantMemberAccessQualifier

// ReSharper disable once CheckNamespace
namespace App.Ui
{
	/// <summary>
	/// Interaction logic for SelectTemplateWindow.xaml
	/// </summary>
	public sealed partial class SelectTemplateWindow : Window, INotifyPropertyChanged, IComparer<Card>
	{
		private List<TemplateItem> templates;

		/// <inheritdoc />
		public SelectTemplateWindow()
		{
			Log.Enter();

			InitializeComponent();
			DataContext = this;
			TemplateId = 0;

			LoadTemplates();
		}

		#region properties

		public List<TemplateItem> Templates
		{
			get => templates;
			private set
			{
				if (templates != value)
				{
					templates = value;
					OnPropertyChanged(nameof(Templates));
				}
			}
		}

		public TemplateItem SelectedTemplate { get; set; }

		public int TemplateId { get; private set; }

		#endregion

		#region PropertyChanged

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		///<inheritdoc />
		protected override void OnSourceInitialized(EventArgs e)
		{
			Log.Enter();
			base.OnSourceInitialized(e);

			WindowHelper.SetIcon(this);
			WindowPlacement.Set(this, Settings.Default.SelectTemplateDialogPlacement);
		}

		///<inheritdoc />
		private void Window_Activated(object sender, EventArgs e)
		{
			Log.Enter();
		}

		/// <summary>
		/// Loads all template cards sorted by usage.
		/// </summary>
		private void LoadTemplates()
		{
			Log.Enter();

			var cards = new CardQuery(AccountRepository.GetCards(-2), this);

			// fill in
			var ts = new List<TemplateItem>();
			foreach (var card in cards)
			{
				ts.Add(new TemplateItem
					   {
						   Card = card
					   });
			}
			Templates = ts;
			if (Templates.Count != 0)
				SelectedTemplate = Templates[0];
		}

		/// <summary>
		/// Invoked when template selected and user accepted selection
		/// </summary>
		private void AcceptSelection()
		{
			Log.Enter();

			if (SelectedTemplate != null)
			{
				TemplateId = SelectedTemplate.Card.Id;
				TrackUsage(SelectedTemplate.Card);
				DialogResult = true;
			}
		}

		private void TrackUsage(Card card)
		{
			Log.Enter();

			if (card != null)
			{
				UsageTracker.GetInstance().Track(card.Id, 1, 5);
			}
		}

		///<inheritdoc />
		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			Log.Enter();

			AcceptSelection();
		}

		///<inheritdoc />
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
            DialogResult = false;
		}

		///<inheritdoc />
		private void ReloadTemplates_Click(object sender, RoutedEventArgs e)
		{
			Log.Enter();

			if (MessageBoxHelper.ShowConfirmation(
					Localizer.Translate("Do you want to reload all card templates from TallaTec initial set ?"),
					"TallaTec",
					Localizer.Translate("You will loose changes you have made to templates"),
					Localizer.Translate("Yes, reload all templates"),
					MessageBoxImage.Question)
				== MessageBoxResult.OK)
			{
				DatabaseManager.GetInstance().ReloadTemplates();
				LoadTemplates();
			}
		}

		///<inheritdoc />
		private void TemplateList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Log.Enter();

			AcceptSelection();
		}

		///<inheritdoc />
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			Log.Enter();

			Settings.Default.SelectTemplateDialogPlacement = WindowPlacement.Get(this);
		}

		private void OnPropertyChanged(string s)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(s));
		}

		/// <summary>
		/// Sorts by usage (most used first), unused templates by title
		/// </summary>
		/// <param name="a">First card</param>
		/// <param name="b">Second card</param>
		/// <returns>Compare result</returns>
		public int Compare(Card a, Card b)
		{
			var a1 = UsageTracker.GetInstance().GetRank(a.Id, 1);
			var b1 = UsageTracker.GetInstance().GetRank(b.Id, 1);

			if (b1 == -1 && a1 == -1)
			{
				// Compare string titles to maintain preferred title's order in a-z fashion
				return a.Title.CompareTo(b.Title);
			}

			// Compare numeric title' weights to prefer frequently used templates
			return b1.CompareTo(a1);
		}

		public sealed class TemplateItem
		{
			public Card Card { get; set; }
		}
	}
}
