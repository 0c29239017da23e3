/*
 * Imports a Moxier Wallet Unicode CSV export, creating one card per row and one label per distinct
 * value in the second column. Each row has fixed columns for title, label, icon number, tags and
 * notes, followed by repeating groups of four columns that describe one field each. Label IDs and
 * colours are cached by label name, so all cards in a label share them. Notes and field values are
 * unescaped before they are stored.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class MoxierWalletFormat : ImportFormat
    {
        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            Log.Func();
            // Clears the caches so a later import on the same instance creates its labels again in
            // its own database.
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            Log.Func();
            // The export is read as UTF-16, little-endian, and only a comma separates fields.
            using (var csvParser = new TextFieldParser(new StreamReader(stream, Encoding.Unicode)))
            {
                csvParser.TextFieldType = FieldType.Delimited;
                csvParser.Delimiters = new[] { "," };

                while (!csvParser.EndOfData)
                {
                    // A row that fails to parse or convert is logged, and reading continues with
                    // the following rows.
                    try
                    {
                        var fields = csvParser.ReadFields();
                        AddLine(database, fields);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] mwFields)
        {
            Log.Func();
            // At least the five fixed columns must be present. Shorter rows are ignored.
            if (mwFields.Length >= TITLE_INDEX + 5)
            {
                var labelName = mwFields[LABEL_INDEX];
                var labelId = AddLabel(database, labelName);

                int mwIconNumber = 0;
                // A missing or non-numeric icon column leaves the number at 0.
                int.TryParse(mwFields[ICON_INDEX], out mwIconNumber);
                
                var cardBuilder = new XCard.Builder()
                    .SetTitle(mwFields[TITLE_INDEX])
                    .SetSymbol(GetCardSymbol(mwIconNumber, SYMBOLS))
                    .SetColor(GetCardColor(labelName))
                    .ResetUseWebsiteIcon()
                    .SetNotes(GetText(mwFields[NOTES_INDEX]))
                    ;

                // Each field takes four columns, with its name first and its value in the fourth.
                // Integer division drops any incomplete trailing group. For example, 14 columns
                // give (14 - 5) / 4 = 2 fields, read from columns 5 and 8 for the first and
                // columns 9 and 12 for the second.
                var fieldCount = (mwFields.Length - FIRST_FIELD_INDEX) / 4;
                for  (var i = 0; i < fieldCount; ++i)
                {
                    cardBuilder.AddField(
                        mwFields[FIRST_FIELD_INDEX + i * 4],
                        GetText(mwFields[FIRST_FIELD_INDEX + i * 4 + 3]),
                        GuessFieldType(mwFields[FIRST_FIELD_INDEX + i * 4])
                    );
                }
                
                cardBuilder.AddLabel(labelId);

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        private int AddLabel(XDatabase database, string name)
        {
            Log.Func();
            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder().SetName(name).Build();
                labelId = AddToDatabase(database, label);
                _labelIds.Add(name, labelId);

                // A colour is assigned only when a label name is first seen, so later cards in the
                // same label reuse it.
                _colors.Add(name, GetNextColor());
            } 
            else
            {
                labelId = _labelIds[name];
            }
            return labelId;
        }

        private static string GetText(string text)
        {
            // Empty text becomes null. The sequence "\_" becomes a CRLF line break and "\."
            // becomes a comma.
            return (string.IsNullOrEmpty(text)) ? null :
                text.Replace("\\_", "\r\n").Replace("\\.", ",").Replace("\\,", "\\."); 
        }

        private string GetCardColor(string labelName)
        {
            // An empty label name, or one without a stored colour, falls back to "dark_green".
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName)) {
                return _colors[labelName];
            }
            return "dark_green";
        }

        private const string NAME = "Moxier Wallet";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Start Moxier Wallet app on your computer\r\n- Enter your password and log in\r\n- Select 'File' > 'Export' > 'Moxier Wallet Unicode CSV' in the menu\r\n- Save the resulting CSV file";

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        // csv file has 5 fixed fields and others that are field names
        private const int TITLE_INDEX = 0;
        private const int LABEL_INDEX = 1;
        private const int ICON_INDEX = 2;
        private const int TAGS_INDEX = 3;
        private const int NOTES_INDEX = 4;
        private const int FIRST_FIELD_INDEX = 5;

        /// <summary>
        /// Positions correspond to the Moxier icon number read from the third column, and each is
        /// passed to GetCardSymbol.
        /// </summary>
        private static readonly string[] SYMBOLS =
        {
            // seems that 0 is just another default
            "", "lock", "lock", "", "", "", "", "",
            "computer", "computer", "smartphone", "", "money", "money", "money", "money",
            "money", "phone", "phone", "phone", "eye", "eye",
            "credit_card", "credit_card", "visa", "mastercard", "credit_card", "user", "email", "email",
            "house", "airplane", "insurance", "user", "", "", "user",
            "health_insurance", "health_insurance", "community", "user", "user", "car", "car", "web_site",
            "web_site", "web_site", "web_site", "web_site", "", "", "", "",
            "voicemail", "", "", "cd", "", "", "key", "key",
            "key", "", "wifi", "shopping"
        };
    }
}
