/*
 * Imports a Secret Safe CSV backup, one card per row. Column 0 holds a type name and column 1 the
 * title, and the type decides how the middle columns are read. Types in FIELD_NAMES name them by
 * position, "contact" reads them as code/value pairs, and any other type is dropped. The last
 * column names the label, and the column before it is never read. Labels and colors are cached by
 * name until Reset, and a failing row is logged and skipped.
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
    public class SecretSafeFormat : ImportFormat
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
                        var ssFields = parser.ReadFields();
                        AddLine(database, ssFields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
            }
        }

        private void AddLine(XDatabase database, string[] ssFields)
        {
            D.Func();

            // Rows need at least three columns: type, title and one more.
            if (ssFields.Length > 2)
            {
                var typeName = ssFields[TYPE_INDEX];

                var cardBuilder =
                    new XCard.Builder()
                        .SetTitle(ssFields[TITLE_INDEX])
                        .SetSymbol(GetCardSymbol(typeName, SYMBOLS));

                // ReSharper disable once ConvertIfStatementToSwitchStatement
                var fieldNames = GetFieldNames(typeName);
                // Field columns run from index 2 up to, but not including, the last two. For
                // "up,Site,u,p,url,x,Home" (length 7) the loop covers indexes 2 to 4, giving "User
                // name", "Password" and "URL", and "Home" becomes the label.
                if (fieldNames != null)
                    for (var fieldPos = FIRST_FIELD_INDEX; fieldPos < ssFields.Length - 2; fieldPos++)
                    {
                        string fieldName = null;
                        // Columns beyond the names listed for the type are skipped; the name
                        // "Notes" sends the value to the notes instead of a field.
                        if (fieldPos - FIRST_FIELD_INDEX < fieldNames.Length)
                        {
                            fieldName = fieldNames[fieldPos - FIRST_FIELD_INDEX];

                            // ReSharper disable once ConvertIfStatementToSwitchStatement
                            if (fieldName == "Notes")
                                cardBuilder.SetNotes(GetNotesText(ssFields[fieldPos]));
                            else
                                cardBuilder.AddField(fieldName, ssFields[fieldPos], GuessFieldType(fieldName));
                        }
                    }
                else if (typeName == "contact")
                    for (var fieldPos = FIRST_FIELD_INDEX;
                         fieldPos < ssFields.Length - 2;
                         fieldPos += 2)
                    {
                        // Contact columns hold a code followed by its value, hence the step of
                        // two; the bound keeps fieldPos + 1 before the second-last column. Unknown
                        // codes become a field called "Field".
                        var fieldName = GetContactFieldName(ssFields[fieldPos]);
                        cardBuilder.AddField(fieldName, ssFields[fieldPos + 1], GuessFieldType(fieldName));
                    }
                else
                    return;

                // Reached only for types in FIELD_NAMES and for contacts; other types returned
                // above without a card or label.
                var labelName = ssFields[ssFields.Length - 1];
                var labelId = AddLabel(database, labelName);

                // Without a label the card gets no color here and keeps the builder's default.
                if (labelId != 0)
                    cardBuilder.SetColor(GetCardColor(labelName)).AddLabel(labelId);

                cardBuilder.ResetUseWebsiteIcon();
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        private string GetContactFieldName(string field)
        {
            return CONTACT_FIELDS.ContainsKey(field) ? CONTACT_FIELDS[field] : "Field";
        }

        /// <summary>
        /// Turns the two-character sequence backslash-n into a real line feed.
        /// </summary>
        private string GetNotesText(string text)
        {
            return text.Replace("\\n", "\n");
        }

        /// <summary>
        /// Returns 0 for an empty name and the cached id for a known one; otherwise creates the
        /// label and records its id and next color under the name.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            var result = 0;

            if (!string.IsNullOrEmpty(name))
                if (!_labelIds.ContainsKey(name))
                {
                    var label = new XLabel.Builder().SetName(name).Build();
                    result = AddToDatabase(database, label);

                    _labelIds.Add(name, result);
                    _colors.Add(name, GetNextColor());
                }
                else
                {
                    result = _labelIds[name];
                }

            return result;
        }

        /// <summary>
        /// Returns null both for an empty type and for a type missing from FIELD_NAMES; AddLine
        /// then tries the contact layout.
        /// </summary>
        private string[] GetFieldNames(string typeName)
        {
            return !string.IsNullOrEmpty(typeName) && FIELD_NAMES.ContainsKey(typeName) ? FIELD_NAMES[typeName] : null;
        }

        private string GetCardColor(string labelName)
        {
            return !string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName) ? _colors[labelName] : "dark_green";
        }

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private const string NAME = "Secret Safe";
        private const string DEFAULT_EXT = ".txt";
        private const string EXPORT_INSTRUCTION = @"- Start Secret Safe app on your phone
- Enter your password and log in
- Press 'Backup/Restore' icon on the toolbar (a briefcase)
- Backup all entries as CSV text to the SD card (unencrypted)
- Copy the resulting TXT file to the computer";

        private const int TYPE_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int FIRST_FIELD_INDEX = 2;

        private static readonly Dictionary<string, string[]> FIELD_NAMES = new Dictionary<string, string[]>
        {
            { "link", new[] { "URL" } },
            { "note", new[] { "Notes" } },
            { "pin", new[] { "PIN", "PIN2", "Notes" } },
            { "up", new[] { "User name", "Password", "URL" } }
        };

        private static readonly Dictionary<string, string> CONTACT_FIELDS = new Dictionary<string, string>
        {
            { "epr", "Email (private)" },
            { "ewo", "Email (work)" },
            { "ppr", "Phone (private)" },
            { "pwo", "Phone (work)" },
            { "mpr", "Mobile (private)" },
            { "mwo", "Mobile (work)" }
        };

        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "contact", "phone" },
            { "link", "web_site" },
            { "note", "note" },
            { "pin", "lock" },
            { "up", "user" }
        };
    }
}
