/*
 * Imports the 1Password 8 CSV export of logins as cards. Convert reads the header row and passes
 * each following row to AddLine, which matches headers exactly and case-sensitively. Archived and
 * Favorite set flags, Title and Notes set text, Tags become labels, and OTPAuth becomes a
 * one-time-password field. Any other column, including Url, Username and Password, becomes a field
 * named by its header. Rows that throw are logged through D.Error and skipped.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    /*
       Import from 1Password 8 CSV files.
    */

    public class OnePassword8CsvFormat : ImportFormatEx
    {
        /// <summary>
        /// Header names as they appear in the first row. The comparison is exact, so case matters.
        /// </summary>
        private const string NAME = "1Password 8 (.csv)";
        private const string DEFAULT_EXT = ".csv";
        private const string TITLE_HEADER = "Title";
        private const string NOTES_HEADER = "Notes";
        private const string TAGS_HEADER = "Tags";
        private const string URL_HEADER = "Url";
        private const string USERNAME_HEADER = "Username";
        private const string PASSWORD_HEADER = "Password";
        private const string OTPAUTH_HEADER = "OTPAuth";
        private const string FAVORITE_HEADER = "Favorite";
        private const string ARCHIVED = "Archived";

        private static readonly string EXPORT_INSTRUCTION =
@"- Start 1Password 8 app on your computer
- Enter your password and log in
- Open the menu (...) and select 'Export'
- Enter your password
- Choose 'CSV (Logins and Passwords only)' format
- Save the resulting .csv file

Note: This format exports only logins and passwords. 
Use '1Password 8 (.1pux)' format for a complete data export.";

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
                        AddLine(database, headers, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] csvHeaders, string[] csvFields)
        {
            D.Func();

            var builder = new XCard.Builder();
            // Only columns present in both the header row and this row are read.
            int len = Math.Min(csvHeaders.Length, csvFields.Length);
            for (int i = 0; i < len; i++)
            {
                string header = csvHeaders[i];
                string field = csvFields[i];
                if (header == ARCHIVED)
                {
                    // Only the exact text "true" sets the flag; "True" or "1" gives false.
                    builder.SetIsArchived(field == "true");
                }
                else if (header == FAVORITE_HEADER)
                {
                    builder.SetHasStar(field == "true");
                }
                else if (header == TITLE_HEADER)
                {
                    builder.SetTitle(field);
                }
                else if (header == NOTES_HEADER)
                {
                    builder.SetNotes(SanitizeNotes(field));
                }
                else if (header == TAGS_HEADER)
                {
                    // Tags are separated by ';' with empty entries dropped, so "a;;b" yields the
                    // labels "a" and "b".
                    string[] tags = field.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string name in tags)
                    {
                        int labelId = AddLabel(database, name);
                        builder.AddLabel(labelId);
                    }
                }
                else if (header == OTPAUTH_HEADER)
                {
                    builder.AddField(StringModel.GetString("one_time_password_field"), field, "one_time_password");
                }
                else
                {
                    // The header text itself becomes the field name, and the field type is guessed
                    // from it.
                    builder.AddField(header, field, GuessFieldType(header));
                }
            }

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Strips one pair of surrounding double quotes, so a value "hi" wrapped in quotes becomes
        /// hi. A lone quote character (length 1), or a value quoted on only one side, stays as it
        /// is.
        /// </summary>
        private string SanitizeNotes(string notes)
        {
            if (!string.IsNullOrEmpty(notes) && notes.Length >= 2 && notes.StartsWith("\"") && notes.EndsWith("\""))
            {
                return notes.Substring(1, notes.Length - 2); // remove added quotes
            }
            else
            {
                return notes;
            }
        }
    }
}
