/*
 * Builds the cards shown for one label. It walks either the model's cards or an earlier list and
 * keeps those the label contains. When a query is given, it also keeps only those passing
 * SatisfiesSearch, then sorts if a comparer is supplied. GetMD5Hash fingerprints the resulting set
 * from card ids and timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TallaTec.Support;
using TallaTec.Ui.Models;

namespace TallaTec.Database.Xml
{
    public class XCardList : List<XCard>
    {
        public XCardList(Model model, MLabel label)
        {
            D.Func(label.Id);
            Populate(model, label, null, null, null);
        }

        public XCardList(Model model, MLabel label, IComparer<XCard> comparer)
        {
            D.Func(label.Id);
            Populate(model, label, null, null, comparer);
        }

        /// <summary>
        /// A call with only model and label binds to the first constructor, because C# prefers the
        /// overload that needs no default parameters. This one is reached with a query or source
        /// list, and it sorts with the label itself as the comparer.
        /// </summary>
        public XCardList(Model model, MLabel label, string searchQuery = null, XCardList sourceList = null)
        {
            D.Func(label.Id);
            Populate(model, label, searchQuery, sourceList, label);
        }

        private void Populate(Model model, MLabel label, string searchQuery, XCardList sourceList,
            IComparer<XCard> comparer)
        {
            D.Func();
            string[] words = null;
            if (!string.IsNullOrEmpty(searchQuery))
            {
                words = XCard.GetSearchWords(searchQuery);
            }

            // Passing a previous list narrows a search within it instead of rescanning every model
            // card.
            IEnumerable<XCard> cards = sourceList == null ? model.Cards : (IEnumerable<XCard>) sourceList;

            foreach (var card in cards)
            {
                if (label.ContainsCard(card))
                {
                    if (words != null)
                    {
                        // Label names take part in the search only when the SearchByLabels setting
                        // is on; otherwise null is passed.
                        if (!card.SatisfiesSearch(words, Properties.Settings.Default.SearchByLabels
                            ? model.GetLabelNames(card)
                            : null))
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

        public string GetMD5Hash()
        {
            var ids = new List<int>();
            foreach (var card in this)
            {
                ids.Add(card.Id);
            }

            // Sorting ids makes the hash independent of list order. For example, cards 7 (stamp
            // 100) and 3 (stamp 50) always give "3=50,7=100,".
            ids.Sort();

            var buff = new StringBuilder();
            foreach (var cardId in ids)
            {
                // Find returns the first card with the id, so each duplicate id contributes that
                // first card's stamp.
                var card = Find(c => c.Id == cardId);
                buff.Append(cardId).Append('=').Append(card.TimeStamp).Append(',');
            }

            return XUtils.GetMD5Hash(buff.ToString());
        }
    }
}
