/*
 * Turns a numeric label id into an MLabel that decides which cards belong to it. Fixed negative
 * ids in CreateLabel select built-in labels, and any other id is looked up in Model.Instance and
 * wrapped as a user label. Each built-in label is a private nested class that supplies a localized
 * name from StringModel, an icon file name, a group string inherited from one of four abstract
 * bases, and a ContainsCard predicate. Most predicates leave out deleted, template and archived
 * cards, while Templates, Archived and Trash apply their own rules. Recent and Archived also
 * override Compare so their cards are ordered by RecentModel index.
 */
using System;
using System.Linq;
using System.Text;

using TallaTec.Strings;

namespace TallaTec.Models
{
    /// <summary>
    /// Static-only factory: the private constructor stops instances, so callers use CreateLabel and
    /// IsUserLabel.
    /// </summary>
    public class MLabelFactory
    {
        /// <summary>
        /// Colors are kept as strings, the same form as a user label's own color, because
        /// UserLabel.Color returns either LABEL_COLOR or label.Color unchanged.
        /// </summary>
        public const string FAVORITES_COLOR = "0xfff4b400";
        public const string WARNING_COLOR = "0xffe63b2e";
        public const string INACTIVE_COLOR = "0xffc1c1c1";
        public const string LABEL_COLOR = "0xff00acc1";

        private MLabelFactory() { }

        /// <summary>
        /// Each call builds a new label object, so the card count is worked out again for that
        /// instance. For example, -5 gives a FavoritesLabel. An id such as 7, and also a negative
        /// id missing from the switch such as -4, falls through to the model lookup.
        /// </summary>
        public static MLabel CreateLabel(int labelId)
        {
            switch (labelId)
            {
                case -1: return new AllCardsLabel();
                case -6: return new WeakPasswordsLabel();
                case -7: return new SamePasswordsLabel();
                case -5: return new FavoritesLabel();
                case -11: return new RecentLabel();
                case -8: return new ExpiringLabel();
                case -9: return new ExpiredLabel();
                case -2: return new TemplatesLabel();
                case -12: return new ArchivedLabel();
                case -3: return new TrashLabel();
                case -13: return new CompromisedPasswordsLabel();
                case -14: return new NotesLabel();
                case -15: return new ImagesLabel();
                case -16: return new FilesLabel();
                case -17: return new CreditCardsLabel();
                case -18: return new PasswordsLabel();
            }
            // A user label is returned only if the model knows the id; otherwise the result is
            // null, so callers passing arbitrary ids must check for null.
            XLabel label = Model.Instance.GetLabel(labelId);
            return label != null ? new UserLabel(label) : null;
        }

        /// <summary>
        /// Wraps the given XLabel directly, without a model lookup by id; the count still comes
        /// from the model in the UserLabel constructor.
        /// </summary>
        public static MLabel CreateLabel(XLabel label)
        {
            return new UserLabel(label);
        }

        /// <summary>
        /// Only positive ids count as user labels: 0 and every negative id give false, even an
        /// unlisted negative id that CreateLabel(int) would still try to look up in the model.
        /// </summary>
        public static bool IsUserLabel(int labelId)
        {
            return labelId > 0;
        }

        /// <summary>
        /// Base for general built-in labels; it fixes Group to "tallatec" so these labels are
        /// grouped apart from categories, security, special and user labels.
        /// </summary>
        private abstract class TallaTecLabel : MLabel
        {
            public override string Group
            {
                get
                {
                    return "tallatec";
                }
            }

            protected TallaTecLabel() { }
        }

        private class AllCardsLabel : TallaTecLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("all_cards_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -1;
                }
            }

            public override string IconName
            {
                get
                {
                    return "all_cards_label.png";
                }
            }

            /// <summary>
            /// CalcCardCount is inherited from MLabel and runs when the label is created, so
            /// CardCount is set before the label is first shown.
            /// </summary>
            public AllCardsLabel()
            {
                CalcCardCount();
            }

