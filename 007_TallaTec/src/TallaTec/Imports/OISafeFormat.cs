/*
 * Imports the CSV file exported by OI Safe, whose columns are category, title, URL, login,
 * password and notes. Convert discards the first line, then passes each row to AddLine, which
 * turns the category into a label through AddLabel and maps the remaining values by position.
 * Label ids and colors are cached per category name in two dictionaries that persist across the
 * rows of an import and are cleared by Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class OISafeFormat : ImportFormat
    {
        private const string NAME = "OI Safe";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
                "- Start OI Safe app on your phone\r\n" +
                "- Enter your password and log in\r\n" +
                "- Select 'Export Database' in the menu\r\n" +
                "- Copy the resulting 'oisafe.csv' file to your computer";

        /// <summary>
        /// Column positions; columns 2 to 4 are taken in the order of FIELD_NAMES.
        /// </summary>
        private const int CATEGORY_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int FIRST_FIELD_INDEX = 2;
        private const int NOTES_INDEX = 5;

        /// <summary>
        /// Caption keys for columns 2, 3 and 4; each key is also what GuessFieldType receives.
        /// </summary>
        private static readonly string[] FIELD_NAMES = { "url_field", "login_field", "password_field" };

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

            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };
                // Skips the header row before any data row is read.
                parser.ReadLine();

                while (!parser.EndOfData)
                {
                    // A failing row is caught so the rest of the file still imports.
                    try
                    {
                        var oisFields = parser.ReadFields();
                        AddLine(database, oisFields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private void AddLine(XDatabase database, string[] oisFields)
        {
            D.Func();

            // Rows with fewer than two values, which have no title column, produce no card.
            if (oisFields.Length >= 2)
            {
                var labelName = oisFields[CATEGORY_INDEX];
                var labelId = AddLabel(database, labelName);
                var cardBuilder = new XCard.Builder()
                    .SetTitle(oisFields[TITLE_INDEX])
                    .SetColor(GetCardColor(labelName))
                    .SetSymbol("web_site")
                    .ResetUseWebsiteIcon();

                // i runs from 2 to 4 and i - 2 picks the caption key: column 2 uses "url_field"
                // and column 4 "password_field". A row of four values gets only URL and login
                // fields.
                for (var i = FIRST_FIELD_INDEX; i < FIRST_FIELD_INDEX + FIELD_NAMES.Length; i++)
                {
                    if (i < oisFields.Length)
                    {
                        cardBuilder.AddField(StringModel.GetString(FIELD_NAMES[i - FIRST_FIELD_INDEX]), oisFields[i],
                            GuessFieldType(FIELD_NAMES[i - FIRST_FIELD_INDEX]));
                    }
                }

                // Notes come from the sixth column only when the row has one; any values after it
                // are ignored.
                if (oisFields.Length > NOTES_INDEX)
                {
                    cardBuilder.SetNotes(oisFields[NOTES_INDEX]);
                }

                if (labelId != 0)
                {
                    cardBuilder.AddLabel(labelId);
                }

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Returns the cached id for a category, or creates the label and draws a color on first
        /// sight; an empty category returns 0 and the card stays unlabeled.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            if (string.IsNullOrEmpty(name))
                return 0;

            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                var xLabel = new XLabel.Builder().SetName(name).Build();
                labelId = AddToDatabase(database, xLabel);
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
        /// Cards whose category has no recorded color get "dark_green".
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if(!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
                return _colors[labelName];

            return "dark_green";
        }
    }
}
