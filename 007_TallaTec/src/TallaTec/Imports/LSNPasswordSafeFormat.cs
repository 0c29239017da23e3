/*
 * Imports a comma-separated export in which each row names one field by a backslash-separated path
 * and carries its value in the third column. Rows are parsed one at a time and merged into card
 * builders keyed by the path without its last segment, so fields from many rows collect on the
 * same card. Path segments before the card name become labels, each created once per distinct name
 * with a color drawn when it is first seen. Cards are built and stored only after the whole stream
 * has been read, and all three maps keep their contents across Convert calls until Reset clears
 * them.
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
    public class LSNPasswordSafeFormat : ImportFormat
    {
        private const string NAME = "LSN Password Safe";

        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start LSN Password Safe app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export' > 'LSN PS .csv' in the menu\r\n" +
            "- Save the resulting CSV file";

        private const int PATH_INDEX = 0;

        private const int TYPE_INDEX = 1;

        private const int VALUE_INDEX = 2;

        /// <summary>
        /// Maps a label name to the id returned by AddToDatabase, so a folder name repeated across
        /// rows or cards reuses one label instead of creating another.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        /// <summary>
        /// Keyed by the card path including its trailing backslash; every row whose path shares
        /// that prefix adds its field to the same builder.
        /// </summary>
        private readonly Dictionary<string, XCard.Builder> _cardBuilders = new Dictionary<string, XCard.Builder>();

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override bool Multiselect => true;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _cardBuilders.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters    = new[] {","};
                while (!parser.EndOfData)
                {
                    try
                    {
                        var fields = parser.ReadFields();
                        // A row that throws, for example one with fewer than three columns so the
                        // value index is out of range, is logged and skipped while the rest of the
                        // file still imports.
                        AddField(database, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
            // Building happens only here, after every row is read, because a card's fields may be
            // spread over rows anywhere in the file.
            foreach (var builder in _cardBuilders.Values)
            {
                builder.ResetUseWebsiteIcon();
                AddToDatabase(database, builder.Build());
            }
        }

        private int AddLabel(XDatabase database, string name)
        {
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

        private void AddField(XDatabase database, string[] lsnFields)
        {
            D.Func();
            var path  = lsnFields[PATH_INDEX];
            var parts = path.Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
            // Paths with a single segment name no card and are dropped; for
            // "Web\Mail\Gmail\Password" the parts are Web, Mail, Gmail and Password, so the card
            // is Gmail, the field is Password and Web and Mail become labels.
            if (parts.Length > 1)
            {
                var fieldName = parts[parts.Length - 1];
                var cardName  = parts[parts.Length - 2];
                // Cuts the field name off the end of the raw path, giving "Web\Mail\Gmail\" in the
                // example above.
                var cardPath  = path.Substring(0, path.Length - fieldName.Length);
                XCard.Builder builder;
                if (!_cardBuilders.ContainsKey(cardPath))
                {
                    builder = new XCard.Builder().SetTitle(cardName);
                    _cardBuilders.Add(cardPath, builder);
                    // Labels are attached only when the builder is first created; later rows for
                    // the same card add fields and no labels, and SetColor is called once per
                    // label in path order.
                    for (var i = 0; i < parts.Length - 2; i++)
                    {
                        int labelId = AddLabel(database, parts[i]);
                        builder.AddLabel(labelId).SetColor(_colors[parts[i]]);
                    }
                }
                else
                {
                    builder = _cardBuilders[cardPath];
                }
                builder.AddField(fieldName, lsnFields[VALUE_INDEX], GuessFieldType(fieldName));
            }
        }
    }
}
