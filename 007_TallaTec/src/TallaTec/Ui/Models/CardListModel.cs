/*
 * Keeps the in-memory list of cards shown for the current label and search text, tracks which card
 * is current, and wraps card edits in model transactions. A single lazily built instance reads
 * from one shared data source. It rebuilds its list when the model reports new data or the label
 * model switches labels, and stores the current card id in the data source's config. Edits never
 * touch Cards directly: the list changes only when the model's data-updated event leads to
 * UpdateCards. After a rebuild DataUpdated fires before CurrentCardUpdated, so listeners of the
 * second already see the new Cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Ui.Models
{
    public class CardListModel
    {
        /// <summary>
        /// The instance is created on first access of this property, which also runs the
        /// constructor's event subscriptions.
        /// </summary>
        public static CardListModel Instance => LAZY.Value;

        public event Action DataUpdated;
        public event Action CurrentCardUpdated;
        public event Action SearchQueryUpdated;

        public XCardList Cards { get; private set; }
        private XLabelList Labels { get; set; }

        private const string CURRENT_CARD_SETTING = "current_card";

        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

        private static readonly Lazy<CardListModel> LAZY = new Lazy<CardListModel>(() => new CardListModel());

        /// <summary>
        /// Read from config on each access, with a fallback to the first card when nothing is
        /// stored.
        /// </summary>
        public int CurrentCardId => GetCurrentCardId();

        /// <summary>
        /// Null when the effective current id matches no card in the list, for example when the
        /// list is empty.
        /// </summary>
        public XCard CurrentCard => Cards.Find(card => card.Id == CurrentCardId);

        /// <summary>
        /// Starts null, so the first list is built without a search filter.
        /// </summary>
        public string SearchQuery { get; private set; }

        private CardListModel()
        {
            D.Func();

            // Touching LabelListModel.Instance here builds the label model first if needed, so its
            // current label is available for the initial list.
            Cards = new XCardList(DS.Model, LabelListModel.Instance.CurrentLabel, SearchQuery);
            Labels = new XLabelList(DS.Model);

            // After these subscriptions the list is refreshed only by model data updates and label
            // switches; search changes go through SetSearchQuery.
            DS.ModelProxy.DataUpdated += OnModelDataUpdated;
            LabelListModel.Instance.CurrentLabelUpdated += OnCurrentLabelUpdated;
        }

        /// <summary>
        /// Has no work of its own; calling it forces the lazy instance, and with it the
        /// subscriptions, to be created.
        /// </summary>
        public void Init()
        {
            D.Func();
        }

        /// <summary>
        /// Deletes all given cards in one transaction. The result is true if at least one
        /// DeleteCard call returned true, and false for an empty sequence; the other bulk methods
        /// below follow the same any-success rule.
        /// </summary>
        public bool DeleteCards(IEnumerable<XCard> cards)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    result |= model.DeleteCard(card.Id);
                }

                return result;
            });
        }

        public bool ArchiveCards(IEnumerable<XCard> cards)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    result |= model.ArchiveCard(card.Id);
                }

                return result;
            });
        }

        /// <summary>
        /// Copies cards into the database found by name rather than the current one; an unknown
        /// name makes this a no-op, and no result is reported.
        /// </summary>
        public void DuplicateCards(IEnumerable<XCard> cards, string databaseName)
        {
            D.Func();

            var databaseModel = DatabaseManager.Instance.GetDatabaseModel(databaseName);
            if (databaseModel != null)
            {
                databaseModel.Model.ExecuteTransaction(model =>
                {
                    foreach (var card in cards)
                    {
                        model.DuplicateCard(card);
                    }

                    return true;
                });
            }
        }

        public bool RestoreCards(IEnumerable<XCard> cards)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    result |= model.RestoreCard(card.Id);
                }

                return result;
            });
        }

        public bool UnarchiveCards(IEnumerable<XCard> cards)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    result |= model.UnarchiveCard(card.Id);
                }

                return result;
            });
        }

        /// <summary>
        /// cardId is captured by the lambda and stays 0 unless the model's SaveCardAsTemplate
        /// assigns it.
        /// </summary>
        public int SaveCardAsTemplate(XCard card, string title)
        {
            D.Func();

            var cardId = 0;
            DS.Model.ExecuteTransaction(model =>
            {
                cardId = model.SaveCardAsTemplate(card, title);
                return true;
            });

            return cardId;
        }

        public bool SetCardStar(int cardId, bool hasStar)
        {
            D.Func(cardId, hasStar);

            return DS.Model.ExecuteTransaction(model => { return model.SetCardStar(cardId, hasStar); });
        }

        /// <summary>
        /// For each card the new set is its current labels plus labelsToSet without duplicates,
        /// minus labelsToRemove. Removal runs last, so an id in both lists ends up removed.
        /// Example: labels [1, 2], set [2, 3], remove [1] gives [2, 3].
        /// </summary>
        public bool SetCardsLabels(IEnumerable<XCard> cards, IEnumerable<int> labelsToSet, IEnumerable<int> labelsToRemove)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    var labelIds = new List<int>(card.LabelIds);

                    foreach (var id in labelsToSet)
                    {
                        if (!labelIds.Contains(id))
                            labelIds.Add(id);
                    }

                    foreach (var id in labelsToRemove)
                    {
                        labelIds.Remove(id);
                    }

                    result |= model.SetCardLabels(card.Id, labelIds);
                }

                return result;
            });
        }

        public bool SetCardLabels(int cardId, IEnumerable<int> labelIds)
        {
            D.Func(cardId);

            return DS.Model.ExecuteTransaction(model => { return model.SetCardLabels(cardId, labelIds); });
        }

        public bool SetCardColor(int cardId, string color)
        {
            D.Func(cardId, color);

            return DS.Model.ExecuteTransaction(model => { return model.SetCardColor(cardId, color); });
        }

        public bool SetCardsColor(List<XCard> cards, string color)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    result |= model.SetCardColor(card.Id, color);
                }

                return result;
            });
        }

        public bool SetCardSymbol(int cardId, string symbol)
        {
            D.Func(cardId, symbol);

            return DS.Model.ExecuteTransaction(model => { return model.SetCardSymbol(cardId, symbol); });
        }

        public bool SetCardsSymbol(List<XCard> cards, string symbol)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    result |= model.SetCardSymbol(card.Id, symbol);
                }

                return result;
            });
        }

        /// <summary>
        /// The old website icon is deleted before the transaction, using the card as read from the
        /// model, and only if that card exists.
        /// </summary>
        public bool SetCardUseWebsiteIcon(int cardId)
        {
            D.Func(cardId);

            var card = DS.Model.GetCard(cardId);
            if (card != null)
            {
                DeleteWebsiteIcon(card);
            }

            return DS.Model.ExecuteTransaction(model => { return model.SetCardUseWebsiteIcon(cardId); });
        }

        public bool SetCardAutofill(int cardId, bool autofill)
        {
            D.Func(cardId);

            DS.Model.GetCard(cardId);

            return DS.Model.ExecuteTransaction(model => { return model.SetCardAutofill(cardId, autofill); });
        }

        /// <summary>
        /// Unlike the single-card version, the icon deletion here happens inside the transaction,
        /// card by card.
        /// </summary>
        public bool SetCardsUseWebsiteIcon(List<XCard> cards)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    DeleteWebsiteIcon(card);
                    result |= model.SetCardUseWebsiteIcon(card.Id);
                }

                return result;
            });
        }

        public bool SetCardCustomIcon(int cardId, byte[] icon)
        {
            D.Func(cardId);

            return DS.Model.ExecuteTransaction(model => { return model.SetCardCustomIcon(cardId, icon); });
        }

        /// <summary>
        /// Cached website icons are removed before a custom icon replaces them.
        /// </summary>
        public bool SetCardsCustomIcon(List<XCard> cards, byte[] icon)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                var result = false;

                foreach (var card in cards)
                {
                    DeleteWebsiteIcon(card);
                    result |= model.SetCardCustomIcon(card.Id, icon);
                }

                return result;
            });
        }

        /// <summary>
        /// Returns the id the model reports for the merged card, or 0 if the lambda never assigns
        /// it.
        /// </summary>
        public int MergeCards(List<XCard> cards)
        {
            D.Func();

            var cardId = 0;
            DS.Model.ExecuteTransaction(model =>
            {
                cardId = model.MergeCards(cards);
                return true;
            });

            return cardId;
        }

        /// <summary>
        /// Deletes the cached icon only when the card's UseWebsiteIcon value means website icons
        /// are in use and the card has a website to key the cache by.
        /// </summary>
        private void DeleteWebsiteIcon(XCard card)
        {
            if (CardIcon.ShouldUseWebsiteIcon(card.UseWebsiteIcon))
            {
                var website = card.Website;
                if (!string.IsNullOrEmpty(website))
                {
                    WebsiteIconModel.Instance.DeleteIcon(website);
                }
            }
        }

        public bool ClearFieldHistory(int cardId, int fieldIndex)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model => { return model.ClearFieldHistory(cardId, fieldIndex); });
        }

        /// <summary>
        /// A stored value of 0 means no current card. The first-card fallback is returned but not
        /// written back, so the setting stays 0 until something stores an id.
        /// </summary>
        private int GetCurrentCardId()
        {
            var currentCardId = DS.Config.GetValue(CURRENT_CARD_SETTING, 0);
            if (currentCardId == 0)
            {
                if (Cards.Count != 0)
                {
                    currentCardId = Cards[0].Id;
                }
            }

            return currentCardId;
        }

        /// <summary>
        /// Ids not in the current list are ignored. No event fires when the id equals the effective
        /// current id, and that includes the first-card fallback.
        /// </summary>
        public void SetCurrentCardId(int cardId)
        {
            D.Func(cardId);

            if (Cards.Find(card => card.Id == cardId) != null)
            {
                if (GetCurrentCardId() != cardId)
                {
                    DS.Config.SetValue(CURRENT_CARD_SETTING, cardId);
                    NotifyUtils.Sync(CurrentCardUpdated);
                }
            }
        }

        /// <summary>
        /// Setting the same query again does nothing.
        /// </summary>
        public void SetSearchQuery(string query)
        {
            D.Func(query);

            if (SearchQuery != query)
            {
                // The update is incremental only when the new query extends the old one, e.g. "ab"
                // to "abc". Going from "abc" to "ab", or to or from null, rebuilds from scratch.
                var incrementalUpdate = (SearchQuery != null) && (query != null) && query.StartsWith(SearchQuery);

                SearchQuery = query;
                // Listeners hear about the new query before the list is rebuilt.
                NotifyUtils.Sync(SearchQueryUpdated);
                // Passed as simulated, so the rebuilt list is always adopted and DataUpdated
                // always fires, even when the filtered cards are unchanged.
                UpdateCards(incrementalUpdate, true, true);
            }
        }

        /// <summary>
        /// Rebuilds cards and labels. When anything differs it swaps them in, repairs the current
        /// card and raises events. keepCurrentIndex keeps the selection near the same position when
        /// the current card disappears.
        /// </summary>
        private void UpdateCards(bool incrementalUpdate, bool keepCurrentIndex, bool isSimulated = false)
        {
            D.Func();

            // After a database change the previous list and positions no longer apply, so both
            // reuse options are turned off.
            var isDatabaseChanged = DS.IsDatabaseChanged();
            if (isDatabaseChanged)
            {
                incrementalUpdate = false;
                keepCurrentIndex = false;
            }

            // With an incremental update the old list is handed to XCardList as a starting point;
            // otherwise it builds from the model alone.
            var cards = new XCardList(DS.Model, LabelListModel.Instance.CurrentLabel, SearchQuery, incrementalUpdate ? Cards : null);
            var labels = new XLabelList(DS.Model);

            // Labels are compared as well, so a label-only change still counts as new data.
            if ((isSimulated) || (isDatabaseChanged) || !cards.SequenceEqual(Cards) || !labels.SequenceEqual(Labels))
            {
                var currentCardId = GetCurrentCardId();
                // The index is taken from the old list before it is replaced. It is -1 when the
                // current card was not in that list or positions are not kept.
                var currentIndex = keepCurrentIndex ? Cards.FindIndex(card => card.Id == currentCardId) : -1;

                Cards = cards;
                Labels = labels;

                var isChanged = isDatabaseChanged;
                // Example: the current card at index 4 of 5 is deleted, and the new list has 4
                // cards. The index is clamped to 3 and that card becomes current. Without kept
                // positions, or with an empty list, the first card is chosen, or 0 when there are
                // no cards.
                if (Cards.Find(card => card.Id == currentCardId) == null)
                {
                    isChanged = true;

                    if (keepCurrentIndex && Cards.Count > 0)
                    {
                        if (currentIndex >= Cards.Count)
                        {
                            currentIndex = Cards.Count - 1;
                        }
                    }
                    else
                    {
                        currentIndex = -1;
                    }

                    if ((currentIndex >= 0) && (currentIndex < Cards.Count))
                    {
                        currentCardId = Cards.ElementAt(currentIndex).Id;
                    }
                    else
                    {
                        currentCardId = (Cards.Count == 0) ? 0 : Cards.ElementAt(0).Id;
                    }

                    // Only a replaced current card is written; a surviving one keeps its stored
                    // id.
                    DS.Config.SetValue(CURRENT_CARD_SETTING, currentCardId);
                }

                NotifyUtils.Sync(DataUpdated);
                // CurrentCardUpdated fires only when the current card was replaced or the database
                // changed, and always after DataUpdated.
                if (isChanged)
                {
                    NotifyUtils.Sync(CurrentCardUpdated);
                }
            }
        }

        /// <summary>
        /// A label switch rebuilds from scratch without keeping the position, so the first card of
        /// the new label becomes current if the old card is not in it.
        /// </summary>
        private void OnCurrentLabelUpdated()
        {
            D.Func();

            UpdateCards(false, false);
        }

        /// <summary>
        /// isSimulated forces the rebuilt lists to be adopted and events to fire even when nothing
        /// differs.
        /// </summary>
        private void OnModelDataUpdated(bool isSimulated)
        {
            D.Func();

            UpdateCards(false, true, isSimulated);
        }
    }
}
