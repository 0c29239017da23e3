/*
 * Turns a MindWallet CSV export into cards and labels in an XDatabase. Convert skips the header
 * line and passes each parsed row to AddField. AddField groups rows by group name plus title,
 * keeping one XCard.Builder per card and adding one field per row. Only after the whole stream is
 * read are the collected builders built and added. Each distinct group becomes one label with its
 * own color, remembered in _labelIds and _colors. All three dictionaries keep their contents
 * across Convert calls until Reset, and Convert builds every builder still held when it finishes.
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
    public class MindWalletFormat : ImportFormat
    {
        private const string NAME = "MindWallet";

        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
@"- Start MindWallet app on your phone
- Enter your password and log in
- Select 'Export/Import' in the menu, then 'Export'
- Press 'Export to CSV' button
- Copy the resulting 'exported.csv' file from 'MindWallet\csv\' folder to your computer";

        /// <summary>
        /// Column positions in a MindWallet row are group, card title, field name, field type and
        /// field value, so a usable row needs at least five columns.
        /// </summary>
        private const int GROUP_INDEX = 0;

        private const int TITLE_INDEX = 1;

        private const int NAME_INDEX = 2;

        private const int TYPE_INDEX = 3;

        private const int VALUE_INDEX = 4;

        /// <summary>
        /// Several MindWallet type names map to card field types here; GetFieldType treats any name
        /// missing from this table as "text".
        /// </summary>
        private static readonly Dictionary<string, string> TYPES = new Dictionary<string, string>
        {
            { @"Text", @"text" },
            { @"Web site URL", @"website" },
            { @"Password", @"password" },
            { @"E-mail", @"email" },
            { @"Number", @"number" },
        };

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        /// <summary>
        /// Keyed by getKey, so every row with the same group and title adds its field to the same
        /// card.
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
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { @"," };

                // skip header
                parser.ReadLine();

                // The ReadLine above discards the header without splitting it into fields. A
                // record that throws while being parsed or added is logged and skipped, and the
                // loop goes on with the next record.
                while (!parser.EndOfData)
                {
                    try
                    {
                        var fields = parser.ReadFields();

                        AddField(database, fields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }

            // Cards are built only here, after every row is read, because one card's fields can be
            // spread over many rows.
            foreach (var builder in _cardBuilders.Values)
            {
                builder.ResetUseWebsiteIcon();
                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Returns the cached id for a group name. On the first sighting it adds the label, caches
        /// its id and stores the next color in _colors. AddField reads that color right after this
        /// call.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder().SetName(name).Build();
                labelId = AddToDatabase(database, label);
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
        /// Example: group "Email" and title "Gmail" give "goup:Email title:Gmail". The same title
        /// under two groups therefore makes two cards.
        /// </summary>
        private string getKey(string[] mwFields)
        {
            return $@"goup:{mwFields[GROUP_INDEX]} title:{mwFields[TITLE_INDEX]}";
        }

        private void AddField(XDatabase database, string[] mwFields)
        {
            D.Func();
            // Rows with fewer than five columns are dropped without a log entry.
            if (mwFields.Length > VALUE_INDEX)
            {
                var key = getKey(mwFields);
                XCard.Builder builder;

                // On the first row for a key, the title, group label and label color are set once;
                // later rows only add fields.
                if (!_cardBuilders.ContainsKey(key))
                {
                    builder = new XCard.Builder().SetTitle(mwFields[TITLE_INDEX]);
                    _cardBuilders.Add(key, builder);

                    var labelId = AddLabel(database, mwFields[GROUP_INDEX]);
                    builder.AddLabel(labelId).SetColor(_colors[mwFields[GROUP_INDEX]]);
                }
                else
                {
                    builder = _cardBuilders[key];
                }

                builder.AddField(mwFields[NAME_INDEX], mwFields[VALUE_INDEX],
                    GetFieldType(mwFields[TYPE_INDEX], mwFields[NAME_INDEX]));
            }
        }

        /// <summary>
        /// Example: "Password" maps straight to "password". "Text", or any type not in TYPES,
        /// becomes "text", and GuessFieldType then picks a type from the field name instead.
        /// </summary>
        private static string GetFieldType(string mwType, string name)
        {
            string insType;
            if (!TYPES.TryGetValue(mwType, out insType))
            {
                insType = @"text";
            }

            if (insType == @"text")
            {
                return ImportFormat.GuessFieldType(name);
            }

            return insType;
        }
    }
}
