/*
 * Imports PassWallet CSV exports, which come as several files, one per record type. Multiselect
 * lets the user pick them together, and Convert is called with each file's name. The first row of
 * a file is its header; every later row becomes one card titled by its first column, with the
 * other columns named by their headers. Each file gets its own color, so cards from the same file
 * share it until Reset clears the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Support;

// ReSharper disable InconsistentNaming

namespace TallaTec.Imports
{
    public class PassWalletFormat : ImportFormat
    {
        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override bool Multiselect => true;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            D.Func();

            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream, string fileName)
        {
            D.Func();

            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                // Read once per file; these headers name the columns of every data row that
                // follows.
                var pwHeaders = parser.ReadFields();
                while (!parser.EndOfData)
                    try
                    {
                        var pwFields = parser.ReadFields();
                        AddLine(database, pwHeaders, pwFields, fileName);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
            }
        }

        private void AddLine(XDatabase database, string[] pwHeaders, string[] pwFields, string fileName)
        {
            D.Func();

            // Only columns present in both header and row are used, so extra values or missing
            // trailing columns are silently ignored.
            var fieldCount = Math.Min(pwHeaders.Length, pwFields.Length);
            if (fieldCount >= 1)
            {
                var cardBuilder =
                    new XCard.Builder()
                        .SetTitle(pwFields[0])
                        .SetColor(GetCardColor(fileName))
                        .ResetUseWebsiteIcon();

                // Column 0 is already the title, so fields start at column 1.
                for (var fieldPos = 1; fieldPos < fieldCount; fieldPos++)
                    // ReSharper disable once ConvertIfStatementToSwitchStatement
                    if (pwHeaders[fieldPos] == "Notes")
                    {
                        cardBuilder.SetNotes(pwFields[fieldPos]);
                    }
                    else if (pwHeaders[fieldPos].EndsWith(DATE_SUFFIX) && pwFields[fieldPos].Length == 6)
                    {
                        // Reached for a header ending in "(MMYYYY)" with a six-character value:
                        // header "Expiry(MMYYYY)" with value "042030" gives field "Expiry" with
                        // value "04/2030". Other lengths fall to the generic branch under the full
                        // header.
                        var fieldName = pwHeaders[fieldPos].Substring(0, pwHeaders[fieldPos].Length - DATE_SUFFIX.Length);
                        var fieldValue = $"{pwFields[fieldPos].Substring(0, 2)}/{pwFields[fieldPos].Substring(2)}";

                        cardBuilder.AddField(fieldName, fieldValue, "date");
                    }
                    else
                    {
                        cardBuilder.AddField(pwHeaders[fieldPos], pwFields[fieldPos], GuessFieldType(pwHeaders[fieldPos]));
                    }

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// The first call for a file name draws the next color and caches it, so later rows of that
        /// file reuse it; an empty name gets "dark_green", uncached.
        /// </summary>
        private string GetCardColor(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                if (!_colors.ContainsKey(fileName))
                    _colors[fileName] = GetNextColor();

                return _colors[fileName];
            }

            return "dark_green";
        }

        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private const string NAME = "PassWallet";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION = @"- Start PassWallet app on your phone
- Enter your password and log in
- Click the menu and open Settings
- Click 'Export Data' and select a record type to export
- Do this again for every record type
- Several (one per category) CSV files will be saved to the 'PasswordWallet/exports/' folder on the external storage
- Copy all the exported CSV files to a computer

Note: Select all the CSV files on the next step (press-and-hold Ctrl + left mouse click)";

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;

        private const string DATE_SUFFIX = "(MMYYYY)";
    }
}
