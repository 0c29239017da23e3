/*
 * Imports MYKI CSV exports, several files per run, as cards. Convert reads the first row as column
 * names and passes each following row, with those names, to AddLine. AddLine walks the columns in
 * order. A few named columns set the title, the notes or a one-time-password field; exp_month and
 * exp_year are joined into one expiry field; status and tags are dropped. Every other column
 * becomes a field named by GetFieldName, typed by GetType and hinted by GetAutofill. Failing rows
 * go to D.Error, and the rest continue.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class MyKiFormat : ImportFormatEx
    {
        private const string NAME = "MYKI";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION =
@"- Open MYKI app on your computer
- Enter your password and log in
- Select 'Settings' > 'Export Data' to export your data

Note: Select all the exported CSV files on the next step (press-and-hold Ctrl + left mouse click)";

        /// <summary>
        /// Field types chosen by raw column name, before any guessing from the readable name.
        /// </summary>
        private static readonly Dictionary<string, string> TYPE_HINTS = new Dictionary<string, string>
        {
            { "idIssuanceDate", "date" },
            { "idExpirationDate", "expiry" },
            { "cvv", "secret" }
        };

        /// <summary>
        /// Autofill hints by raw column name. Columns not listed here get no hint.
        /// </summary>
        private static readonly Dictionary<string, string> AUTOFILL_HINTS = new Dictionary<string, string>
        {
            { "cardNumber", "cc-number" },
            { "cardName", "cc-name" },
            { "cvv", "cc-csc" }
        };

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        /// <summary>
        /// Allows several files to be chosen at once, matching the instruction to select every
        /// exported CSV file.
        /// </summary>
        public override bool Multiselect => true;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream, string fileName)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new string[] { "," };
                // Headers are read per stream, so each file's rows are mapped by that file's own
                // first row.
                string[] headers = parser.ReadFields();
                while (!parser.EndOfData)
                {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        AddLine(database, headers, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// The raw header drives the table lookup, while guessing works on the readable name. For
        /// example, "cvv" gives "secret", and "cardNumber" is guessed from "Card Number".
        /// </summary>
        public string GetType(string header, string sanitized)
        {
            if (header != null && TYPE_HINTS.ContainsKey(header))
            {
                return TYPE_HINTS[header];
            }
            else
            {
                return ImportFormat.GuessFieldType(sanitized);
            }
        }

        public string GetAutofill(string header)
        {
            if (header != null && AUTOFILL_HINTS.ContainsKey(header))
            {
                return AUTOFILL_HINTS[header];
            }
            return null;
        }

        private void AddLine(XDatabase database, string[] mkHeaders, string[] mkFields)
        {
            D.Func();

            var builder = new XCard.Builder();
            // Only as many columns as both the header row and this row have are used; any extra
            // values or headers are ignored.
            int len = Math.Min(mkHeaders.Length, mkFields.Length);
            // A row with exactly three usable columns is treated as a note card.
            if (len == 3)
            {
                builder.SetType("note");
            }
            // The month is held until exp_year arrives, so exp_month must come earlier in the row.
            // Otherwise the field is written with an empty month, for example "/2030".
            string expMonth = null;
            for (int i = 0; i < len; i++)
            {
                if (mkHeaders[i] == "nickname")
                {
                    builder.SetTitle(mkFields[i]);
                }
                else if (mkHeaders[i] == "exp_month")
                {
                    expMonth = mkFields[i];
                }
                else if (mkHeaders[i] == "exp_year")
                {
                    // With month "04" and year "2030", the field value is "04/2030".
                    builder.AddField(StringModel.GetString("expires_field"), string.Format("{0}/{1}", expMonth, mkFields[i]), "expiry", "cc-exp");
                }
                else if (mkHeaders[i] == "status" || mkHeaders[i] == "tags")
                {
                    continue;
                }
                else if (mkHeaders[i] == "additionalInfo" || mkHeaders[i] == "content")
                {
                    builder.SetNotes(mkFields[i]);
                }
                else if (mkHeaders[i] == "twofaSecret" || mkHeaders[i] == "authToken")
                {
                    builder.AddField(StringModel.GetString("one_time_password_field"), mkFields[i], "one_time_password", "one-time-code");
                }
                else
                {
                    string fieldName = GetFieldName(mkHeaders[i]);
                    builder.AddField(fieldName, mkFields[i], GetType(mkHeaders[i], fieldName), GetAutofill(mkHeaders[i]));
                }
            }
            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Turns a camelCase header into spaced words. A space goes before an upper-case letter
        /// that follows a non-upper one. "cardNumber" becomes "Card Number". "idIssuanceDate"
        /// becomes "Id Issuance Date", then "Issuance Date" once the leading "Id " is cut. Runs of
        /// capitals stay together, and digits count as non-upper.
        /// </summary>
        private string GetFieldName(string mkHeader)
        {
            var nameBuilder = new StringBuilder();
            bool wasLower = false;
            for (int i = 0; i < mkHeader.Length; i++)
            {
                char ch = mkHeader[i];
                if (i == 0)
                {
                    // Only the first character is forced to upper case, so "nickname" would read
                    // "Nickname".
                    ch = char.ToUpper(ch);
                }
                if (char.IsUpper(ch) && wasLower)
                {
                    nameBuilder.Append(' ');
                }
                nameBuilder.Append(ch);
                wasLower = !char.IsUpper(ch);
            }
            string fieldName = nameBuilder.ToString();
            if (fieldName.StartsWith("Id "))
            {
                fieldName = fieldName.Substring(3);
            }
            return fieldName;
        }
    }
}
