/*
 * Turns semicolon-separated exports into cards. The first line supplies the field names. Every
 * later row becomes one card, with its title from column 1, its other columns as named fields, and
 * its folder path from column 0 as labels. Several files may be selected, and the label and colour
 * maps live on the instance. A folder name met in one file therefore reuses its label and colour
 * in the next file until Reset clears both maps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    public class PasswordSafeDeFormat : ImportFormat
    {
        #region Constants

        private const string NAME = "Password Safe (passwordsafe.de)";
        private const string DEFAULT_EXT = ".csv";

        #region Instruction

        private const string EXPORT_INSTRUCTION =
            @"- Start Password Safe and Repository app on your computer
- Enter your password and log in
- Select 'File' > 'Export' in the menu
- Select 'Comma-separated values' format
- Choose a file location
- Keep the default format settings: semicolon separator, double qoutes enclosing
- Select one data category and export it
- Repeat this procedure for every data category

Note: Select all the CSV files on the next step (press-and-hold Ctrl + left mouse click)";
        #endregion

        #endregion


        /// <summary>
        /// Maps a folder segment name to the label id returned when that name was first added, so
        /// each name creates only one label per import run.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Holds the colour picked once per label name when the label is created; every card in
        /// that folder gets it.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private const int FOLDER_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int FIRST_FIELD_INDEX = 2;

        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            {"EMail", "email"},
            {"Homebanking", "bank"},
            {"Internet", "web_site"},
            {"Mobile phone", "phone"},
            {"Passwords", "lock"},
            {"Software Licenses", "cd"}
        };

        public override string Name
        {
            get { return NAME; }
        }
        public override string DefaultExt
        {
            get { return DEFAULT_EXT; }
        }
        public override bool Multiselect
        {
            get { return true; }
        }
        public override string ExportInstruction
        {
            get { return EXPORT_INSTRUCTION; }
        }

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream, string fileName)
        {
            D.Func();

            // Encoding.Default is the system ANSI code page on .NET Framework, so text is decoded
            // in that code page unless the file starts with a byte order mark.
            using (var reader = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                reader.TextFieldType = FieldType.Delimited;
                reader.Delimiters = new[] { ";" };

                // The first row is consumed here as column headers and never becomes a card; its
                // entries name the fields of every later row.
                var headerFields = reader.ReadFields();

                while (!reader.EndOfData)
                {
                    // Each row has its own try, so an exception while reading or adding one row
                    // does not stop the rows after it.
                    try
                    {
                        var cardFields = reader.ReadFields();
                        AddLine(database, headerFields, cardFields);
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

            // Only columns present in both the header and the row are used. Example: 5 headers and
            // a 4-column row give n = 4, so columns 2 and 3 become fields and the fifth header is
            // ignored. If n is below 2 there is no folder and title, and the row is dropped.
            var n = Math.Min(psrHeaders.Length, psrFields.Length);
            if (n >= 2) {
                var builder = new XCard.Builder().
                    SetTitle(psrFields[TITLE_INDEX]);

                for (var i = FIRST_FIELD_INDEX; i < n; ++i) {
                    builder.AddField(psrHeaders[i], psrFields[i], GuessFieldType(psrHeaders[i]));
                }

                // Folder paths use '>>' between levels, and the loop starts at 1 to skip the first
                // level. Example: 'Root >> Internet >> Shops' splits into 'Root ', ' Internet '
                // and ' Shops'. That gives the trimmed labels Internet and Shops, and each one is
                // looked up in SYMBOLS and in the colour map.
                var labels = psrFields[FOLDER_INDEX].Split(new[] { ">>" }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 1; i < labels.Length; i++) {
                    var labelName = labels[i].Trim();
                    var labelId = AddLabel(database, labelName);
                    // Zero means no label was made, for example when the segment is empty after
                    // trimming, so nothing is attached to the card.
                    if (labelId != 0) {
                        builder.AddLabel(labelId).
                            SetSymbol(GetCardSymbol(labelName, SYMBOLS, false)).
                            SetColor(GetCardColor(labelName));
                    }
                }

                builder.SetUseWebsiteIcon();

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Returns the stored id for a known name. Otherwise it adds a new label, stores its id and
        /// assigns it the next colour, so both maps always gain the same keys together. A null or
        /// empty name returns 0 without touching the database.
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();

            var labelId = 0;
            if (!string.IsNullOrEmpty(labelName)) {
                if (!_labelIds.ContainsKey(labelName)) {
                    var label = new XLabel.Builder().
                        SetName(labelName).
                        Build();

                    labelId = AddToDatabase(database, label);
                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelName, GetNextColor());

                } else {
                    labelId = _labelIds[labelName];
                }
            }

            return labelId;
        }

        /// <summary>
        /// Names with no stored colour fall back to dark_green.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName)) {
                return _colors[labelName];
            } else {
                return "dark_green";
            }
        }
    }
}
