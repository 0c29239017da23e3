/*
 * Imports a Password Safe XML export. PasswordSafeRoot and PasswordSafeEntry mirror the file for
 * XmlSerializer, and Convert feeds each deserialized entry to AddEntry. AddEntry builds one
 * website card with username, password, URL and email fields, plus at most one label taken from
 * the entry's group. Labels and their colors are cached by group name on the instance until Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
  /// <summary>
  /// The entries array stays null when the file has no entry elements, which Convert checks before
  /// looping.
  /// </summary>
  [XmlRoot("passwordsafe")]
  public sealed class PasswordSafeRoot
  {
    [XmlElement("entry")]
    public PasswordSafeEntry[] entries { get; set; }
  }

  /// <summary>
  /// Child elements are matched to these lower-case property names; only id comes from an
  /// attribute.
  /// </summary>
  public sealed class PasswordSafeEntry
  {
    [XmlAttribute("id")]
    public int id { get; set; }

    public string group { get; set; }

    public string title { get; set; }

    public string username { get; set; }

    public string password { get; set; }

    public string url { get; set; }

    public string notes { get; set; }

    public string email { get; set; }

  }

  public class PasswordSafeFormat : ImportFormat
  {
    private const string NAME = "Password Safe (pwsafe.org)";
    private const string DEFAULT_EXT = null;

    private const string EXPORT_INSTRUCTION =
      "- Start Password Safe app on your computer\r\n"
      + "- Enter your password and log in\r\n"
      + "- Select 'File' > 'Export To' > 'XML format...' in the menu\r\n"
      + "- Select a location and a file name\r\n"
      + "- Enter your password again and press 'Export XML' button\r\n"
      + "- Save the resulting XML file";

    private Dictionary<string, int> _labelIds = new Dictionary<string, int>();
    private Dictionary<string, string> _colors = new Dictionary<string, string>();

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

    public override void Reset()
    {
      D.Func();
      _labelIds.Clear();
      _colors.Clear();
    }

    public override void Convert(XDatabase database, Stream stream)
    {
      D.Func();

      XmlSerializer serializer = new XmlSerializer(typeof(PasswordSafeRoot));
      PasswordSafeRoot root = (PasswordSafeRoot)serializer.Deserialize(stream);

      if (root.entries != null)
      {
        foreach (PasswordSafeEntry entry in root.entries)
        {
          AddEntry(database, entry);
        }
      }
    }

    private void AddEntry(XDatabase database, PasswordSafeEntry psEntry)
    {
      D.Func();

      // Null entries in the array are skipped.
      if (psEntry != null)
      {
        // The whole group text becomes one label name, not split into parts. AddLabel must run
        // before GetCardColor, because a group's color is registered only on first sight;
        // otherwise the first card of each group would get dark_green.
        int labelId = AddLabel(database, psEntry.group);

        XCard.Builder builder = new XCard.Builder()
          .SetTitle(psEntry.title)
          .SetSymbol("web_site")
          .SetColor(GetCardColor(psEntry.group))
          .ResetUseWebsiteIcon()
          .SetNotes(psEntry.notes)
          ;

        AddField(builder, "Username", psEntry.username);
        AddField(builder, "Password", psEntry.password);
        AddField(builder, "URL", psEntry.url);
        AddField(builder, "Email", psEntry.email);

        // A zero id means the group was empty or null, so the card gets no label.
        if (labelId != 0)
        {
          builder.AddLabel(labelId);
        }

        AddToDatabase(database, builder.Build());
      }
    }

    private static void AddField(XCard.Builder b, string name, string value)
    {
      b.AddField(name, value, GuessFieldType(name));
    }


    /// <summary>
    /// Returns the cached id for a known name; otherwise it creates the label, stores the id and
    /// draws its color. Empty or null names return 0.
    /// </summary>
    private int AddLabel(XDatabase database, string labelName)
    {
      D.Func();

      if (!string.IsNullOrEmpty(labelName))
      {
        int labelId;

        if (!_labelIds.ContainsKey(labelName))
        {
          XLabel label = new XLabel.Builder()
            .SetName(labelName)
            .Build()
            ;

          labelId = AddToDatabase(database, label);
          _labelIds.Add(labelName, labelId);
          _colors.Add(labelName, GetNextColor());

        }
        else
        {
          labelId = _labelIds[labelName];
        }

        return labelId;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Falls back to dark_green for empty or unregistered group names.
    /// </summary>
    private string GetCardColor(string labelName)
    {
      if (!string.IsNullOrEmpty(labelName))
      {
        if (_colors.ContainsKey(labelName))
        {
          return _colors[labelName];
        }
      }

      return "dark_green";
    }

  }
}
