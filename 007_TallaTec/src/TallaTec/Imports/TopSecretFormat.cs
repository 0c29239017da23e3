/*
 * Imports a comma-separated TopSecret export as note cards, one per row with at least three
 * fields. Convert passes each row to AddLine, which registers the category as a label with
 * AddLabel before asking GetCardColor for the color AddLabel stored. AddLine also removes a
 * leading "Visible," from the title and puts the body column into the card notes. _labelIds and
 * _colors keep one id and one color per category name for the length of an import, until Reset
 * empties them. A row that throws is passed to D.Error and skipped.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class TopSecretFormat : ImportFormat
    {
        private const string NAME = "TopSecret";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
"- Start The Vault app on your computer\r\n" +
"- Select 'File' > 'Export...' from the menu\r\n" +
"- Select 'Comma Separated (*.csv; *.txt)' as file type\r\n" +
"- Save the resulting .CSV file";

        private const int TITLE_INDEX = 0;
        private const int BODY_INDEX = 1;
        private const int CATEGORY_INDEX = 2;

        /// <summary>
        /// Fields are split on commas, so a title can only carry this prefix when the field was
        /// quoted in the file.
        /// </summary>
        private const string VISIBLE_PREFIX = "Visible,";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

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
                parser.Delimiters = new[] { "," };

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

        private void AddLine(XDatabase database, string[] tsFields)
        {
            D.Func();

            if (tsFields.Length > CATEGORY_INDEX)
            {
                var category = tsFields[CATEGORY_INDEX];
                var labelId = AddLabel(database, category);

                var title = tsFields[TITLE_INDEX];
                // E.g. a title "Visible, Bank" becomes "Bank" once the prefix is cut and
                // whitespace trimmed; the match is case-sensitive, so "visible," is kept.
                if (title.StartsWith(VISIBLE_PREFIX))
                {
                    title = title.Substring(VISIBLE_PREFIX.Length).Trim();
                }

                // Each row becomes a card of type note, with the body column as its notes.
                var builder = new XCard.Builder()
                    .SetType("note")
                    .SetTitle(title)
                    .SetColor(GetCardColor(category))
                    .SetUseWebsiteIcon()
                    .SetNotes(tsFields[BODY_INDEX]); ;

                // A label id of 0 means the category was empty, so the card gets no label.
                if (labelId != 0)
                {
                    builder.AddLabel(labelId);
                }

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Returns 0 for a null or empty name; otherwise it creates a label once per exact name and
        /// records its id and next color together.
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
        /// Returns dark_green for an empty category or one with no stored color.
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
