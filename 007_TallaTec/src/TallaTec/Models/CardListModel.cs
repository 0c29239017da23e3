/*
 * Maintains a single shared list of cards and tracks which card is current. The list is filtered
 * by the current label and the search query, and it is rebuilt whenever the underlying model or
 * the current label changes. Card-editing methods run their Model.Instance calls inside a
 * Model.Transaction; the batch variants OR their per-card results, so they report true if at least
 * one card was affected. The constructor subscribes to model and label events. Both handlers and
 * SetSearchQuery go through UpdateCards, which replaces Cards, repairs CurrentCardId, then raises
 * DataUpdated and, if needed, CurrentCardUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TallaTec.Support;
using System.Security.Cryptography;

namespace TallaTec.Models
{
    public class CardListModel
    {  
        /// <summary>
        /// Backed by the Lazy field at the end of the class, so the constructor and its event
        /// subscriptions run once, on first read.
        /// </summary>
        public static CardListModel Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        /// <summary>
        /// Raised by UpdateCards after Cards has been replaced, always before any
        /// CurrentCardUpdated from the same rebuild.
        /// </summary>
        public event Action DataUpdated;
        /// <summary>
        /// Raised only when CurrentCardId moves to a different id, from SetCurrentCardId or from
        /// UpdateCards.
        /// </summary>
        public event Action CurrentCardUpdated;
        public event Action SearchQueryUpdated;

        /// <summary>
        /// Replaced with a new XCardList on each rebuild rather than edited in place.
        /// </summary>
        public XCardList Cards
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds 0 when there is no current card, for example after a rebuild that yields an empty
        /// list.
        /// </summary>
        public int CurrentCardId
        {
            get;
            private set;
        }

		/// <summary>
		/// Looked up in the current Cards on every read, so it reflects the latest rebuild instead
		/// of a cached card.
		/// </summary>
		public XCard CurrentCard
		{
			get
			{
				return Cards.Find(card => card.Id == CurrentCardId);
			}
		}

        public String SearchQuery
        {
            get;
            private set;
        }

        private CardListModel()
        {
        	D.Func();
            // SearchQuery is still null here, and the null third argument means no previous list
            // is supplied to narrow from.
            Cards = new XCardList(LabelListModel.Instance.CurrentLabel, SearchQuery, null);
            // The first card in the list becomes current, or 0 when the list is empty.
            CurrentCardId = Cards.Count != 0 ? Cards.ElementAt(0).Id : 0;
            // From here on, any model change or label change rebuilds the list through
            // UpdateCards.
            Model.Instance.DataUpdated += OnModelDataUpdated;
            LabelListModel.Instance.CurrentLabelUpdated += OnCurrentLabelUpdated;
        }

        /// <summary>
        /// The compound |= does not short-circuit, so DeleteCard runs for every card; results
        /// false, true, false give true. The lambda's result goes to ExecuteTransaction, whose
        /// return value is passed back.
        /// </summary>
        public bool DeleteCards(IEnumerable<XCard> cards)
        {
        	D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean isSomethingDeleted = false;
                foreach (XCard card in cards)
                {
                    isSomethingDeleted |= Model.Instance.DeleteCard(card.Id);
                }
                return isSomethingDeleted;
            }));
        }

		public bool ArchiveCards(IEnumerable<XCard> cards)
        {
        	D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean isSomethingArchived = false;
                foreach (XCard card in cards)
                {
                    isSomethingArchived |= Model.Instance.ArchiveCard(card.Id);
                }
                return isSomethingArchived;
            }));
        }

        /// <summary>
        /// DuplicateCard yields the new card's id, so any non-zero id counts as a successful
        /// duplicate.
        /// </summary>
        public bool DuplicateCards(IEnumerable<XCard> cards)
        {
        	D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean isSomethingDuplicated = false;
                foreach (XCard card in cards)
                {
                    isSomethingDuplicated |= Model.Instance.DuplicateCard(card.Id) != 0;
                }
                return isSomethingDuplicated;
            }));
        }

		public bool RestoreCards(IEnumerable<XCard> cards)
        {
        	D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean isSomethingRestored = false;
                foreach (XCard card in cards)
                {
                    isSomethingRestored |= Model.Instance.RestoreCard(card.Id);
                }
                return isSomethingRestored;
            }));
        }

		public bool UnarchiveCards(IEnumerable<XCard> cards)
        {
        	D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean isSomethingUnarchived = false;
                foreach (XCard card in cards)
                {
                    isSomethingUnarchived |= Model.Instance.UnarchiveCard(card.Id);
                }
                return isSomethingUnarchived;
            }));
        }      

        /// <summary>
        /// The lambda always reports true and writes the new id through the closure; cardId stays 0
        /// unless the lambda runs.
        /// </summary>
        public int SaveCardAsTemplate(XCard card, String title)
        {
            D.Func();
            int cardId = 0;
            Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                cardId = Model.Instance.SaveCardAsTemplate(card, title);
                return true;
            }));
            return cardId;
        }

        public bool SetCardStar(int cardId, bool hasStar)
        {
        	D.Func(cardId, hasStar);
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                return Model.Instance.SetCardStar(cardId, hasStar);
            }));
        }

        /// <summary>
        /// For each card, labelsToSet are added without creating duplicates, then labelsToRemove
        /// are removed. An id present in both lists therefore ends up removed. Example: labels
        /// [1,2] with set [3] and remove [2] become [1,3].
        /// </summary>
        public bool SetCardsLabels(IEnumerable<XCard> cards, IEnumerable<int> labelsToSet, IEnumerable<int> labelsToRemove)
        {
        	D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean result = false;
                foreach (XCard card in cards)
                {
                    List<int> labels = new List<int>(card.LabelIds);
                    foreach (int labelId in labelsToSet)
                    {
                        if (!labels.Contains(labelId))
                        {
                            labels.Add(labelId);
                        }
                    }
                    foreach (int labelId in labelsToRemove)
                    {
                        labels.Remove(labelId);
                    }
                    result |= Model.Instance.SetCardLabels(card.Id, labels);
                }
                return result;
            }));
        }

        public bool SetCardLabels(int cardId, IEnumerable<int> labelIds)
        {
        	D.Func(cardId);
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                return Model.Instance.SetCardLabels(cardId, labelIds);
            }));
        }

        public bool SetCardColor(int cardId, String color)
        {
        	D.Func(cardId, color);
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                return Model.Instance.SetCardColor(cardId, color);
            }));
        }

        public bool SetCardsColor(List<XCard> cards, String color)
        {
        	D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean result = false;
                foreach (XCard card in cards)
                {
                    result |= Model.Instance.SetCardColor(card.Id, color);
                }
                return result;
            }));
        }

        public bool SetCardSymbol(int cardId, String symbol)
        {
        	D.Func(cardId, symbol);
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                return Model.Instance.SetCardSymbol(cardId, symbol);
            }));
        }

        public bool SetCardsSymbol(List<XCard> cards, String symbol)
        {
        	D.Func();

            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean result = false;
                foreach (XCard card in cards)
                {
                    result |= Model.Instance.SetCardSymbol(card.Id, symbol);
                }
                return result;
            }));
        }

        /// <summary>
        /// The stored icon for the card's website is deleted before and outside the transaction. It
        /// is deleted only when the card exists and DeleteWebsiteIcon's conditions hold.
        /// </summary>
        public bool SetCardUseWebsiteIcon(int cardId)
        {
            D.Func(cardId);
            XCard card = Model.Instance.GetCard(cardId);

            // Delete saved icon (if any)
            if (card != null)
            {
                DeleteWebsiteIcon(card);
            }

            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                return Model.Instance.SetCardUseWebsiteIcon(cardId);
            }));
        }

        /// <summary>
        /// The fetched card is not used by the transaction; only cardId and autofill are passed on.
        /// </summary>
        public bool SetCardAutofill(int cardId, bool autofill)
        {
        	D.Func(cardId);
            XCard card = Model.Instance.GetCard(cardId);

            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                return Model.Instance.SetCardAutofill(cardId, autofill);
            }));
        }


        /// <summary>
        /// Unlike the single-card version, the icon is deleted inside the transaction, and it uses
        /// the passed card objects rather than refetching them from Model.
        /// </summary>
        public bool SetCardsUseWebsiteIcon(List<XCard> cards)
        {
            D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean result = false;

                foreach (XCard card in cards)
                {
                    // Delete saved icon (if any)
                    DeleteWebsiteIcon(card);

                    result |= Model.Instance.SetCardUseWebsiteIcon(card.Id);
                }
                return result;
            }));
        }

        public bool SetCardCustomIcon(int cardId, Byte[] icon)
        {
        	D.Func(cardId);
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                return Model.Instance.SetCardCustomIcon(cardId, icon);
            }));
        }

        /// <summary>
        /// Any website icon stored for the card is removed before the custom icon is set.
        /// </summary>
        public bool SetCardsCustomIcon(List<XCard> cards, Byte[] icon)
        {
            D.Func();
            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                Boolean result = false;
                foreach (XCard card in cards)
                {
                    // Delete saved icon (if any)
                    DeleteWebsiteIcon(card);

                    result |= Model.Instance.SetCardCustomIcon(card.Id, icon);
                }
                return result;
            }));
        }

        /// <summary>
        /// Assigns CurrentCardId directly without raising CurrentCardUpdated. A later UpdateCards
        /// keeps the merged card current if the rebuilt list contains it. Returns 0 if the lambda
        /// never assigned newId.
        /// </summary>
        public int MergeCards(List<XCard> cards)
        {
        	D.Func();
        	int newId = 0;
        	Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                newId = Model.Instance.MergeCards(cards);
                CurrentCardId = newId;
                return true;
            }));
            return newId;
        }

        /// <summary>
        /// Deletes the icon only when CardIcon.ShouldUseWebsiteIcon accepts the card's flag and the
        /// card has a non-empty Website. The icon is keyed by that URL.
        /// </summary>
        private void DeleteWebsiteIcon(XCard card)
        {
            if (CardIcon.ShouldUseWebsiteIcon(card.UseWebsiteIcon))
            {
                String url = card.Website;
                if (!String.IsNullOrEmpty(url))
                {
                    WebsiteIconModel.Instance.DeleteIcon(url);
                }
            }
        }

        public bool ClearFieldHistory(int cardId, int fieldIndex)
        {
        	D.Func();

            return Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
            {
                return Model.Instance.ClearFieldHistory(cardId, fieldIndex);
            }));
        }

        /// <summary>
        /// Ids not present in the current Cards are ignored, and setting the same id again is a
        /// no-op, so the event fires only on a real change.
        /// </summary>
        public void SetCurrentCardId(int cardId)
        {
           	D.Func(cardId);
            if ((Cards.Find(card => card.Id == cardId) != null) && (CurrentCardId != cardId))
            {
                CurrentCardId = cardId;
                ObservableUtils.NotifyUpdateSync(CurrentCardUpdated);
            }
        }

        public void SetSearchQuery(String query)
        {
        	D.Func(query);
            if (SearchQuery != query)
            {
                // The update is incremental only when the new query extends the old one. For
                // example, "ba" to "bank" is incremental, while "bank" to "ba" or any change from
                // or to null triggers a full rebuild.
                Boolean incUpdate = SearchQuery != null && query != null && query.StartsWith(SearchQuery);
                SearchQuery = query;
                ObservableUtils.NotifyUpdateSync(SearchQueryUpdated);
                UpdateCards(incUpdate, true);
            }
        }

        /// <summary>
        /// The current card's position is captured before the rebuild. If the current card survives
        /// the rebuild, nothing moves. Otherwise, with keepCurrentIndex set, the old position is
        /// clamped to the new last index. Example: in [A,B,C] with C current at index 2, if C is
        /// deleted the new list [A,B] clamps the index to 1, so B becomes current. Without
        /// keepCurrentIndex, or when the old index was -1, the first card or 0 is chosen.
        /// </summary>
        private void UpdateCards(bool incrementalUpdate, bool keepCurrentIndex)
        {
            D.Func();
            int index = Cards.FindIndex(card => card.Id == CurrentCardId);
            // When incremental, the previous list is handed to XCardList as the third argument
            // instead of null.
            Cards = new XCardList(LabelListModel.Instance.CurrentLabel, SearchQuery, incrementalUpdate ? Cards : null);
            Boolean isCurrentCardChanged = false;
            // With an empty list, id 0 never matches, so every such rebuild raises
            // CurrentCardUpdated.
            if (Cards.Find(card => card.Id == CurrentCardId) == null)
            {
                isCurrentCardChanged = true;

                if (keepCurrentIndex && Cards.Count > 0)
                {
                    if (index >= Cards.Count)
                    {
                        index = Cards.Count - 1;
                    }
                }
                else
                {
                    index = -1;
                }

                if ((index >= 0) && (index < Cards.Count))
                {
                    CurrentCardId = Cards.ElementAt(index).Id;
                }
                else
                {
                    CurrentCardId = Cards.Count == 0 ? 0 : Cards.ElementAt(0).Id;
                }
            }
            // Listeners see the new Cards before being told the current card changed.
            ObservableUtils.NotifyUpdateSync(DataUpdated);
            if (isCurrentCardChanged)
            {
                ObservableUtils.NotifyUpdateSync(CurrentCardUpdated);
            }
        }

        /// <summary>
        /// Passes false so that a missing current card falls back to the first card rather than to
        /// its old position.
        /// </summary>
        private void OnCurrentLabelUpdated()
        {
        	D.Func();
            UpdateCards(false, false);
        }

        /// <summary>
        /// isSimulated is not consulted; every model change keeps the current position where
        /// possible.
        /// </summary>
        private void OnModelDataUpdated(bool isSimulated)
        {
        	D.Func();
            UpdateCards(false, true);
        }

        private static readonly Lazy<CardListModel> lazy = new Lazy<CardListModel>(() => new CardListModel());
    }
}
