/*
 * Turns a MiniSafe comma-separated text export, decoded with Encoding.Default, into one card per
 * line. There is no header line: AddLine receives every parsed record. A record needs at least
 * eight columns. Column 1 labels the card, column 2 gives its title and column 0 gives the type,
 * which sets the symbol. Every card gets five fields from columns 3 to 7, named from FIELD_NAMES
 * for the row's type. Label ids and colors are cached by label name until Reset, so a label name
 * seen in an earlier row or file is reused rather than added again.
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
    public class MiniSafeFormat : ImportFormat
    {
        private const string NAME = "MiniSafe";

        private const string DEFAULT_EXT = ".txt";

        private const string EXPORT_INSTRUCTION =
@"- Start MiniSafe app on your computer
- Enter your password and log in
- Select 'File' > 'Export...'
- Save the resulting TXT file";

        /// <summary>
        /// The column layout is 0 type, 1 label, 2 title, 3 to 7 the five field values, and 8
        /// notes.
        /// </summary>
        private const int LABEL_INDEX = 1;

        private const int TYPE_INDEX = 0;

        private const int TITLE_INDEX = 2;

        private const int NOTES_INDEX = 8;

        private const int FIRST_FIELD_INDEX = 3;

        private const int FIELD_COUNT = 5;

        /// <summary>
        /// Record types map to card symbol names here, and several types share one: "Phone Number",
        /// "Voice Mail" and "Calling Card" all map to "phone".
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            {@"Credit Card", @"credit_card"},
            {@"Bank Acct", @"bank"},
            {@"Web Login", @"web_site"},
            {@"Phone Number", @"phone"},
            {@"Voice Mail", @"phone"},
            {@"Vehicle Info", @"car"},
            {@"Serial Number", @"cd"},
            {@"Prescription", @"health_insurance"},
            {@"Membership", @"membership"},
            {@"Insurance", @"insurance"},
            {@"Frequent Flyer", @"airplane"},
            {@"Email Acct", @"email"},
            {@"Combination", @"lock"},
            {@"Calling Card", @"phone"},
        };

        /// <summary>
        /// Gives the field names for each record type in column order, starting at column 3. A type
        /// with fewer than five names leaves its remaining columns to the generic names built in
        /// AddLine.
        /// </summary>
        private static readonly Dictionary<string, string[]> FIELD_NAMES = new Dictionary<string, string[]>()
        {
            { @"Bank Acct", new[] { @"Account #", @"PIN", @"Name" } },
            { @"Birthday", new[] { @"Date" } },
            { @"Calling Card", new[] { @"Access #", @"PIN" } },
            { @"Combination", new[] { @"Code" } },
            { @"Credit Card", new[] { @"Card #", @"Expiry Date", @"Name", @"PIN" } },
            { @"Email Acct", new[] { @"Username", @"Password", @"POP3 Host", @"SMTP Host", @"Email address" } },
            { @"Emergency Info", new[] { @"Phone #" } },
            { @"Frequent Flyer", new[] { @"Number", @"Name", @"Date" } },
            { @"Insurance", new[] { @"Policy #", @"Group #", @"Insured", @"Date" } },
            { @"Membership", new[] { @"Account #", @"Name", @"Date"} },
            { @"Phone Number", new[] { @"Phone #" } },
            { @"Prescription", new[] { @"RX #", @"Name", @"Doctor", @"Pharmacy", @"Phone #" } },
            { @"Product Price", new[] { @"Product #", @"Price", @"Model", @"Brand" } },
            { @"Serial Number", new[] { @"Serial #", @"Date", @"Resseler" } },
            { @"Vehicle Info", new[] { @"License #", @"VIN" } },
            { @"Voice Mail", new[] { @"Access #", @"PIN" } },
            { @"Web Login", new[] { @"Username", @"Password", @"URL" } },
        };

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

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
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { @"," };

                // Every line is a record, including the first. A record that throws while being
                // parsed or added is logged and skipped.
                while (!parser.EndOfData)
                {
                    try
                    {
                        var fields = parser.ReadFields();

                        AddLine(database, fields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] msFields)
        {
            D.Func();
            // Eight columns are enough because the fields read only up to index 7. Notes at index
            // 8 are optional and default to an empty string.
            if (msFields.Length >= NOTES_INDEX)
            {
                var labelName = msFields[LABEL_INDEX];
                // The label is added before the builder is set up, so GetCardColor finds the color
                // that AddLabel has just stored for this name.
                var labelId = AddLabel(database, labelName);

                var typeName = msFields[TYPE_INDEX];
                var builder = new XCard.Builder().
                    SetTitle(msFields[TITLE_INDEX]).
                    SetSymbol(GetCardSymbol(typeName, SYMBOLS, false)).
                    SetColor(GetCardColor(labelName)).
                    ResetUseWebsiteIcon().
                    SetNotes(msFields.Length > NOTES_INDEX ? msFields[NOTES_INDEX] : string.Empty);

                var fieldNames = GetFieldNames(typeName);
                // Example: a "Web Login" row names columns 3, 4 and 5 "Username", "Password" and
                // "URL", and columns 6 and 7 "Field 3" and "Field 4". An unknown type gets "Field
                // 0" to "Field 4". Empty columns still become fields.
                for (var i = 0; i < FIELD_COUNT; i++)
                {
                    string fieldName = null;
                    if (fieldNames != null && i < fieldNames.Length)
                    {
                        fieldName = fieldNames[i];
                    }
                    else
                    {
                        fieldName = @"Field " + i;
                    }

                    builder.AddField(fieldName, msFields[i + FIRST_FIELD_INDEX], GuessFieldType(fieldName));
                }

                builder.AddLabel(labelId);
                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Returns the cached id for a label name. On the first sighting it adds the label, caches
        /// its id and assigns it the next color.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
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
        /// Returns null for an empty or unknown type, which makes AddLine use generic names for all
        /// five fields.
        /// </summary>
        private string[] GetFieldNames(string typeName)
        {
            if (!string.IsNullOrEmpty(typeName) && FIELD_NAMES.ContainsKey(typeName))
            {
                return FIELD_NAMES[typeName];
            }

            return null;
        }

        /// <summary>
        /// Falls back to "dark_green" for an empty name or for a name that AddLabel never stored.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }

            return @"dark_green";
        }
    }
}
