/*
 * Imports a Password Padlock text export, read as UTF-16 CSV with its header line skipped. Each
 * row has a fixed layout: title, ID, password, URL, four free fields, a category and notes. The
 * category drives the label, the symbol and the color. Labels and colors are cached by category
 * name, so AddLabel must run before GetCardColor for a row, and Reset clears both caches between
 * imports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Support;

// ReSharper disable InconsistentNaming

namespace TallaTec.Imports
{
    public class PasswordPadlockFormat : ImportFormat
    {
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

            // Encoding.Unicode decodes the file as UTF-16 little-endian.
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Unicode)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };
                parser.ReadLine(); // Skip headers

                while (!parser.EndOfData)
                    try
                    {
                        var ppFields = parser.ReadFields();
                        AddLine(database, ppFields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
            }
        }

        private void AddLine(XDatabase database, string[] ppFields)
        {
            D.Func();

            // A row needs all ten columns, up to notes at index 9; shorter rows are skipped
            // without a card.
            if (ppFields.Length > NOTES_INDEX)
            {
                var label = ppFields[CATEGORY_INDEX];
                // AddLabel assigns the color for a new category, so calling GetCardColor first
                // would give the first row of each category "dark_green".
                var labelId = AddLabel(database, label);
                var color = GetCardColor(label);

                var cardBuilder =
                    new XCard.Builder()
                        .SetTitle(ppFields[TITLE_INDEX])
                        .SetSymbol(GetCardSymbol(label, SYMBOLS))
                        .SetColor(color)
                        .ResetUseWebsiteIcon();

                cardBuilder.AddField("ID", ppFields[ID_INDEX], "login");
                cardBuilder.AddField("Password", ppFields[PASSWORD_INDEX], "password");
                cardBuilder.AddField("URL", ppFields[URL_INDEX], "website");

                // Columns 4 to 7 become "Field 1" to "Field 4" (column 6 gives "Field 3"), all
                // added as text even when empty.
                for (var fieldPos = FIRST_FIELD_INDEX; fieldPos <= LAST_FIELD_INDEX; fieldPos++)
                {
                    var fieldName = $"Field {(fieldPos - FIRST_FIELD_INDEX) + 1}";
                    cardBuilder.AddField(fieldName, ppFields[fieldPos], "text");
                }

                cardBuilder.SetNotes(GetNotesText(ppFields[NOTES_INDEX]));

                if (labelId != 0)
                    cardBuilder.AddLabel(labelId);

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Replaces each _xHHHH_ escape (four uppercase hex digits) with the character of that
        /// code, so "a_x000A_b" becomes "a", a line feed, "b". Lowercase hex digits are not matched
        /// and stay as written.
        /// </summary>
        private string GetNotesText(string text)
        {
            var re = new Regex("(_x[0-9A-F]{4}_)");
            foreach (Match match in re.Matches(text))
            {
                var ch = (char)int.Parse(match.Value.Substring(2, 4), NumberStyles.HexNumber);
                text = text.Replace(match.Value, ch.ToString());
            }

            return text;
        }

        /// <summary>
        /// An empty category gives 0, meaning no label. A new name creates an XLabel and records
        /// its id and next color under the name; a known name returns the cached id.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            var result = 0;

            if (!string.IsNullOrEmpty(name))
                if (!_labelIds.ContainsKey(name))
                {
                    var label = new XLabel.Builder().SetName(name).Build();
                    result = AddToDatabase(database, label);

                    _labelIds.Add(name, result);
                    _colors.Add(name, GetNextColor());
                }
                else
                {
                    result = _labelIds[name];
                }

            return result;
        }

        private string GetCardColor(string labelName)
        {
            return !string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName) ? _colors[labelName] : "dark_green";
        }

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private const string NAME = "Password Padlock";
        private const string DEFAULT_EXT = ".txt";

        private const string EXPORT_INSTRUCTION = @"- Start Password Padlock app on your computer
- Enter your password and log in
- Select 'Defaults' in the menu
- Press 'Export Txt File' button
- Save the resulting TXT file";

        private const int TITLE_INDEX = 0;
        private const int ID_INDEX = 1;
        private const int PASSWORD_INDEX = 2;
        private const int URL_INDEX = 3;
        private const int FIRST_FIELD_INDEX = 4;
        private const int LAST_FIELD_INDEX = 7;
        private const int CATEGORY_INDEX = 8;
        private const int NOTES_INDEX = 9;

        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "banking/financial", "bank" },
            { "software", "cd" },
            { "credit cards", "credit_card" }
        };
    }
}