            /// <summary>
            /// Core visibility rule reused by most labels below: a card must be neither deleted, a
            /// template nor archived.
            /// </summary>
            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived;
            }
        }

        /// <summary>
        /// Same base rule as all cards, narrowed to cards with HasStar set; it is the only built-in
        /// label that overrides Color.
        /// </summary>
        private class FavoritesLabel : TallaTecLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("favorites_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -5;
                }
            }

            public override string IconName
            {
                get
                {
                    return "favorites_label.png";
                }
            }

            public override string Color
            {
                get
                {
                    return FAVORITES_COLOR;
                }
            }

            public FavoritesLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.HasStar;
            }
        }

        private class RecentLabel : TallaTecLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("recent_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -11;
                }
            }

            public override string IconName
            {
                get
                {
                    return "recent_label.png";
                }
            }

            public RecentLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Recency is asked of RecentModel with a second argument of 0, the same value
                // Compare passes to GetIndex.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && RecentModel.Instance.IsRecent(card.Id, 0);
            }

            /// <summary>
            /// The arguments are swapped, so cards sort by descending RecentModel index. For
            /// example, if first has index 2 and second has index 5, then 5.CompareTo(2) is
            /// positive and first is placed after second.
            /// </summary>
            public override int Compare(XCard first, XCard second)
            {
                return RecentModel.Instance.GetIndex(second.Id, 0).CompareTo(RecentModel.Instance.GetIndex(first.Id, 0));
            }
        }

        /// <summary>
        /// Base for content-type labels, with Group "categories". TemplatesLabel also derives from
        /// it even though it does not share the base visibility rule.
        /// </summary>
        private abstract class CategoriesLabel : MLabel
        {
            public override string Group
            {
                get
                {
                    return "categories";
                }
            }

            protected CategoriesLabel() { }
        }

        private class PasswordsLabel : CategoriesLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("passwords_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -18;
                }
            }

            public override string IconName
            {
                get
                {
                    return "passwords_label.png";
                }
            }

            public PasswordsLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Only a null Password leaves a card out, so a card with an empty password string
                // is still listed.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.Password != null;
            }
        }

        private class CreditCardsLabel : CategoriesLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("credit_cards_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -17;
                }
            }

            public override string IconName
            {
                get
                {
                    return "credit_cards_label.png";
                }
            }

            public CreditCardsLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && IsCreditCard(card);
            }

            /// <summary>
            /// A card counts as a credit card only if it has cc-name and cc-number autofill values
            /// plus an expiry, given either as cc-exp or as both cc-exp-month and cc-exp-year. For
            /// example, name, number and cc-exp-month alone give false.
            /// </summary>
            private static bool IsCreditCard(XCard card)
            {
                return card.GetAutofillValue("cc-name") != null && card.GetAutofillValue("cc-number") != null &&
                    (card.GetAutofillValue("cc-exp") != null || (card.GetAutofillValue("cc-exp-month") != null && card.GetAutofillValue("cc-exp-year") != null));
            }
        }

        private class NotesLabel : CategoriesLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("notes_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -14;
                }
            }

            public override string IconName
            {
                get
                {
                    return "notes_label.png";
                }
            }

            public NotesLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Exact, case-sensitive string comparison, so only the type "note" matches.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.Type == "note";
            }
        }

        private class ImagesLabel : CategoriesLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("images_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -15;
                }
            }

            public override string IconName
            {
                get
                {
                    return "images_label.png";
                }
            }

            public ImagesLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.HasImages;
            }
        }

        private class FilesLabel : CategoriesLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("files_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -16;
                }
            }

            public override string IconName
            {
                get
                {
                    return "files_label.png";
                }
            }

            public FilesLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.HasFiles;
            }
        }

        private class TemplatesLabel : CategoriesLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("templates_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -2;
                }
            }

            public override string IconName
            {
                get
                {
                    return "templates_label.png";
                }
            }

            public TemplatesLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Templates are excluded only when deleted, so archived templates still appear
                // here while they are hidden from every other built-in label except Trash.
                return !card.IsDeleted && card.IsTemplate;
            }
        }

        /// <summary>
        /// Base for password-health labels, with Group "security"; each subclass delegates the
        /// actual check to a card property or a model singleton.
        /// </summary>
        private abstract class SecurityLabel : MLabel
        {
            public override string Group
            {
                get
                {
                    return "security";
                }
            }

            protected SecurityLabel() { }
        }

        private class CompromisedPasswordsLabel : SecurityLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("compromised_passwords_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -13;
                }
            }

            public override string IconName
            {
                get
                {
                    return "compromised_passwords_label.png";
                }
            }

            public CompromisedPasswordsLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Whether a password is compromised comes from CompromisedPasswordsModel, not from
                // the card itself.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && CompromisedPasswordsModel.Instance.HasCompromisedPassword(card);
            }
        }

        private class WeakPasswordsLabel : SecurityLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("weak_passwords_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -6;
                }
            }

            public override string IconName
            {
                get
                {
                    return "weak_passwords_label.png";
                }
            }

            public WeakPasswordsLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.HasWeakPasswords;
            }
        }

        private class SamePasswordsLabel : SecurityLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("same_passwords_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -7;
                }
            }

            public override string IconName
            {
                get
                {
                    return "same_passwords_label.png";
                }
            }

            public SamePasswordsLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Duplicate detection compares across cards, so it is delegated to
                // SamePasswordsModel rather than read from the card.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && SamePasswordsModel.Instance.HasSamePassword(card);
            }
        }

        /// <summary>
        /// Base for status labels (expiry, archive, trash), with Group "special".
        /// </summary>
        private abstract class SpecialLabel : MLabel
        {
            public override string Group
            {
                get
                {
                    return "special";
                }
            }

            protected SpecialLabel() { }
        }

        private class ExpiringLabel : SpecialLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("expiring_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -8;
                }
            }

            public override string IconName
            {
                get
                {
                    return "expiring_label.png";
                }
            }

            public ExpiringLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Expiring and expired are separate card flags, each backing its own label.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.IsExpiring;
            }
        }

        private class ExpiredLabel : SpecialLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("expired_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -9;
                }
            }

            public override string IconName
            {
                get
                {
                    return "expired_label.png";
                }
            }

            public ExpiredLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.IsExpired;
            }
        }

        private class ArchivedLabel : SpecialLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("archived_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -12;
                }
            }

            public override string IconName
            {
                get
                {
                    // The icon depends on CardCount, so an archive with no cards shows the empty
                    // variant.
                    if (CardCount == 0)
                    {
                        return "archived_empty_label.png";
                    }
                    return "archived_label.png";
                }
            }

            public ArchivedLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Only archived cards are listed, but deleted cards and templates are left out
                // even when archived.
                return !card.IsDeleted && !card.IsTemplate && card.IsArchived;
            }

            /// <summary>
            /// Same descending RecentModel index order as RecentLabel, so the most highly indexed
            /// archived cards come first.
            /// </summary>
            public override int Compare(XCard first, XCard second)
            {
                return RecentModel.Instance.GetIndex(second.Id, 0).CompareTo(RecentModel.Instance.GetIndex(first.Id, 0));
            }
        }

        private class TrashLabel : SpecialLabel
        {
            public override string Name
            {
                get
                {
                    return StringModel.GetString("trash_label");
                }
            }

            public override int Id
            {
                get
                {
                    return -3;
                }
            }

            public override string IconName
            {
                get
                {
                    // As with the archive, the icon depends on the count, so an empty trash uses
                    // its own image.
                    if (CardCount == 0)
                    {
                        return "trash_empty_label.png";
                    }
                    return "trash_label.png";
                }
            }

            public TrashLabel()
            {
                CalcCardCount();
            }

            public override bool ContainsCard(XCard card)
            {
                // Trash shows every deleted card with no other filter, so deleted templates and
                // deleted archived cards both appear here.
                return card.IsDeleted;
            }
        }

        /// <summary>
        /// Wraps a stored XLabel; Name, Id, IsPinToTop and Color come from it rather than from
        /// constants.
        /// </summary>
        private class UserLabel : MLabel
        {
            private XLabel label;

            public override string Name
            {
                get
                {
                    return label.Name;
                }
            }

            public override int Id
            {
                get
                {
                    return label.Id;
                }
            }

            public override string IconName
            {
                get
                {
                    // A null or empty stored color gives the outline icon and the default
                    // LABEL_COLOR, and any other value gives the filled icon.
                    if (String.IsNullOrEmpty(label.Color))
                    {
                        return "label.png";
                    }
                    return "label_fill.png";
                }
            }

            public override string Color
            {
                get
                {
                    if (String.IsNullOrEmpty(label.Color))
                    {
                        return LABEL_COLOR;
                    }
                    return label.Color;
                }
            }

            public override bool IsPinToTop
            {
                get
                {
                    return label.IsPinToTop;
                }
            }

            public override string Group
            {
                get
                {
                    return "labels";
                }
            }

            public UserLabel(XLabel label)
            {
                this.label = label;
                // Unlike the built-in labels, the count is read from the model by label id instead
                // of calling CalcCardCount.
                CardCount = Model.Instance.GetCardCount(label.Id);
            }

            public override bool ContainsCard(XCard card)
            {
                // Membership is decided by the card's own LabelIds list containing this label's
                // id, together with the usual deleted, template and archived exclusions.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.LabelIds.Contains(Id);
            }
        }
    }
}
