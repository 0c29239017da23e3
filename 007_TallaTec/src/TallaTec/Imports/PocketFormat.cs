/*
 * Imports a Pocket XML export. PocketRoot, PocketGroup, PocketEntry and PocketField mirror the
 * file's group, entry and field nesting for XmlSerializer, with most data in attributes. Convert
 * passes each group to AddGroup, which creates one label for the group. AddGroup gives every entry
 * in the group that label, a shared color and a symbol taken from the group's icon attribute.
 * AddEntry turns each entry into a card whose fields keep their titles and values.
 */
using System;

using TallaTec.Database.Xml;
using TallaTec.Support;

using System.Xml.Serialization;
using System.IO;

namespace TallaTec.Imports
{
  [XmlRoot("groups")]
  public sealed class PocketRoot
  {
    [XmlElement("group")]
    public PocketGroup[] Groups { get; set; }
  }

  public sealed class PocketGroup
  {
    [XmlAttribute("title")]
    public string Title { get; set; }

    [XmlAttribute("icon")]
    public string Icon { get; set; }

    [XmlElement("entry")]
    public PocketEntry[] Entries { get; set; }
  }

  public sealed class PocketEntry
  {
    [XmlAttribute("title")]
    public string Title { get; set; }

    [XmlAttribute("notes")]
    public string Notes { get; set; }

    [XmlElement("field")]
    public PocketField[] Fields { get; set; }
  }

  public sealed class PocketField
  {
    [XmlAttribute("title")]
    public string Title { get; set; }

    /// <summary>
    /// A hidden field becomes a password field in GetFieldType.
    /// </summary>
    [XmlAttribute("hidden")]
    public bool IsHidden { get; set; }

    [XmlAttribute("value")]
    public string Value { get; set; }
  }

  public class PocketFormat : ImportFormat
  {
    private const string NAME = "Pocket";
    private const string DEFAULT_EXT = ".xml";

    private const string EXPORT_INSTRUCTION =
      "- Start Pocket app on your phone\r\n"
      + "- Enter your password and log in\r\n"
      + "- Press 'CONFIG', then 'Export'\r\n"
      + "- Save the resulting XML file to the external storage\r\n"
      + "- Copy the exported XML file to the computer";

    /// <summary>
    /// Indexed by the number after "icon" in a group's icon attribute, through the base
    /// GetCardSymbol.
    /// </summary>
    private static readonly string[] SYMBOLS = new string[] {
      "", "", "credit_card", "web_site", "web_site", "bank", "airplane", "user", "",
      "cd", "", "car", "user", "", "money", "health_insurance", "health_insurance", 
      "membership", "", "computer", "", "computer", "", "", "email", "", "computer",
      "bag", "lock", "insurance", "user", "key"
    };

    public override string Name
    {
      get
      {
        return NAME;
      }
    }

    public override string DefaultExt
    {
      get
      {
        return DEFAULT_EXT;
      }
    }

    public override string ExportInstruction
    {
      get
      {
        return EXPORT_INSTRUCTION;
      }
    }

    public override void Convert(XDatabase database, Stream stream)
    {
      D.Func();

      XmlSerializer serializer = new XmlSerializer(typeof(PocketRoot));
      PocketRoot root = (PocketRoot)serializer.Deserialize(stream);

      if (root.Groups != null)
      {
        foreach (PocketGroup group in root.Groups)
        {
          AddGroup(database, group);
        }
      }
    }

    private void AddGroup(XDatabase database, PocketGroup pGroup)
    {
      D.Func();

      if (pGroup != null)
      {
        // A label is created for every group, even one without entries. Names are not checked for
        // duplicates, so two groups with one title give two labels.
        XLabel label = new XLabel.Builder()
          .SetName(pGroup.Title)
          .Build()
          ;

        int labelId = AddToDatabase(database, label);

        if (pGroup.Entries != null)
        {
          // Color and symbol are computed once per group and shared by all its entries.
          string color = GetNextColor();
          string symbol = GetCardSymbol(pGroup.Icon);

          foreach (PocketEntry entry in pGroup.Entries)
          {
            AddEntry(database, entry, color, symbol, labelId);
          }
        }
      }
    }

    private void AddEntry(XDatabase database, PocketEntry pEntry,
      string color, string symbol, int labelId)
    {
      D.Func();

      if (pEntry != null)
      {
        XCard.Builder builder = new XCard.Builder()
          .SetTitle(pEntry.Title)
          .SetNotes(pEntry.Notes)
          .SetSymbol(symbol)
          .ResetUseWebsiteIcon()
          .SetColor(color)
          ;

        if (pEntry.Fields != null)
        {
          foreach (PocketField field in pEntry.Fields)
          {
            if (field != null)
            {
              builder.AddField(field.Title, field.Value, GetFieldType(field.Title, field.IsHidden));
            }
          }
        }

        builder.AddLabel(labelId);

        AddToDatabase(database, builder.Build());
      }
    }

    /// <summary>
    /// A hidden field is always typed password, whatever its name; otherwise the type is guessed
    /// from the title.
    /// </summary>
    private static string GetFieldType(string name, bool isHidden)
    {
      if (isHidden)
      {
        return "password";
      }
      else
      {
        return GuessFieldType(name);
      }
    }

    private static string GetCardSymbol(string icon)
    {
      int symbolIndex;

      // "icon12" yields 12 and GetCardSymbol(12, SYMBOLS). A null icon, another prefix, or a
      // non-numeric rest such as "iconX" returns null, so no symbol is set from the icon.
      if (icon != null && icon.StartsWith("icon") && int.TryParse(icon.Substring(4), out symbolIndex))
      {
        return GetCardSymbol(symbolIndex, SYMBOLS);
      }

      return null;
    }
  }

}
