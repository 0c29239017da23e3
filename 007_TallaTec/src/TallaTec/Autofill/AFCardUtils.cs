/*
 * Collects payment cards eligible for autofill from every loaded database. Each database's cards
 * are read through an XCardList, filtered by ValidateCard, wrapped as AFCard with the database
 * name, and sorted. The per-database lists are then joined in DatabaseModels order, so the
 * combined result is grouped by database rather than sorted as a whole.
 */
using System;
using System.Collections.Generic;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Support;
using TallaTec.Ui.Models;

namespace TallaTec.Autofill
{
    public static class AFCardUtils
    {
        public static List<AFCard> GetCards()
        {
            D.Func();

            var cards = new List<AFCard>();
            foreach (var databaseModel in DatabaseManager.Instance.DatabaseModels)
            {
                if (databaseModel.IsLoaded)
                {
                    var list = GetCards(databaseModel);
                    cards.AddRange(list);
                }
            }

            return cards;
        }

        private static List<AFCard> GetCards(DatabaseModel databaseModel)
        {
            var cards = new List<AFCard>();

            var label = MLabelFactory.CreateLabel(databaseModel.Model, -1);
            var cardList = new XCardList(databaseModel.Model, label, "", null);

            foreach (var xCard in cardList)
            {
                if (ValidateCard(xCard))
                {
                    cards.Add(new AFCard(xCard, databaseModel.Name));
                }
            }

            SortCards(cards);
            return cards;
        }

        private static void SortCards(List<AFCard> cards)
        {
            // When FavoritesAtTop is on, starred cards come first; otherwise, and between two
            // cards with the same star state, cards are ordered by comparing title2. Example: a
            // starred "Visa" precedes an unstarred "Amex" only when the setting is on.
            cards.Sort((first, second) =>
            {
                if (Properties.Settings.Default.FavoritesAtTop)
                {
                    bool hasStar1 = first.hasStar;
                    bool hasStar2 = second.hasStar;
                    if (hasStar1 && !hasStar2)
                    {
                        return -1;
                    }

                    if (!hasStar1 && hasStar2)
                    {
                        return 1;
                    }
                }

                return first.title2.CompareTo(second.title2);
            });
        }

        private static bool ValidateCard(XCard xCard)
        {
            // Requires the autofill flag, a cardholder name and a number, plus an expiry given
            // either as one cc-exp value or as both month and year. A card with a month but no
            // year and no cc-exp is rejected.
            if (xCard.Autofill == true)
            {
                if (xCard.GetAutofillValue("cc-name") != null &&
                    xCard.GetAutofillValue("cc-number") != null)
                {
                    if (xCard.GetAutofillValue("cc-exp") != null ||
                        (xCard.GetAutofillValue("cc-exp-month") != null &&
                        xCard.GetAutofillValue("cc-exp-year") != null))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
