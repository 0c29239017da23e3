/*
 * Imports a Password Gorilla CSV export. Convert skips the header row and passes each further row
 * to AddLogin, which builds a website card with URL, username and password fields. AddLogin also
 * attaches one label for each dot-separated part of the group column. AddLabel creates each label
 * name once and gives it a color. Both maps live on the instance and only Reset clears them, so
 * labels persist across Convert calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using TallaTec.Database.Xml;
using TallaTec.Support;

using Microsoft.VisualBasic.FileIO;

namespace TallaTec.Imports
{
  public class PasswordGorillaFormat : ImportFormat
  {
    private const string NAME = "Password Gorilla";
    private const string DEFAULT_EXT = ".csv";

    private const string EXPORT_INSTRUCTION =
      "- Start Password Gorilla app on your computer\r\n"
      + "- Enter your password and log in\r\n"
      + "- Select 'File' > 'Export...' in the menu\r\n"
      + "- Save the resulting CSV file";

    /// <summary>
    /// Zero-based CSV column positions; column 0 is never read.
    /// </summary>
    private const int GROUP_INDEX = 1;
    private const int TITLE_INDEX = 2;
    private const int URL_INDEX = 3;
    private const int USER_INDEX = 4;
    private const int PASSWORD_INDEX = 5;
    private const int NOTES_INDEX = 6;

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
      using (TextFieldParser pgParser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
      {
        pgParser.TextFieldType = FieldType.Delimited;
        pgParser.Delimiters = new string[] { "," };

        // skip column titles
        pgParser.ReadLine();

        // A row that fails to parse or convert is logged and skipped, and reading goes on with the
        // next row.
        while (!pgParser.EndOfData)
        {
          try
          {
            string[] pgFields = pgParser.ReadFields();
            AddLogin(database, pgFields);
          }
          catch (Exception ex)
          {
            D.Error(ex);
          }
        }
      }
    }

    private void AddLogin(XDatabase database, string[] lpFields)
    {
      D.Func();

      // At least seven columns are needed because NOTES_INDEX is the highest read; shorter rows
      // are ignored.
      if (lpFields.Length > NOTES_INDEX)
      {
        XCard.Builder builder = new XCard.Builder()
          .SetTitle(lpFields[TITLE_INDEX])
          .SetSymbol("web_site")
          .SetColor("dark_green")
          ;

        if (!string.IsNullOrEmpty(lpFields[NOTES_INDEX]))
        {
          // Turns each literal backslash-n pair into a real line break.
          builder.SetNotes(lpFields[NOTES_INDEX].Replace("\\n", "\n"));
        }

        AddField(builder, "URL", lpFields[URL_INDEX]);
        AddField(builder, "Username", lpFields[USER_INDEX]);
        AddField(builder, "Password", lpFields[PASSWORD_INDEX]);

        if (lpFields[GROUP_INDEX] != null)
        {
          // "Web.Mail" gives labels "Web" and "Mail"; empty parts, as in "Web..Mail", make
          // AddLabel return 0 and are skipped.
          string[] labelNames = lpFields[GROUP_INDEX].Split('.');

          foreach (string labelName in labelNames)
          {
            int labelId = AddLabel(database, labelName);

            if (labelId != 0)
            {
              // SetColor runs once per label after the default dark_green, so the last non-empty
              // part's color is the one set last.
              builder.AddLabel(labelId).SetColor(GetCardColor(labelName));
            }
          }
        }

        builder.ResetUseWebsiteIcon();

        AddToDatabase(database, builder.Build());
      }
    }

    private static void AddField(XCard.Builder b, string name, string value)
    {
      b.AddField(name, value, GuessFieldType(name));
    }

    /// <summary>
    /// Returns the cached id for a known name; otherwise it creates the label, stores its id and
    /// draws its color. Empty or null names return 0, meaning no label.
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
    /// Falls back to dark_green for empty names or names AddLabel never registered.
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
