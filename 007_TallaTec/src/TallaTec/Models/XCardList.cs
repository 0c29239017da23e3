/*
 * Collects the cards a label accepts, optionally narrows them by search words, and optionally
 * sorts them. GetMD5Hash fingerprints the resulting set by card ids and time stamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using TallaTec.Properties;

namespace TallaTec.Models
{
    public class XCardList : List<XCard>
    {
        public XCardList(MLabel label) { D.Func(label.Id); Populate(label, null, null, null); }

        public XCardList(MLabel label, IComparer<XCard> comparer)  { D.Func(label.Id); Populate(label, null, null, comparer); }

        /// <summary>
        /// Passing the label as the comparer sorts results with the label's own Compare. A call
        /// with only a label binds to the first constructor, because an exact match is preferred
        /// over one that needs optional arguments, so that result is unsorted.
        /// </summary>
        public XCardList(MLabel label, string searchQuery = null, XCardList sourceList = null) { D.Func(label.Id); Populate(label, searchQuery, sourceList, label); }

        private void Populate(MLabel label, string searchQuery, XCardList sourceList, IComparer<XCard> comparer)
        {
            D.Func();
            String[] words = null;

            // A null or empty query leaves words null, so every card the label accepts is kept.
            if (!String.IsNullOrEmpty(searchQuery))
            {
                words = XCard.GetSearchWords(searchQuery);
            }

            // With a sourceList, filtering runs over an earlier result instead of all model cards,
            // for example to narrow it further.
            foreach (XCard card in sourceList ?? Model.Instance.Cards)
            {
                if (label.ContainsCard(card))
                {
                    if (words != null)
                    {
                        Model model = Model.Instance;

                        // Label names join the search only when the SearchByLabels setting is on;
                        // otherwise null is passed.
                        String[] labelNames = Settings.Default.SearchByLabels ? model.GetLabelNames(card) : null;

                        if (!card.SatisfiesSearch(words, labelNames))
                        {
                            continue;
                        }
                    }

                    Add(card);
                }
            }

            if (comparer != null)
            {
                Sort(comparer);
            }
        }

        /// <summary>
        /// Ids are sorted first so the hash does not depend on list order. For example, cards 7
        /// (time stamp 250) and 3 (time stamp 100) give the text "3=100,7=250,". A changed time
        /// stamp or set of ids changes the hash.
        /// </summary>
        public String GetMD5Hash()
        {
            var ids = new List<int>();

            foreach (XCard card in this)
            {
                ids.Add(card.Id);
            }

            ids.Sort();

            var text = new StringBuilder();

            foreach (int cardId in ids)
            {
                // Find scans the list for each id, so the loop grows quadratically with the card
                // count. With duplicate ids, the first match is used each time.
                XCard card = Find(c => c.Id == cardId);

                text.Append(cardId).Append('=').Append(card.TimeStamp).Append(',');
            }

            return XUtils.GetMD5Hash(text.ToString());
        }
    }
}
