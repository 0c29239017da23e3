/*
 * Imports a tab-separated 1PW export into the database, one card per row, with every row including
 * the first handed to AddLine. For each row AddLine first registers the category column as a label
 * through AddLabel, then builds a card whose color comes from GetCardColor and whose symbol comes
 * from the category through the SYMBOLS table. _labelIds and _colors remember each category seen
 * during one import, so repeated categories share one label and one color; Reset clears them
 * between imports. A row that throws is passed to D.Error and skipped.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class OnePWFormat : ImportFormat
    {
        private const string NAME = "1PW";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
"- Start 1PW app on your computer\r\n" +
"- Enter your password and log in\r\n" +
"- Select 'Datenbank' > 'Exportieren' > 'als CSV...' in the menu\r\n" +
"- Keep 'TAB' separator\r\n" +
"- Mark 'In Anführungszeichen setzen' check box\r\n" +
"- Press OK and then '>>' to export all data fields\r\n" +
"- Save the resulting CSV file";

        /// <summary>
        /// Column layout: notes at 5, a second password at 6, the category at 8 and a packed list
        /// of extra fields at 9; columns 4 and 7 are not read.
        /// </summary>
        private const int TITLE_INDEX = 0;
        private const int USER_NAME_INDEX = 1;
        private const int PASSWORD_1_INDEX = 2;
        private const int URL_INDEX = 3;
        private const int NOTES_INDEX = 5;
        private const int PASSWORD_2_INDEX = 6;
        private const int CATEGORY_INDEX = 8;
        private const int EXTRA_FIELDS_INDEX = 9;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();
        /// <summary>
        /// Category names matched against this table are passed with it to GetCardSymbol to pick
        /// the card's symbol; it is static and shared by all instances.
        /// </summary>
        static private readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "E-Mail", "email" }, { "Bank", "bank" }, { "Internet", "web_site" }, { "Telefon", "phone" }, { "Provider", "user" }, { "Software", "cd" }
        };

        public override void Reset()
        {
            D.Func();

            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            // Decodes with Encoding.Default rather than UTF-8 and splits fields on tabs.
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "\t" };

                while (!parser.EndOfData)
                {
                    try
                    {
                        var fields = parser.ReadFields();

                        AddLine(database, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] opwFields)
        {
            D.Func();

            // A row needs at least ten fields so that EXTRA_FIELDS_INDEX 9 exists; shorter rows
            // are ignored without reaching D.Error.
            if (opwFields.Length > EXTRA_FIELDS_INDEX)
            {
                var category = opwFields[CATEGORY_INDEX];
                // The label must be created before the card is built, because GetCardColor only
                // finds a category's color after AddLabel has stored it in _colors.
                var labelId = AddLabel(database, category);

                var builder = new XCard.Builder()
                    .SetTitle(opwFields[TITLE_INDEX])
                    .SetColor(GetCardColor(category))
                    .SetSymbol(GetCardSymbol(category, SYMBOLS, false))
                    .SetUseWebsiteIcon()
                    .SetNotes(opwFields[NOTES_INDEX]);

                builder.AddField("User/ID", opwFields[USER_NAME_INDEX], "login");
                builder.AddField("1.Passwort", opwFields[PASSWORD_1_INDEX], "password");
                builder.AddField("Url/Programm", opwFields[URL_INDEX], "website");
                builder.AddField("2.Passwort", opwFields[PASSWORD_2_INDEX], "password");

                if (!string.IsNullOrEmpty(opwFields[EXTRA_FIELDS_INDEX]))
                {
                    // The packed column is split on '|' and read in groups of four, taking the
                    // second item as label and the third as value; e.g. "a|Pin|1234|b|c|Tag|x|d"
                    // gives fields Pin=1234 and Tag=x, and with nine items the ninth is ignored
                    // because 9 / 4 is 2.
                    var count = opwFields[EXTRA_FIELDS_INDEX].Split('|');
                    for (var i = 0; i < count.Length / 4; i++)
                    {
                        builder.AddField(count[i * 4 + 1], count[i * 4 + 2], "text");
                    }
                }

                // A label id of 0 means the category was empty, so the card gets no label.
                if (labelId != 0)
                {
                    builder.AddLabel(labelId);
                }

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Returns 0 for a null or empty category. Otherwise it creates a label the first time a
        /// name is seen and records its id and the next color from GetNextColor together, so
        /// _labelIds and _colors always hold the same keys. Names are compared exactly, so "Bank"
        /// and "bank" become two labels.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }

            int id;

            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder().SetName(name).Build();
                id = AddToDatabase(database, label);

                _labelIds.Add(name, id);
                _colors.Add(name, GetNextColor());
            }
            else
            {
                id = _labelIds[name];
            }

            return id;
        }

        /// <summary>
        /// Falls back to dark_green when the category is empty or has no stored color.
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
