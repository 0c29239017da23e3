/*
 * Collects up to nine distinct logins from the cards in every database model, newest first.
 */
using System.Collections.Generic;
using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Ui.Models;
using TallaTec.Support;

namespace TallaTec.Ui.Utils
{
    public static class RecentLoginUtils
    {
        public static List<string> GetRecentLogins()
        {
            D.Func();
            
            var cards = new List<XCard>();
            foreach (var ds in DatabaseManager.Instance.DatabaseModels)
            {
                // Each model's cards are listed through a label built with id -1, then merged into
                // one list so the sort spans all databases.
                var anyLabel = MLabelFactory.CreateLabel(ds.Model, -1);
                var cardList = new XCardList(ds.Model, anyLabel);
                cards.AddRange(cardList);
            }

            // Comparing second to first sorts by TimeStamp in descending order, so the most recent
            // card's login comes first.
            cards.Sort((first, second) => second.TimeStamp.CompareTo(first.TimeStamp));
            var result = new List<string>();
            foreach (var card in cards)
            {
                // Skips cards without a login, logins already collected, and logins starting with
                // "testuser777". Contains is a linear search, but the list never holds more than
                // nine entries.
                if (card.Login == null || result.Contains(card.Login) || card.Login.StartsWith("testuser777"))
                {
                    continue;
                }

                result.Add(card.Login);
                // Stops once MAX_RECENT_LOGINS_COUNT logins have been collected.
                if (result.Count == MAX_RECENT_LOGINS_COUNT)
                {
                    break;
                }
            }

            return result;
        }

        private const int MAX_RECENT_LOGINS_COUNT = 9;
    }
}
