/*
 * Base for labels that select and order cards. Each subclass decides which cards it contains, and
 * the shared comparer sorts cards by the user's settings. Negative ids are reserved for the
 * built-in meta labels listed as constants. Equality includes the card count, so comparing two
 * label lists treats a changed count as a change.
 */
using System.Collections.Generic;
using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Properties;

namespace TallaTec.Ui.Models
{
    /// <summary>
    /// Implements IComparer&lt;XCard&gt; so a label can sort the cards it shows.
    /// </summary>
    public abstract class MLabel : IComparer<XCard>
    {
        public const int ALL_CARDS_ID = -1;
        public const int TEMPLATES_ID = -2;
        public const int TRASH_ID = -3;
        public const int FAVORITES_ID = -5;
        public const int WEAK_PASSWORDS_ID = -6;
        public const int SAME_PASSWORDS_ID = -7;
        public const int EXPIRING_ID = -8;
        public const int EXPIRED_ID = -9;
        public const int RECENT_ID = -11;
        public const int ARCHIVED_ID = -12;
        public const int COMPROMISED_PASSWORDS_ID = -13;
        public const int NOTES_LABEL_ID = -14;
        public const int IMAGES_LABEL_ID = -15;
        public const int FILES_LABEL_ID = -16;
        public const int CREDIT_CARDS_LABEL_ID = -17;
        public const int PASSWORDS_LABEL_ID = -18;
        public const int TOTP_LABEL_ID = -19;

        public abstract string Name { get; }
        public abstract int Id { get; }
        public abstract string IconName { get; }
        /// <summary>
        /// E.g. an IconName of "x.png" gives "/Images/x.png".
        /// </summary>
        public virtual string IconSource => string.Format("/Images/{0}", IconName);
        public abstract string Group { get; }
        public abstract string EmptyText { get; }

        /// <summary>
        /// Color defaults to empty, so HasColor is false unless a subclass supplies a color.
        /// </summary>
        public virtual bool HasColor => !string.IsNullOrEmpty(Color);
        public virtual string Color => "";
        public int CardCount { get; protected set; }
        public virtual bool IsPinToTop => false;
        /// <summary>
        /// Any negative id counts as meta.
        /// </summary>
        public virtual bool IsMeta => Id < 0;

        protected MLabel()
        {
            CardCount = 0;
        }

        /// <summary>
        /// Counts the model's cards for which ContainsCard returns true; subclasses call this to
        /// set CardCount.
        /// </summary>
        protected void CalcCardCount(Model model)
        {
            CardCount = 0;
            foreach (var card in model.Cards.Where(ContainsCard))
                CardCount++;
        }

        public abstract bool ContainsCard(XCard card);

        public override string ToString()
        {
            return string.Format("MLabel '{0}' #{1} has {2}", Name, Id, CardCount);
        }

        /// <summary>
        /// Two labels are equal only when id, name, color and card count all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MLabel that)
            {
                return (that.Id == Id) && (that.Name == Name) && (that.Color == Color) && (that.CardCount == CardCount);
            }

            return false;
        }

        /// <summary>
        /// Color is left out of the hash, which stays consistent with Equals because equal labels
        /// share id, name and count.
        /// </summary>
        public override int GetHashCode()
        {
            return Id ^ Name.GetHashCode() ^ CardCount;
        }

        /// <summary>
        /// When FavoritesAtTop is set, starred cards sort first whatever the sort order. Otherwise,
        /// or between two cards with the same star state, the Sorting setting picks the key and the
        /// direction.
        /// </summary>
        public virtual int Compare(XCard first, XCard second)
        {
            if (Settings.Default.FavoritesAtTop)
            {
                var firstStar = first.HasStar;
                var secondStar = second.HasStar;
                if (firstStar && !secondStar)
                {
                    return -1;
                }

                if (!firstStar && secondStar)
                {
                    return 1;
                }
            }

            var sorting = Settings.Default.Sorting;

            if (sorting == "title_asc")
            {
                return first.Title.CompareTo(second.Title);
            }

            if (sorting == "title_desc")
            {
                return second.Title.CompareTo(first.Title);
            }

            if (sorting == "modified_asc")
            {
                return first.TimeStamp.CompareTo(second.TimeStamp);
            }

            if (sorting == "modified_desc")
            {
                return second.TimeStamp.CompareTo(first.TimeStamp);
            }

            if (sorting == "created_asc")
            {
                return first.FirstStamp.CompareTo(second.FirstStamp);
            }

            if (sorting == "created_desc")
            {
                return second.FirstStamp.CompareTo(first.FirstStamp);
            }

            if (sorting == "size_asc")
            {
                return first.Size.CompareTo(second.Size);
            }

            if (sorting == "size_desc")
            {
                return second.Size.CompareTo(first.Size);
            }

            // An unrecognised Sorting value falls back to title ascending.
            return first.Title.CompareTo(second.Title);
        }
    }
}
