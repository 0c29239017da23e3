/*
 * Imports a Passwords Plus CSV export. Convert reads every row and passes only record rows, as
 * IsRecordLine decides, to AddLine. AddLine makes one card from the fixed title and label columns,
 * a run of field triples (name, value, password flag) and a final notes column. Labels and their
 * colors are cached by name on the instance until Reset.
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
  public class PasswordsPlusFormat : ImportFormat
  {
    private const string NAME = "Passwords Plus";
    private const string DEFAULT_EXT = ".csv";

    private const string EXPORT_INSTRUCTION =
      "- Start Passwords Plus app on your computer\r\n"
      + "- Enter your password and log in\r\n"
      + "- Select 'File' > 'Export...' in the menu\r\n"
      + "- Save the resulting CSV file";

    private const int LINE_TYPE_INDEX = 0;
    private const int TITLE_INDEX = 1;
    private const int LABEL_INDEX = 2;
    private const int FIRST_FIELD_INDEX = 3;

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

        // No header is skipped; IsRecordLine filters out any row that is not a record.
        while (!pgParser.EndOfData)
        {
          try
          {
            string[] ppFields = pgParser.ReadFields();
            if (IsRecordLine(ppFields))
            {
              AddLine(database, ppFields);
            }
          }
          catch (Exception ex)
          {
            D.Error(ex);
          }
        }
      }
    }

    private static bool IsRecordLine(string[] ppFields)
    {
      // A record row has more than three columns and the text "0" in its first column.
      return ppFields.Length > FIRST_FIELD_INDEX && ppFields[LINE_TYPE_INDEX] == "0";
    }

    private void AddLine(XDatabase database, string[] ppFields)
    {
      D.Func();

      string labelName = ppFields[LABEL_INDEX];

      // AddLabel has no empty check of its own, so empty names are filtered here. It also runs
      // before GetCardColor, so the label's color exists when the card is colored.
      int labelId = string.IsNullOrEmpty(labelName) ? 0 : AddLabel(database, labelName);

      XCard.Builder builder = new XCard.Builder()
        .SetTitle(ppFields[TITLE_INDEX])
        .SetColor(GetCardColor(labelName))
        .ResetUseWebsiteIcon()
        .SetNotes(ppFields[ppFields.Length - 1])
        ;

      // The columns after the label, minus the final notes column, are read as triples. With 10
      // columns, (10 - 4) / 3 = 2, giving fields at 3–5 and 6–8 and notes at 9. With 11 columns
      // integer division still gives 2, and column 9 goes unread.
      int fieldCount = (ppFields.Length - (FIRST_FIELD_INDEX + 1)) / 3;
      for (int i = 0; i < fieldCount; i++)
      {
        // A flag column of "1" makes the field a password; otherwise the type is guessed from its
        // name.
        builder.AddField(
          ppFields[FIRST_FIELD_INDEX + i * 3], 
          ppFields[FIRST_FIELD_INDEX + i * 3 + 1],
          ppFields[FIRST_FIELD_INDEX + i * 3 + 2] == "1" ? "password" : GuessFieldType(ppFields[FIRST_FIELD_INDEX + i * 3])
        );
      }

      if (!string.IsNullOrEmpty(labelName))
      {
        builder.AddLabel(labelId);
      }

      AddToDatabase(database, builder.Build());
    }

    private int AddLabel(XDatabase database, string name)
    {
      D.Func();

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
