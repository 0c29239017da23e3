/*
 * Reads an mSecure 6 CSV export, which has no header row, and adds one card per record to an
 * XDatabase. Each row starts with four fixed columns: title, record type, tags and notes. Every
 * later column packs one field as "name|typeId|value". AddLine maps the record type to a symbol
 * through SYMBOLS and turns the tags into labels. For each packed field it asks GetFieldName,
 * GetType and GetAutofill to pick the name, field type and autofill hint from the numeric typeId.
 * Rows that throw are passed to D.Error and skipped.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace TallaTec.Imports
{
    internal class MSecure6Format : ImportFormatEx
    {
        private const string NAME = "mSecure 6";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION =
@"- Start mSecure app on your computer
- Enter your password and log in
- Click 'Settings' gear and select 'Backups'
- Press 'Export all records to CSV file' button
- Save the resulting CSV file";

        /// <summary>
        /// Maps mSecure record type names, as they appear in the type column, to card symbol names.
        /// GetSymbol falls back to "default" for any type not listed here.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "Bank Account", "bank" },
            { "Calling Card", "phone" },
            { "Combination", "lock" },
            { "Credit Card", "credit_card" },
            { "Drivers License", "user" },
            { "Email Account", "email" },
            { "Frequent Flyer", "airplane" },
            { "Identity", "user" },
            { "Insurance Info", "insurance" },
            { "Login", "web_site" },
            { "Membership", "membership" },
            { "Outdoor License", "user" },
            { "Passport", "passport" },
            { "Prescription", "health_insurance" },
            { "Registration Code", "cd" },
            { "Reward Program", "membership" },
            { "Router Settings", "wifi" },
            { "Secure Note", "note" },
            { "Social Security", "social_security" },
            { "Software License", "key" },
            { "Vehicle Info", "car" },
            { "Voice Mail", "phone" }
        };

        /// <summary>
        /// Field type for each numeric mSecure type id. Ids absent from this table fall through to
        /// a guess from the field name in GetType.
        /// </summary>
        private static readonly Dictionary<string, string> TYPE_HINTS = new Dictionary<string, string>
        {
            { "10", "date" },
            { "2", "website" },
            { "4", "phone" },
            { "5", "email" },
            { "7", "login" },
            { "8", "password" },
            { "13", "one_time_password" },
            { "12", "number" },
            { "11", "expiry" },
            { "9", "pin" }
        };

        /// <summary>
        /// Autofill hint for each numeric type id. An id absent from this table gets no hint (null)
        /// from GetAutofill.
        /// </summary>
        private static readonly Dictionary<string, string> AUTOFILL_HINTS = new Dictionary<string, string>
        {
            { "10", "off" },
            { "2", "url" },
            { "5", "username" },
            { "7", "username" },
            { "8", "current-password" },
            { "13", "one-time-code" },
            { "12", "cc-number" },
            { "11", "cc-exp" },
            { "9", "cc-csc" }
        };

        /// <summary>
        /// Fixed column positions. Packed "name|typeId|value" fields start at FIRST_FIELD_INDEX (4)
        /// and continue to the end of the row.
        /// </summary>
        private const int TITLE_INDEX = 0;
        private const int TYPE_INDEX = 1;
        private const int TAGS_INDEX = 2;
        private const int NOTES_INDEX = 3;
        private const int FIRST_FIELD_INDEX = 4;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                var li = Thread.CurrentThread.CurrentCulture.TextInfo;
                // Listing both delimiters lets one parser split on either of them, anywhere in the
                // file.
                parser.Delimiters = new string[] { ",", li.ListSeparator }; // fallback to comma or a custom list separator for non-US locales
                // There is no header skip here, because the first line of this export is already a
                // record.
                while (!parser.EndOfData)
                {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        AddLine(database, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the name-based checks for ids "9" and "10" run before the table lookup.
        /// For example, typeId "9" with a name NameUtils.IsCcPin rejects gives "secret" instead of
        /// the table's "pin". TypeId "10" with a name IsExpiry accepts gives "expiry" instead of
        /// "date". TypeId "7" simply gives "login".
        /// </summary>
        public string GetType(string typeId, string fieldName)
        {
            if (typeId == "9" && !NameUtils.IsCcPin(fieldName))
            { 
                return "secret";
            }
            else if (typeId == "10" && NameUtils.IsExpiry(fieldName)) // CC Expiry
            {
                return "expiry";
            }
            else if (typeId != null && TYPE_HINTS.ContainsKey(typeId))
            {
                return TYPE_HINTS[typeId];
            }
            else
            {
                return ImportFormat.GuessFieldType(fieldName);
            }
        }

        /// <summary>
        /// A field whose name NameUtils.IsCcPin accepts gets "off", whatever its typeId. Otherwise
        /// the table decides: "8" yields "current-password", while "4" is not listed and yields
        /// null.
        /// </summary>
        public string GetAutofill(string typeId, string fieldName)
        {
            if (NameUtils.IsCcPin(fieldName))
            { 
                return "off";
            }
            else if (typeId != null && AUTOFILL_HINTS.ContainsKey(typeId))
            {
                return AUTOFILL_HINTS[typeId];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Only an empty name with typeId "13" is replaced, by the localized one-time-password
        /// label. Any other name passes through unchanged.
        /// </summary>
        private string GetFieldName(string typeId, string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName) && typeId == "13")
            {
                return StringModel.GetString("one_time_password_field");
            }
            return fieldName;
        }

        private void AddLine(XDatabase database, string[] msFields)
        {
            D.Func();

            // Rows shorter than four columns are dropped without creating a card.
            if (msFields.Length >= NOTES_INDEX + 1)
            {
                string title = GetTitle(msFields[TITLE_INDEX]);
                string symbol = GetSymbol(msFields[TYPE_INDEX]);
                var builder = new XCard.Builder()
                    .SetTitle(title)
                    .SetSymbol(symbol)
                    .ResetUseWebsiteIcon()
                    .SetNotes(GetNotes(msFields[NOTES_INDEX]));
                AddLabels(database, msFields[TAGS_INDEX], builder);

                // Exactly four columns means the record has no packed fields, so the card is typed
                // as a note.
                if (msFields.Length == NOTES_INDEX + 1)
                {
                    builder.SetType("note");
                }

                for (int i = NOTES_INDEX + 1; i < msFields.Length; i++)
                {
                    // A packed column with fewer than three '|' parts is skipped. Any parts after
                    // the third are ignored.
                    string[] nameTypeValue = msFields[i].Split('|');
                    if (nameTypeValue.Length >= 3)
                    {
                        string typeId = nameTypeValue[1];
                        string fieldName = GetFieldName(typeId, nameTypeValue[0]);
                        string fieldValue = nameTypeValue[2];
                        builder.AddField(fieldName, fieldValue, GetType(typeId, fieldName), GetAutofill(typeId, fieldName));
                    }
                }
                AddToDatabase(database, builder.Build());
            }
        }

        private string GetTitle(string titleField)
        {
            if (!string.IsNullOrEmpty(titleField))
            {
                // Only the text before the first '|' becomes the title, so "Bank|x" gives "Bank".
                // A null or empty title is returned as it is.
                return titleField.Split('|')[0];
            }
            return titleField;
        }

        private string GetSymbol(string typeField)
        {
            // The lookup is exact and case-sensitive: "Credit Card" gives "credit_card", while
            // "credit card" gives "default".
            if (!string.IsNullOrEmpty(typeField) && SYMBOLS.TryGetValue(typeField, out string symbolName))
            {
                return symbolName;
            }
            return "default";
        }

        private void AddLabels(XDatabase database, string tagsField, XCard.Builder b)
        {
            if (!string.IsNullOrEmpty(tagsField))
            {
                // Tags are split on spaces and commas, with empty entries removed. So "Work, Home"
                // yields the labels "Work" and "Home", and a tag written with an inner space
                // becomes two labels.
                string[] labelNames = tagsField.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in labelNames)
                {
                    int labelId = AddLabel(database, name);
                    b.AddLabel(labelId);
                }
            }
        }

        private string GetNotes(string notesField)
        {
            // Turns the two-character sequence backslash-n stored in the export into real line
            // breaks.
            return notesField.Replace("\\n", "\n");
        }
    }
}
