/*
 * Base class for labels: each subclass supplies a name, id, icon, group and a ContainsCard test,
 * and the base class derives card count, icon path, meta status, equality and card ordering from
 * them. The constants give fixed negative ids, and IsMeta treats any negative id as meta. Each
 * label also acts as an IComparer of cards, ordering them by the user's sorting setting.
 */
using System.Collections.Generic;
using TallaTec.Properties;

namespace TallaTec.Models
{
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

    public abstract string Name { get; }
    public abstract int Id { get; }
    public abstract string IconName { get; }
    public abstract string Group { get; }

    public abstract bool ContainsCard(XCard card);

    /// <summary>
    /// Stays 0 until a subclass calls CalcCardCount; the base class never refreshes it.
    /// </summary>
    public int CardCount { get; protected set; }

    public virtual string IconSource => $"Images/{IconName}";

    /// <summary>
    /// False for the base Color, which is empty; only subclasses that override Color can report
    /// one.
    /// </summary>
    public virtual bool HasColor => !string.IsNullOrEmpty(Color);
    public virtual string Color => "";

    public virtual bool IsPinToTop => false;

    public virtual bool IsMeta => Id < 0;

    protected MLabel()
    {
      CardCount = 0;
    }

    /// <summary>
    /// Counts by testing every card in the model against ContainsCard, so the cost grows with the
    /// number of cards.
    /// </summary>
    protected void CalcCardCount()
    {
      CardCount = 0;
      foreach (var card in Model.Instance.Cards)
      {
        if (ContainsCard(card))
          CardCount++;
      }
    }

    public override string ToString()
    {
      return $"MLabel '{Name}' #{Id} has {CardCount}";
    }

    /// <summary>
    /// CardCount is part of equality, so the same label with a different count is unequal;
    /// LabelListModel's SequenceEqual check depends on this.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is MLabel label)
        return label.Id == Id &&
               label.Name == Name &&
               label.Color == Color &&
               label.CardCount == CardCount;


      return false;
    }

    public override int GetHashCode()
    {
      // Combines only fields that Equals also compares, so equal labels get equal hashes.
      return Id ^ Name.GetHashCode() ^ CardCount;
    }

    public virtual int Compare(XCard first, XCard second)
    {
      // With FavoritesAtTop on, starred cards sort before unstarred ones regardless of the sort
      // order; two starred or two unstarred cards fall through to the sorting below.
      if (Settings.Default.FavoritesAtTop)
      {
        bool hasStarFirst = first.HasStar;
        bool hasStarSecond = second.HasStar;
        if (hasStarFirst && !hasStarSecond)
          return -1;
        if (!hasStarFirst && hasStarSecond)
          return 1;
      }

      var sorting = Settings.Default.Sorting;

      switch (sorting)
      {
        case "title_asc":
          return first.Title.CompareTo(second.Title);
        case "title_desc":
          // Descending orders swap the operands instead of negating the result.
          return second.Title.CompareTo(first.Title);
        case "modified_asc":
          return first.TimeStamp.CompareTo(second.TimeStamp);
        case "modified_desc":
          return second.TimeStamp.CompareTo(first.TimeStamp);
        case "created_asc":
          return first.FirstStamp.CompareTo(second.FirstStamp);
        case "created_desc":
          return second.FirstStamp.CompareTo(first.FirstStamp);
        case "size_asc":
          return first.Size.CompareTo(second.Size);
        case "size_desc":
          return second.Size.CompareTo(first.Size);
        // Any unrecognised sorting value falls back to title ascending.
        default:
          return first.Title.CompareTo(second.Title);
      }
    }
  }
}
