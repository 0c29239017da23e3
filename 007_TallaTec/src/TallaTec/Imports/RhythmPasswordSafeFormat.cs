/*
 * Imports a Password Safe CSV export whose first row names the columns. Each later record becomes
 * a card. Column 0 is the title, column 1 the category, which becomes a label and sets the colour,
 * and column 2 an icon name mapped to a symbol through SYMBOLS. The remaining columns become
 * fields or notes according to their headers. Labels and colours are cached by category name until
 * Reset, and a record that throws is logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class RhythmPasswordSafeFormat : ImportFormat
    {
        private const string NAME = "Password Safe (Rhythm Software)";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start Password Safe on a phone\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select Settings > Export CSV File\r\n" +
            "- Copy the resulting CSV file to your computer";

        private const int TITLE_INDEX = 0;
        private const int CATEGORY_INDEX = 1;
        private const int ICON_INDEX = 2;
        private const int FIRST_FIELD_INDEX = 3;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        /// <summary>
        /// Keys are icon names taken from the export's icon column, not header names.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "money", "money" },
            { "mail", "email" },
            { "ie", "web_site" },
            { "seater", "car" },
            { "card", "credit_card" },
            { "light", "phone" },
            { "user", "user" },
            { "key", "key" },
            { "disc", "cd" },
        };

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

            using (TextFieldParser tfp = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                tfp.TextFieldType = FieldType.Delimited;
                tfp.Delimiters = new[] { "," };

                string[] rpHeaders = tfp.ReadFields();

                while (!tfp.EndOfData)
                {
                    try
                    {
                        string[] rpFields = tfp.ReadFields();
                        AddLine(database, rpHeaders, rpFields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] rpHeaders, string[] rpFields)
        {
            D.Func();

            // Header and record lengths may differ; only the columns both of them cover are used.
            int fieldCount = Math.Min(rpHeaders.Length, rpFields.Length);
            // At least one column beyond the icon is required, so only records with four or more
            // shared columns become cards.
            if (fieldCount > FIRST_FIELD_INDEX)
            {
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(rpFields[TITLE_INDEX])
                    .SetSymbol(GetCardSymbol(rpFields[ICON_INDEX], SYMBOLS, true));

                for (int fieldIndex = FIRST_FIELD_INDEX; fieldIndex < fieldCount; fieldIndex++)
                {
                    // Empty values are skipped, so neither an empty field nor empty notes is
                    // added.
                    if (!String.IsNullOrEmpty(rpFields[fieldIndex]))
                    {
                        // Example: headers Title, Category, Icon, PIN, Notes with values Bank,
                        // Finance, money, 1234, hi give the money symbol, field PIN, notes hi and
                        // label Finance.
                        if (rpHeaders[fieldIndex] == "Notes")
                        {
                            cardBuilder.SetNotes(rpFields[fieldIndex]);
                        }
                        else
                        {
                            cardBuilder.AddField(rpHeaders[fieldIndex], rpFields[fieldIndex],
                                GuessFieldType(rpHeaders[fieldIndex]));
                        }
                    }
                }

                int cardLabelId = AddLabel(database, rpFields[CATEGORY_INDEX]);

                // An empty category gives 0, so the card gets no label and SetColor is never
                // called for it.
                if (cardLabelId != 0)
                {
                    cardBuilder.AddLabel(cardLabelId).SetColor(GetCardColor(rpFields[CATEGORY_INDEX]));
                }

                cardBuilder.ResetUseWebsiteIcon();
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Returns 0 for an empty name; otherwise returns the cached label id, or the id of a label
        /// stored now with a newly allocated colour.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            if (String.IsNullOrEmpty(name))
            {
                return 0;
            }

            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                XLabel label = new XLabel.Builder()
                    .SetName(name)
                    .Build();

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
        /// Falls back to dark_green for an empty name or one with no recorded colour.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            return !String.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName) ? _colors[labelName] : "dark_green";
        }
    }
}
