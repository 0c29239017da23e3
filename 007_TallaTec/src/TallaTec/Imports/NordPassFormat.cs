/*
 * Converts a NordPass CSV export into cards. Convert takes the first row as headers and skips rows
 * that isLabel finds empty beyond the first column. It passes the remaining rows to AddLine.
 * AddLine uses column 0 as the title, turns the folder column into a label and card color, and the
 * note column into notes. Every other column becomes a field named by GetFieldName. Rows that
 * throw are sent to D.Error and skipped.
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
    public class NordPassFormat : ImportFormatEx
    {
        private const string NAME = "NordPass";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION =
@"- Start NordPass app on your computer
- Enter your password and log in
- Select 'Settings' from the side menu
- Open 'Import/Epxport' tab
- Press the 'Export' button at the bottom
- Enter your password again and save the resulting CSV file";
        /// <summary>
        /// Rewrites a few run-together header names into spaced words before GetFieldName
        /// capitalises them.
        /// </summary>
        private readonly Dictionary<string, string> FIELD_NAMES = new Dictionary<string, string>
        {
            { "cardholdername", "card holder" },
            { "cardnumber", "card number" },
            { "expirydate", "expiry date" },
            { "zipcode", "zip code" }
        };

        private const int TITLE_INDEX = 0;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new string[] { "," };
                string[] headers = parser.ReadFields();
                while (!parser.EndOfData)
                {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        if (isLabel(fields)) continue; // skip perhaps empty lines or folder labels
                        AddLine(database, fields, headers);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when every column after the first is null or empty. A row with a single
        /// column, or none at all, therefore also counts as a label.
        /// </summary>
        private bool isLabel(string[] npFields)
        {
            for (int i = 1; i < npFields.Length; i++)
            {
                if (!string.IsNullOrEmpty(npFields[i])) return false; // has additional fields thus not a label
            }
            return true;
        }

        private void AddLine(XDatabase database, string[] npFields, string[] npHeaders)
        {
            D.Func();

            // Column 0 is always the title, so the field loop below starts at index 1.
            var builder = new XCard.Builder().SetTitle(npFields[TITLE_INDEX]);
            // Only columns present in both the header row and this row are read.
            int len = Math.Min(npFields.Length, npHeaders.Length);
            for (int i = 1; i < len; i++)
            {
                if (npHeaders[i] == "folder")
                {
                    int labelId = AddLabel(database, npFields[i]);
                    // A zero label id adds no label and leaves the color and website icon
                    // untouched.
                    if (labelId != 0)
                    {
                        // The card color is derived from the folder name via GetCardColor.
                        string color = GetCardColor(npFields[i]);
                        builder.AddLabel(labelId).SetColor(color).ResetUseWebsiteIcon();
                    }
                }
                else if (npHeaders[i] == "note")
                {
                    builder.SetNotes(npFields[i]);
                }
                else
                {
                    string fieldName = GetFieldName(npHeaders[i]);
                    string fieldValue = npFields[i];
                    // The type is guessed from the readable name rather than from the raw header.
                    builder.AddField(fieldName, fieldValue, GuessFieldType(fieldName));
                }
            }
            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Maps known names through FIELD_NAMES, upper-cases the first character and turns
        /// underscores into spaces. For example, "cardnumber" becomes "Card number" and
        /// "security_code" becomes "Security code". A name missing from FIELD_NAMES is kept as
        /// written, and an empty name gives an empty string.
        /// </summary>
        private string GetFieldName(string name)
        {
            if (FIELD_NAMES.ContainsKey(name))
            {
                name = FIELD_NAMES[name];
            }
            var builder = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];
                if (i == 0)
                {
                    builder.Append(char.ToUpper(ch));
                }
                else if (ch == '_')
                {
                    builder.Append(' ');
                }
                else
                {
                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }
    }
}
