/*
 * Imports semicolon-separated exports into an XDatabase, one card per data row. Column 1 is the
 * title, columns from 2 on become fields named by their header, and column 0 holds a
 * ">>"-separated folder path whose parts after the first become labels. Multiselect is true, so
 * several files may be chosen. The label caches persist across Convert calls until Reset, so a
 * category found in several files maps to one label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class PasswordSafeAndRepositoryFormat : ImportFormat
    {
        private const string NAME = "Password Safe and Repository";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start Password Safe and Repository app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export' in the menu\r\n" +
            "- Select 'Comma-separated values' format\r\n" +
            "- Choose a file location\r\n" +
            "- Keep the default format settings: semicolon separator, double qoutes enclosing\r\n" +
            "- Select one data category and export it\r\n" +
            "- Repeat this procedure for every data category\r\n\r\nNote: Select all the CSV files on the next step (press-and-hold Ctrl + left mouse click)";

        /// <summary>
        /// Label name to card symbol, looked up for each label taken from the folder path.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS =
            new Dictionary<string, string>
            {
                {"EMail", "email"},
                {"Homebanking", "bank"},
                {"Internet", "web_site"},
                {"Mobile phone", "phone"},
                {"Passwords", "lock"},
                {"Software Licenses", "cd"}
            };

        /// <summary>
        /// Fixed column positions in every row: folder path, then title, then named fields.
        /// </summary>
        private const int FOLDER_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int FIRST_FIELD_INDEX = 2;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override bool Multiselect => true;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream, string fileName)
        {
            D.Func();

            // Decoded with Encoding.Default, not UTF-8 as the other CSV readers here are.
            using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(new StreamReader(stream, System.Text.Encoding.Default)))
            {
                // https://docs.microsoft.com/en-us/dotnet/api/microsoft.visualbasic.fileio.textfieldparser
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new[] {";"};

                // Header row. Its names label the fields from FIRST_FIELD_INDEX on.
                string[] psrHeaders = parser.ReadFields();

                while (!parser.EndOfData)
                {
                    // A row that throws is passed to D.Error and skipped, and the loop goes on.
                    try
                    {
                        string[] psrFields = parser.ReadFields();
                        AddLine(database, psrHeaders, psrFields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] psrHeaders, string[] psrFields)
        {
            D.Func();

            // Only columns present in both header and row are read. A row needs at least two
            // columns, for folder and title; with exactly two, the card has a title and no fields.
            int count = Math.Min(psrHeaders.Length, psrFields.Length);
            if (count >= (FIRST_FIELD_INDEX))
            {
                var builder = new XCard.Builder().SetTitle(psrFields[TITLE_INDEX]);

                for (var ifi = FIRST_FIELD_INDEX; ifi < count; ifi++)
                {
                    builder.AddField(psrHeaders[ifi], psrFields[ifi], GuessFieldType(psrHeaders[ifi]));
                }

                // "Root >> Internet >> Mail" splits into "Root ", " Internet " and " Mail". The
                // loop starts at index 1, so the first part never becomes a label, and the rest
                // trim to "Internet" and "Mail".
                string[] parts = psrFields[FOLDER_INDEX].Split(new[] {">>"}, StringSplitOptions.RemoveEmptyEntries).ToArray();
    
                for (int ip = 1; ip < parts.Length; ip++)
                {
                    string labelName = parts[ip].Trim();
                    int labelId = AddLabel(database, labelName);
                    // A part of only spaces trims to "" and gets id 0, so it is skipped. Each
                    // accepted label overwrites the symbol and colour, so the last label in the
                    // path decides both.
                    if (labelId != 0)
                    {
                        builder.AddLabel(labelId)
                            .SetSymbol(GetCardSymbol(labelName, SYMBOLS, false))
                            .SetColor(GetCardColor(labelName));
                    }
                }

                builder.ResetUseWebsiteIcon();

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Returns 0 for an empty name. Otherwise it returns the cached id, creating the label and
        /// its colour on the first sighting.
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();

            int labelId = 0;
            if (!string.IsNullOrEmpty(labelName))
            {
                if (!_labelIds.ContainsKey(labelName))
                {
                    var label = new XLabel.Builder().SetName(labelName).Build();
                    labelId = AddToDatabase(database, label);
                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelName, GetNextColor());
                }
                else
                {
                    labelId = _labelIds[labelName];
                }
            }

            return labelId;
        }

        /// <summary>
        /// Falls back to "dark_green" for a name AddLabel never registered.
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
