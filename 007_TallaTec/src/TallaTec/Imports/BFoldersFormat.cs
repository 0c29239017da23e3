/*
 * Imports a B-Folders CSV export. The export holds several sections, each opened by a one-value
 * row ending in a colon (for example "Contacts:") and followed by a row of column headers. Convert
 * walks the rows, remembering the latest section name and header row, and hands every other row to
 * AddLine, which builds one card from header/value pairs. A Folder column becomes a label through
 * AddLabel, which caches label ids and colors per folder name in two dictionaries kept for the
 * whole import and emptied by Reset.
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
    public class BFoldersFormat : ImportFormat
    {
        private const string NAME = "B-Folders";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
                "- Start B-Folders on a phone\r\n" +
                "- Enter your password and log in\r\n" +
                "- Select 'Setting' > 'Export data'\r\n" +
                "- Copy the resulting CSV file to your computer";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Empties both folder caches; without this, a folder name seen in an earlier import would
        /// reuse that import's label id and color.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            // The stream is decoded as UTF-8, and the parser's default quote handling lets quoted
            // values carry commas and line breaks.
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                string bfType = null;
                string[] bfHeaders = null;

                while (!parser.EndOfData)
                {
                    var bfFields = parser.ReadFields();
                    // A row with a single value ending in ':' starts a new section, and the row
                    // right after it becomes that section's header row unless the file ends there.
                    if (bfFields.Length == 1 && bfFields[0].EndsWith(":"))
                    {
                        bfType = bfFields[0];
                        if (!parser.EndOfData)
                        {
                            bfHeaders = parser.ReadFields();
                        }
                    }
                    else
                    {
                        // A data row is read against whichever section name and header row were
                        // seen last.
                        AddLine(database, bfType, bfHeaders, bfFields);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a folder name to the label created for it, so each distinct name, compared
        /// case-sensitively, yields one label per import.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Maps a folder name to the color drawn when its label was created, so all cards in one
        /// folder share a color.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        /// <summary>
        /// Keys are the exact section row text, colon included; the map goes to GetCardSymbol
        /// together with the current section name.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
                { "Contacts:", "user" },
                { "Credit cards:", "credit_card" },
                { "Login passwords:", "lock" },
                { "Bookmarks:", "web_site" },
                { "Notes:", "default" },
                { "Cards:", "default" },
                { "Tasks:", "default" },
                { "Journal entries:", "default" }
        };

        /// <summary>
        /// Builds one card from a data row by pairing each value with the header at the same
        /// position.
        /// </summary>
        private void AddLine(XDatabase database, string bfType, string[] bfHeaders, string[] bfFields)
        {
            D.Func();

            var cardBuilder = new XCard.Builder().SetSymbol(GetCardSymbol(bfType, SYMBOLS, false));
            // Only positions present in both arrays are used: with 5 headers and 3 values the last
            // two headers are ignored, and values beyond the headers are dropped.
            var length = Math.Min(bfHeaders.Length, bfFields.Length);
            for (var i = 0; i < length; i++)
            {
                var header = bfHeaders[i];
                var value = bfFields[i];
                // The first column always supplies the title, whatever its header.
                if (i == 0)
                {
                    // For a first-column Note, the title is its first non-empty line and the whole
                    // text becomes the notes; "\r\nWi-Fi\r\nkey 42" gives the title "Wi-Fi".
                    if (header == "Note")
                    {
                        var firstLine = value.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        if (firstLine.Length > 0)
                        {
                            cardBuilder.SetTitle(firstLine[0]);
                        }

                        cardBuilder.SetNotes(value);
                    }
                    else
                    {
                        cardBuilder.SetTitle(value);
                    }
                }
                else if (header == "Note")
                {
                    cardBuilder.SetNotes(value);
                }
                else if (header == "Folder")
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Only the last segment of a nested path is kept, so "Home > Work "
                        // becomes "Work".
                        var start = value.LastIndexOf('>');
                        if (start >= 0)
                            value = value.Substring(start + 1).Trim();

                        var labelId = AddLabel(database, value);
                        // A zero id means the trimmed name was empty, as with "Home >", so the
                        // card gets neither label nor color; cards without a folder get no color
                        // here at all.
                        if (labelId != 0)
                        {
                            cardBuilder.AddLabel(labelId).SetColor(GetCardColor(value));
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(header))
                {
                    // Columns with an empty header are skipped; the rest become fields whose type
                    // GuessFieldType derives from the header.
                    cardBuilder.AddField(header, value, GuessFieldType(header));
                }
            }

            cardBuilder.ResetUseWebsiteIcon();
            AddToDatabase(database, cardBuilder.Build());
        }

        /// <summary>
        /// Returns the cached id for a folder name, or on first use creates the label in the
        /// database and records its id and a new color; returns 0 for a null or empty name.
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
        /// Falls back to "dark_green" when the name is empty or has no recorded color.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
                return _colors[labelName];

            return "dark_green";
        }
    }
}
