/*
 * Turns label ids and stored label records into MLabel objects that pair display data (localized
 * name, empty-state text, icon, color, group) with a ContainsCard filter over a card's flags.
 * CreateLabel maps each fixed negative id to a nested built-in class and falls back to a stored
 * user label for any other id. Each built-in fills its card count in its constructor through the
 * inherited CalcCardCount, while user labels ask the model for theirs. Most filters first drop
 * deleted, template and archived cards before their own test. MLabelList then fixes the display
 * order.
 */
using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Ui.Models
{
    /// <summary>
    /// The private constructor keeps callers on the static members.
    /// </summary>
    public class MLabelFactory
    {
        /// <summary>
        /// Color strings handed out through the Color property; FAVORITES_COLOR serves the
        /// favorites label and LABEL_COLOR is the fallback for user labels without their own color.
        /// </summary>
        public const string FAVORITES_COLOR = "0xfff4b400";
        public const string WARNING_COLOR = "0xffe63b2e";
        public const string INACTIVE_COLOR = "0xffc1c1c1";
        public const string LABEL_COLOR = "0xff00acc1";

        private MLabelFactory()
        {
        }

        /// <summary>
        /// Each of the 17 built-in ids has its own case and never yields null. Any other id,
        /// including 0, positives and unlisted negatives such as -4 or -10, is looked up in the
        /// model.
        /// </summary>
        public static MLabel CreateLabel(Model model, int labelId)
        {
            switch (labelId)
            {
                case -1:
                    return new AllCardsLabel(model);
                case -6:
                    return new WeakPasswordsLabel(model);
                case -7:
                    return new SamePasswordsLabel(model);
                case -5:
                    return new FavoritesLabel(model);
                case -11:
                    return new RecentLabel(model);
                case -8:
                    return new ExpiringLabel(model);
                case -9:
                    return new ExpiredLabel(model);
                case -2:
                    return new TemplatesLabel(model);
                case -12:
                    return new ArchivedLabel(model);
                case -3:
                    return new TrashLabel(model);
                case -13:
                    return new CompromisedPasswordsLabel(model);
                case -14:
                    return new NotesLabel(model);
                case -15:
                    return new ImagesLabel(model);
                case -16:
                    return new FilesLabel(model);
                case -17:
                    return new CreditCardsLabel(model);
                case -18:
                    return new PasswordsLabel(model);
                case -19:
                    return new TotpLabel(model);
                default:
                {
                    // Returns null when the model has no label with that id, so callers of this
                    // overload must handle null.
                    var label = model.GetLabel(labelId);
                    return label == null ? null : new UserLabel(model, label);
                }
            }
        }

        /// <summary>
        /// Wraps an already loaded record without a model lookup, so unlike the id overload it
        /// never returns null.
        /// </summary>
        public static MLabel CreateLabel(Model model, XLabel label)
        {
            return new UserLabel(model, label);
        }

        /// <summary>
        /// Only positive ids count as user labels; 0 and every negative id give false.
        /// </summary>
        public static bool IsUserLabel(int labelId)
        {
            return labelId > 0;
        }

        /// <summary>
        /// The abstract bases only fix Group; the groups used here are "tallatec", "categories",
        /// "security" and "special", plus "labels" for user labels.
        /// </summary>
        private abstract class TallaTecLabel : MLabel
        {
            public override string Group => "tallatec";
        }

        private class AllCardsLabel : TallaTecLabel
        {
            public AllCardsLabel(Model model)
            {
                // The count is computed from the model as soon as the label is built, using this
                // class's ContainsCard.
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("all_cards_label");
            public override string EmptyText => StringModel.GetString("user_empty_state");
            public override int Id => -1;
            public override string IconName => "all_cards_label.png";

            /// <summary>
            /// The common visibility rule: a card that is deleted, a template or archived is
            /// excluded.
            /// </summary>
            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived;
            }
        }

        private class FavoritesLabel : TallaTecLabel
        {
            public FavoritesLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("favorites_label");
            public override string EmptyText => StringModel.GetString("favorites_empty_state");
            public override int Id => -5;
            public override string IconName => "favorites_label.png";
            public override string Color => FAVORITES_COLOR;

            /// <summary>
            /// Adds the starred flag to the common rule.
            /// </summary>
            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.HasStar;
            }
        }

        private class RecentLabel : TallaTecLabel
        {
            public RecentLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("recent_label");
            public override string EmptyText => StringModel.GetString("recent_empty_state");
            public override int Id => -11;
            public override string IconName => "recent_label.png";

            /// <summary>
            /// Recency is looked up by card id under the "cards" key of the shared RecentModel
            /// instance.
            /// </summary>
            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived &&
                       RecentModel.Instance.IsRecent(card.Id, "cards");
            }

            /// <summary>
            /// Arguments are swapped so a higher index sorts first; e.g. first at index 2 and
            /// second at 5 gives 5.CompareTo(2) &gt; 0, so the first card goes after the second.
            /// </summary>
            public override int Compare(XCard first, XCard second)
            {
                return RecentModel.Instance.GetIndex(second.Id, "cards").CompareTo(RecentModel.Instance.GetIndex(first.Id, "cards"));
            }
        }

        private abstract class CategoriesLabel : MLabel
        {
            public override string Group => "categories";
        }

        /// <summary>
        /// Derives from CategoriesLabel, so its group is "categories", not "tallatec"; its null
        /// EmptyText means no empty-state message.
        /// </summary>
        private class PasswordsLabel : CategoriesLabel
        {
            public PasswordsLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("passwords_label");
            public override string EmptyText => null;
            public override int Id => -18;
            public override string IconName => "passwords_label.png";

            public override bool ContainsCard(XCard card)
            {
                // Only a null Password excludes a card; an empty string still counts.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.Password != null;
            }
        }

        private class CreditCardsLabel : TallaTecLabel
        {
            public CreditCardsLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("credit_cards_label");
            public override string EmptyText => StringModel.GetString("credit_cards_empty_state");
            public override int Id => -17;
            public override string IconName => "credit_cards_label.png";

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && IsCreditCard(card);
            }

            /// <summary>
            /// Needs a name and a number, plus either the combined expiry or both month and year;
            /// e.g. name, number and month alone gives false, and adding the year gives true.
            /// </summary>
            private static bool IsCreditCard(XCard card)
            {
                if (card.GetAutofillValue("cc-name") == null) return false;
                if (card.GetAutofillValue("cc-number") == null) return false;
                if (card.GetAutofillValue("cc-exp") == null &&
                    !(card.GetAutofillValue("cc-exp-month") != null &&
                      card.GetAutofillValue("cc-exp-year") != null))
                {
                    return false;
                }

                return true;
            }
        }

        private class TotpLabel : TallaTecLabel
        {
            public TotpLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("totp_label");
            public override string EmptyText => null;
            public override int Id => -19;
            public override string IconName => "totp_label.png";

            public override bool ContainsCard(XCard card)
            {
                // A card is included whenever its OneTimePassword is non-null.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.OneTimePassword != null;
            }
        }

        private class NotesLabel : TallaTecLabel
        {
            public NotesLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("notes_label");
            public override string EmptyText => StringModel.GetString("notes_empty_state");
            public override int Id => -14;
            public override string IconName => "notes_label.png";

            public override bool ContainsCard(XCard card)
            {
                // The comparison with "note" is exact and case-sensitive.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.Type == "note";
            }
        }

        private class ImagesLabel : CategoriesLabel
        {
            public ImagesLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("images_label");
            public override string EmptyText => null;
            public override int Id => -15;
            public override string IconName => "images_label.png";

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.HasImages;
            }
        }

        private class FilesLabel : CategoriesLabel
        {
            public FilesLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("files_label");
            public override string EmptyText => null;
            public override int Id => -16;
            public override string IconName => "files_label.png";

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.HasFiles;
            }
        }

        /// <summary>
        /// Inherits SpecialLabel, so templates are grouped as "special"; archived templates are
        /// still included since only deletion is checked.
        /// </summary>
        private class TemplatesLabel : SpecialLabel
        {
            public TemplatesLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("templates_label");
            public override string EmptyText => StringModel.GetString("templates_empty_state");
            public override int Id => -2;
            public override string IconName => "templates_label.png";

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && card.IsTemplate;
            }
        }

        private abstract class SecurityLabel : MLabel
        {
            public override string Group => "security";
        }

        private class CompromisedPasswordsLabel : SecurityLabel
        {
            public CompromisedPasswordsLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("compromised_passwords_label");
            public override string EmptyText => StringModel.GetString("compromised_passwords_empty_state");
            public override int Id => -13;
            public override string IconName => "compromised_passwords_label.png";

            public override bool ContainsCard(XCard card)
            {
                // Whether a password is compromised is decided entirely by the shared
                // CompromisedPasswordsModel instance.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived &&
                       CompromisedPasswordsModel.Instance.HasCompromisedPassword(card);
            }
        }

        private class WeakPasswordsLabel : SecurityLabel
        {
            public WeakPasswordsLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("weak_passwords_label");
            public override string EmptyText => StringModel.GetString("weak_passwords_empty_state");
            public override int Id => -6;
            public override string IconName => "weak_passwords_label.png";

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.HasWeakPasswords;
            }
        }

        private class SamePasswordsLabel : SecurityLabel
        {
            public SamePasswordsLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("same_passwords_label");
            public override string EmptyText => StringModel.GetString("weak_passwords_empty_state");
            public override int Id => -7;
            public override string IconName => "same_passwords_label.png";

            public override bool ContainsCard(XCard card)
            {
                // Duplicate detection is decided entirely by the shared SamePasswordsModel
                // instance.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived &&
                       SamePasswordsModel.Instance.HasSamePassword(card);
            }
        }

        private abstract class SpecialLabel : MLabel
        {
            public override string Group => "special";
        }

        private class ExpiringLabel : SpecialLabel
        {
            public ExpiringLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("expiring_label");
            public override string EmptyText => StringModel.GetString("expiring_empty_state");
            public override int Id => -8;
            public override string IconName => "expiring_label.png";

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.IsExpiring;
            }
        }

        private class ExpiredLabel : SpecialLabel
        {
            public ExpiredLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("expired_label");
            public override string EmptyText => StringModel.GetString("expired_empty_state");
            public override int Id => -9;
            public override string IconName => "expired_label.png";

            public override bool ContainsCard(XCard card)
            {
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.IsExpired;
            }
        }

        private class ArchivedLabel : SpecialLabel
        {
            public ArchivedLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("archived_label");
            public override string EmptyText => StringModel.GetString("archived_empty_state");
            public override int Id => -12;

            public override string IconName
            {
                get
                {
                    // Reads CardCount on each access, so the icon tracks the count the label
                    // currently holds.
                    if (CardCount == 0)
                    {
                        return "archived_empty_label.png";
                    }

                    return "archived_label.png";
                }
            }

            public override bool ContainsCard(XCard card)
            {
                // The inverse of the common rule's archive test: only archived, non-deleted,
                // non-template cards.
                return !card.IsDeleted && !card.IsTemplate && card.IsArchived;
            }

            /// <summary>
            /// Sorts archived cards by the same descending recent index as RecentLabel.
            /// </summary>
            public override int Compare(XCard first, XCard second)
            {
                return RecentModel.Instance.GetIndex(second.Id, "cards").CompareTo(RecentModel.Instance.GetIndex(first.Id, "cards"));
            }
        }

        private class TrashLabel : SpecialLabel
        {
            public TrashLabel(Model model)
            {
                CalcCardCount(model);
            }

            public override string Name => StringModel.GetString("trash_label");
            public override string EmptyText => StringModel.GetString("trash_empty_state");
            public override int Id => -3;

            public override string IconName
            {
                get
                {
                    if (CardCount == 0)
                    {
                        return "trash_empty_label.png";
                    }

                    return "trash_label.png";
                }
            }

            public override bool ContainsCard(XCard card)
            {
                // Deleted cards are included even when they are templates or archived.
                return card.IsDeleted;
            }
        }

        private class UserLabel : MLabel
        {
            /// <summary>
            /// Name, Id and IsPinToTop read the wrapped record on each access; only the count is
            /// taken once, in the constructor.
            /// </summary>
            private readonly XLabel label;

            public override string Name => label.Name;
            public override string EmptyText => StringModel.GetString("user_empty_state");
            public override int Id => label.Id;

            public override string IconName
            {
                get
                {
                    // A filled icon is used only when the record has its own color; null and empty
                    // both fall back to the outline icon.
                    if (string.IsNullOrEmpty(label.Color))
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
                    if (string.IsNullOrEmpty(label.Color))
                    {
                        return LABEL_COLOR;
                    }

                    return label.Color;
                }
            }

            public override bool IsPinToTop => label.IsPinToTop;

            public override string Group => "labels";

            public UserLabel(Model model, XLabel label)
            {
                this.label = label;
                // Unlike the built-ins, the count comes from the model's per-label count, not from
                // CalcCardCount.
                CardCount = model.GetCardCount(label.Id);
            }

            public override bool ContainsCard(XCard card)
            {
                // Membership also needs the card to list this label's id, after the common rule.
                return !card.IsDeleted && !card.IsTemplate && !card.IsArchived && card.LabelIds.Contains(Id);
            }
        }
    }

    /// <summary>
    /// Holds the labels in the order they are shown, built once from the model in the constructor.
    /// </summary>
    public class MLabelList : System.Collections.Generic.List<MLabel>
    {
        public MLabelList(Database.Model model)
        {
            D.Func();
            Populate(model);
        }

        /// <summary>
        /// Order: all cards, favorites, credit cards, notes, one-time passwords and recent come
        /// first, then user labels as XLabelList enumerates them, then security and special labels
        /// with trash last. The passwords, images and files labels can be created by id but are not
        /// added here. Every id used here has its own case, and user labels go through the record
        /// overload, so no null is added.
        /// </summary>
        private void Populate(Database.Model model)
        {
            D.Func();
            Add(MLabelFactory.CreateLabel(model, -1));
            Add(MLabelFactory.CreateLabel(model, -5));
            Add(MLabelFactory.CreateLabel(model, -17));
            Add(MLabelFactory.CreateLabel(model, -14));
            Add(MLabelFactory.CreateLabel(model, -19));
            Add(MLabelFactory.CreateLabel(model, -11));

            var labelList = new XLabelList(model);

            foreach (var label in labelList)
            {
                Add(MLabelFactory.CreateLabel(model, label));
            }

            Add(MLabelFactory.CreateLabel(model, -13));
            Add(MLabelFactory.CreateLabel(model, -6));
            Add(MLabelFactory.CreateLabel(model, -7));
            Add(MLabelFactory.CreateLabel(model, -8));
            Add(MLabelFactory.CreateLabel(model, -9));
            Add(MLabelFactory.CreateLabel(model, -12));
            Add(MLabelFactory.CreateLabel(model, -2));
            Add(MLabelFactory.CreateLabel(model, -3));
        }
    }
}
