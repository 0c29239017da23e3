/*
 * Imports a PINs text export written with comma separators and quoted texts. The header line is
 * skipped, then each row of at least nine columns becomes one card: column 0 is the category, 1
 * the title, 2 to 7 six fixed fields, and 8 the notes. Categories become labels created once per
 * name, each with its own color, which the card takes. A row that fails to parse is logged and
 * skipped.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

#endregion

namespace TallaTec.Imports
{
    public class PINsFormat : ImportFormat
    {
        private const string NAME = "PINs";

        private const string DEFAULT_EXT = ".txt";

        private const string EXPORT_INSTRUCTION =
            "- Start PINs app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export text file...' in the menu\r\n" +
            "- Set comma (,) as 'Fields separator'\r\n" +
            "- Mark 'Quote texts' check box\r\n" +
            "- Save the resulting .TXT file";

        private const int CATEGORY_INDEX = 0;

        private const int TITLE_INDEX = 1;

        private const int FIRST_FIELD_INDEX = 2;

        private const int NOTES_INDEX = 8;

        /// <summary>
        /// The six names correspond in order to columns 2 through 7; GuessFieldType receives the
        /// name as written here, while the visible field name comes from StringModel.GetString.
        /// </summary>
        private static readonly string[] FIELD_NAMES = {
            "login_field", "password_field", "url_field", "Custom",
            "Start date", "Expires"
        };


        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters    = new[] {","};
                // Consumes the header line without splitting it, so the loop sees data rows only.
                parser.ReadLine();
                while (!parser.EndOfData)
                {
                    try
                    {
                        var pinFields = parser.ReadFields();
                        AddLine(database, pinFields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] pinFields)
        {
            D.Func();
            // Rows of nine or fewer columns are silently dropped, and any columns after the notes
            // column are ignored.
            if (pinFields.Length > NOTES_INDEX)
            {
                var builder = new XCard.Builder().SetTitle(pinFields[TITLE_INDEX]);

                for (var f = 0; f < FIELD_NAMES.Length; f++)
                {
                    var fieldName  = FIELD_NAMES[f];
                    var fieldValue = pinFields[FIRST_FIELD_INDEX + f];
                    // Every one of the six fields is added even when its value is empty.
                    builder.AddField(StringModel.GetString(fieldName), fieldValue, GuessFieldType(fieldName));
                }
                // Handle notes
                var notes = pinFields[NOTES_INDEX].Replace("||", "\n");
                // "||" in the notes column marks a line break, so "a||b" is stored as "a", a
                // newline, then "b".
                builder.SetNotes(notes);
                // An empty category returns 0, so the card gets no label and keeps the builder's
                // default color.
                var labelId = AddLabel(database, pinFields[CATEGORY_INDEX]);
                if (labelId != 0)
                {
                    builder.AddLabel(labelId).SetColor(GetCardColor(pinFields[CATEGORY_INDEX]));
                }
                builder.ResetUseWebsiteIcon();
                AddToDatabase(database, builder.Build());
            }
        }

        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                var item = new XLabel.Builder().SetName(name)
                    .Build();
                labelId = AddToDatabase(database, item);
                _labelIds.Add(name, labelId);
                _colors.Add(name, GetNextColor());
            }
            else
            {
                labelId = _labelIds[name];
            }
            return labelId;
        }

        /// <summary>
        /// Falls back to "dark_green" when the name is empty or no color has been registered for
        /// it.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }
            return "dark_green";
        }
    }
}
