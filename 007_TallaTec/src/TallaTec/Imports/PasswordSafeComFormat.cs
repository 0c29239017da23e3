/*
 * Converts tab-separated text exports into cards, skipping the first line as a header. Each row
 * gives a title, then three values whose field names and symbol depend on the category in column
 * 6, then a memo. Column 5 holds a folder, which becomes a label with its own colour. Label ids
 * and colours are kept on the instance and reused for repeated folder names until Reset clears
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class PasswordSafeComFormat : ImportFormat
    {
        #region Constants

        private const string NAME = "PasswordSafe (passwordsafe.com)";
        private const string DEFAULT_EXT = ".txt";

        #region Instruction

        private const string EXPORT_INSTRUCTION = 
            @"- Open PasswordSafe.com in a browser
- Enter your login and password
- Click on 'Prefs' tab
- Click on 'Export your Safe' link
- Click on 'Turn on Export'
- Wait for a confirmation email and confirm the exporting preference
- Return to PasswordSafe.com 'Prefs' export page
- Export your data as TXT file

Attention: PasswordSafe.com can produce incorrect export files. If you have convertion problems try to find and delete double quotes from your data and export/convert again.";
        #endregion

        #endregion


        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        /// <summary>
        /// Gives the field names for columns 1 to 3, chosen by the exact, case-sensitive category
        /// text; an unknown category uses the 'other' names.
        /// </summary>
        private static readonly Dictionary<string, string[]> FIELD_NAMES = new Dictionary<string, string[]>
        {
            { "web", new[]{ "URL", "UserID", "Password" } },
            { "email", new[]{ "Server Address", "UserID", "Password" } },
            { "pin", new[]{ "Issuer URL", "Issuer Phone", "PIN" } },
            { "software", new[]{ "Company URL", "Licensed To", "Software Key" } },
            { "other", new[]{ "Item1", "Item2", "Item3" } }
        };

        /// <summary>
        /// Holds the symbols for the same category keys. The 'default' symbol is applied only when
        /// the category column says exactly 'other'.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "web", "web_site" },
            { "email", "email" },
            { "pin", "credit_card" },
            { "software", "cd" },
            { "other", "default" }
        };

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        private const int MEMO_INDEX = 4;
        private const int FOLDER_INDEX = 5;
        private const int CATEGORY_INDEX = 6;

        public override string Name
        {
            get { return NAME; }
        }
        public override string DefaultExt
        {
            get { return DEFAULT_EXT; }
        }
        public override string ExportInstruction
        {
            get { return EXPORT_INSTRUCTION; }
        }

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            // Encoding.Default decodes the text in the system ANSI code page unless a byte order
            // mark says otherwise.
            using (var reader = new TextFieldParser(new StreamReader(stream, Encoding.Default))) {
                reader.TextFieldType = FieldType.Delimited;
                reader.Delimiters = new[] { "\t" };

                // Consumes the header line without splitting it into fields, so it never becomes a
                // card.
                reader.ReadLine();

                while (!reader.EndOfData) {
                    // A failure on one row is caught, and the loop moves on to the next row.
                    try {
                        var pscFields = reader.ReadFields();
                        AddLine(database, pscFields);
                    }
                    catch (Exception ex) {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] pscFields)
        {
            D.Func();

            if (pscFields.Length >= 1) {
                // dark_green is the colour the card keeps when the row has no folder.
                var builder = new XCard.Builder().
                    SetTitle(pscFields[TITLE_INDEX]).
                    SetColor("dark_green").
                    SetUseWebsiteIcon();

                string[] fieldNames;
                // Example: category 'pin' gives the fields Issuer URL, Issuer Phone and PIN with
                // the credit_card symbol. A missing column 6, or a category such as 'Web' with
                // different case, falls back to the 'other' names and leaves the symbol unset.
                if (pscFields.Length > CATEGORY_INDEX && FIELD_NAMES.ContainsKey(pscFields[CATEGORY_INDEX])) {
                    fieldNames = FIELD_NAMES[pscFields[CATEGORY_INDEX]];
                    builder.SetSymbol(SYMBOLS[pscFields[CATEGORY_INDEX]]);
                } else {
                    fieldNames = FIELD_NAMES["other"];
                }

                // Only columns 1 to 3 that exist become fields. Every '&nbsp;' sequence is removed
                // from the value, and a null value stays null.
                for (var i = FIRST_FIELD_INDEX; i < 4; ++i) {
                    if (i < pscFields.Length) {
                        builder.AddField(fieldNames[i - 1], pscFields[i] != null ? pscFields[i].Replace("&nbsp;", "") : null, GuessFieldType(fieldNames[i - 1]));
                    }
                }

                if (pscFields.Length > MEMO_INDEX) {
                    builder.SetNotes(pscFields[MEMO_INDEX]);
                }

                // An empty folder leaves the card unlabelled. Otherwise the folder text is used as
                // it is, without trimming, so names that differ only by spaces become separate
                // labels.
                if(pscFields.Length > FOLDER_INDEX && !string.IsNullOrEmpty(pscFields[FOLDER_INDEX])) {
                    var labelId = AddLabel(database, pscFields[FOLDER_INDEX]);
                    builder.AddLabel(labelId);
                    builder.SetColor(GetCardColor(pscFields[FOLDER_INDEX]));
                }

                builder.SetUseWebsiteIcon();

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// The name must be non-null, because a null key would make the dictionary lookup throw;
        /// the only caller already skips null and empty names.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            int labelId;

            if (!_labelIds.ContainsKey(name)) {
                var label = new XLabel.Builder().
                    SetName(name).
                    Build();

                labelId = AddToDatabase(database, label);
                _labelIds.Add(name, labelId);
                _colors.Add(name, GetNextColor());

            } else {
                labelId = _labelIds[name];
            }

            return labelId;
        }

        /// <summary>
        /// Returns the colour stored when the label was created, or dark_green for an unknown name.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName)) {
                return _colors[labelName];
            } else {
                return "dark_green";
            }
        }
    }
}
