/*
 * Imports Personal Info Keeper CSV exports, where each row holds a name, a type, a
 * backslash-separated path and a value. Reminder rows become standalone note cards. Every other
 * row adds one field to the card keyed by its path, and these builders are collected in
 * _cardBuilders and built only after the whole file is read. Path segments become labels, each
 * created once per name with its own color. All three maps live on the instance, and Multiselect
 * lets several files pass through Convert sharing them until Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Microsoft.VisualBasic.FileIO;

using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
  public class PersonalInfoKeeperFormat : ImportFormat
  {
    private const string NAME = "Personal Info Keeper";
    private const string DEFAULT_EXT = ".csv";

    private const string EXPORT_INSTRUCTION =
      "- Start Personal Info Keeper app on your computer\r\n"
      + "- Enter your password and log in\r\n"
      + "- Select 'File' > 'Export' in the menu\r\n"
      + "- Save the resulting CSV file";

    private const int NAME_INDEX = 0;
    private const int TYPE_INDEX = 1;
    private const int PATH_INDEX = 2;
    private const int VALUE_INDEX = 3;

    /// <summary>
    /// Maps export type names to card field types; unlisted types fall back to text in
    /// GetFieldType.
    /// </summary>
    private static readonly Dictionary<string, string> TYPES = new Dictionary<string, string>()
    {
      { "Text", "text"}, { "Link", "website" }, { "Password", "password" }
    };

    private Dictionary<string, int> _labelIds = new Dictionary<string, int>();
    private Dictionary<string, string> _colors = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by the raw path text, so "A\B" and "\A\B" split alike but make separate cards.
    /// </summary>
    private Dictionary<string, XCard.Builder> _cardBuilders = new Dictionary<string, XCard.Builder>();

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

    public override bool Multiselect
    {
      get
      {
        return true;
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
      _cardBuilders.Clear();
      _colors.Clear();
    }

    public override void Convert(XDatabase database, Stream stream)
    {
      D.Func();

      // Encoding.Default is the system code page, unlike the UTF-8 used for Password Gorilla and
      // Passwords Plus.
      using (TextFieldParser pgParser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
      {
        pgParser.TextFieldType = FieldType.Delimited;
        pgParser.Delimiters = new string[] { "," };

        while (!pgParser.EndOfData)
        {
          try
          {
            string[] pikFields = pgParser.ReadFields();

            // Rows with one column are skipped; rows with two or three fail on the path or value
            // index and are logged below.
            if (pikFields.Length > TYPE_INDEX)
            {
              if (pikFields[TYPE_INDEX] == "Reminder")
              {
                AddReminder(database, pikFields);
              }
              else
              {
                AddField(database, pikFields);
              }
            }
          }
          catch (Exception ex)
          {
            D.Error(ex);
          }
        }
      }

      // Cards are built only after every row is read, so fields from anywhere in the file join one
      // card. Convert does not empty _cardBuilders; only Reset does.
      foreach (XCard.Builder builder in _cardBuilders.Values)
      {
        builder.ResetUseWebsiteIcon();
        AddToDatabase(database, builder.Build());
      }
    }

    /// <summary>
    /// Every path segment, including the last, becomes a label: "Home\Notes" gives labels Home and
    /// Notes.
    /// </summary>
    private void AddReminder(XDatabase database, string[] pikFields)
    {
      D.Func();

      string[] pathParts = pikFields[PATH_INDEX].Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
      if (pathParts.Length > 0)
      {
        XCard.Builder builder = new XCard.Builder()
          .SetTitle(pikFields[NAME_INDEX])
          .SetType("note")
          .SetColor("dark_green")
          .ResetUseWebsiteIcon()
          .SetNotes(pikFields[VALUE_INDEX])
          ;

        for (int i = 0; i < pathParts.Length; i++)
        {
          int labelId = AddLabel(database, pathParts[i]);
          // The color lookup depends on AddLabel having just registered the name. SetColor runs
          // once per segment, so the last segment's color is the one set last.
          builder.AddLabel(labelId).SetColor(_colors[pathParts[i]]);
        }

        builder.ResetUseWebsiteIcon();
        AddToDatabase(database, builder.Build());
      }
    }

    /// <summary>
    /// Callers pass segments split with RemoveEmptyEntries, so names here are never empty.
    /// </summary>
    private int AddLabel(XDatabase database, string name)
    {
      int labelId;

      if (!_labelIds.ContainsKey(name))
      {
        XLabel label = new XLabel.Builder()
          .SetName(name)
          .Build()
          ;

        labelId = AddToDatabase(database, label);
        _labelIds.Add(name, labelId);
        _colors.Add(name, GetNextColor());

      }
      else
      {
        labelId = _labelIds[name];
      }

      return labelId;
    }

    private void AddField(XDatabase database, string[] pikFields)
    {
      D.Func();

      string[] pathParts = pikFields[PATH_INDEX].Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
      if (pathParts.Length > 0)
      {
        XCard.Builder builder;

        // On the first row for a path, the title comes from the last segment and labels from the
        // segments before it. For example, "Personal\Bank\Checking" gives card "Checking" labelled
        // Personal and Bank, and a one-segment path stays unlabelled and green.
        if (!_cardBuilders.ContainsKey(pikFields[PATH_INDEX]))
        {
          builder = new XCard.Builder()
            .SetTitle(pathParts[pathParts.Length - 1])
            .SetColor("green")
            ;

          _cardBuilders.Add(pikFields[PATH_INDEX], builder);

          for (int i = 0; i < pathParts.Length - 1; i++)
          {
            int labelId = AddLabel(database, pathParts[i]);
            builder.AddLabel(labelId).SetColor(_colors[pathParts[i]]);
          }
        }
        else
        {
          builder = _cardBuilders[pikFields[PATH_INDEX]];
        }

        builder.AddField(
          pikFields[NAME_INDEX],
          pikFields[VALUE_INDEX],
          GetFieldType(pikFields[TYPE_INDEX], pikFields[NAME_INDEX])
        );
      }

    }

    /// <summary>
    /// Password and Link map straight to password and website. Text and unknown types such as
    /// "Memo" fall back to GuessFieldType on the field name.
    /// </summary>
    private static string GetFieldType(string pikType, string name)
    {
      string type;
      if (!TYPES.TryGetValue(pikType, out type))
      {
        type = "text";
      }

      if (type == "text")
      {
        return GuessFieldType(name);
      }

      return type;
    }
  }
}
