/*
 * Imports a jVault CSV export, turning each row into one card. A row holds a label name, a type
 * and a title, followed by alternating field-name and value columns. A row that fails to parse or
 * convert is logged and skipped without stopping the rest. Labels are created once per distinct
 * name, and each gets its own color from GetNextColor, kept until Reset clears both maps.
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
    public class JVaultFormat : ImportFormat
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

            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                while (!parser.EndOfData)
                    try
                    {
                        var jvFields = parser.ReadFields();
                        AddCard(database, jvFields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
            }
        }

        private void AddCard(XDatabase database, string[] jvFields)
        {
            D.Func();

            // Rows with fewer than three columns produce no card.
            if (jvFields.Length >= 3)
            {
                // The label is created first so its id can be attached below; an empty label name
                // yields 0, meaning no label.
                var labelId = AddLabel(database, jvFields[LABEL_INDEX]);

                var cardBuilder =
                    new XCard.Builder()
                        .SetTitle(jvFields[TITLE_INDEX])
                        .SetSymbol(GetCardSymbol(jvFields[TYPE_INDEX], SYMBOLS));

                // Reads name/value pairs from column 3 onwards, ignoring a trailing name without a
                // value. For example "Work,email,Mail,User:,x,Notes:,y" gives a field "User" with
                // value "x" and the notes "y".
                for (var fieldNamePos = FIRST_FIELD_INDEX; fieldNamePos + 1 < jvFields.Length; fieldNamePos += 2)
                {
                    // A trailing colon is stripped; a name that is then empty drops its value.
                    var fieldName = jvFields[fieldNamePos].TrimEnd(':');
                    var fieldValue = jvFields[fieldNamePos + 1];

                    if (!string.IsNullOrEmpty(fieldName))
                        // ReSharper disable once ConvertIfStatementToSwitchStatement
                        if (fieldName == "Notes")
                            cardBuilder.SetNotes(fieldValue);
                        else
                            cardBuilder.AddField(fieldName, fieldValue, GuessFieldType(fieldName));
                }

                // Cards without a label keep the builder's default color.
                if (labelId != 0)
                    cardBuilder.AddLabel(labelId).SetColor(GetCardColor(labelId));

                cardBuilder.ResetUseWebsiteIcon();
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Returns the cached id for a known name. A new name creates an XLabel, stores its id and
        /// assigns the next color, so later rows with that name share both label and color.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            if (string.IsNullOrEmpty(name))
                return 0;

            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder().SetName(name).Build();
                var result = AddToDatabase(database, label);

                _labelIds.Add(name, result);
                _colors.Add(result, GetNextColor());

                return result;
            }

            return _labelIds[name];
        }

        private string GetCardColor(int labelId)
        {
            // "dark_green" covers ids with no assigned color, such as 0.
            return _colors.ContainsKey(labelId) ? _colors[labelId] : "dark_green";
        }

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

        private const string NAME = "jVault";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "Export your data from jVault app into a CSV file";

        private const int LABEL_INDEX = 0;
        private const int TYPE_INDEX = 1;
        private const int TITLE_INDEX = 2;
        private const int FIRST_FIELD_INDEX = 3;

        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "Frequent Flyer", "airplane" },
            { "Wifi", "wifi" },
            { "website", "web_site" },
            { "Social", "user" },
            { "insurance", "insurance" },
            { "Credit Cards", "credit_card" },
            { "email", "email" }
        };
    }
}
