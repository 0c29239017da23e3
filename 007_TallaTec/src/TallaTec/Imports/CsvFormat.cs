/*
 * Reads comma-separated lines in the fixed order title, login, password, URL, notes, and adds one
 * card per line with the web_site symbol and the colour green. No header line is skipped, so a
 * header row in the file is imported as a card like any other.
 */
using TallaTec.Database.Xml;
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class CsvFormat : ImportFormat
    {
        #region Constants

        private const string NAME = "CSV (Comma Separated Values)";
        private const string DEFAULT_EXT = ".csv";

        #region Instruction

        private const string EXPORT_INSTRUCTION =
            @"Prepare your data in the following format:
 
   Title,Login,Password,URL,Notes

- One record per line
- Values are separated with commas
- A value must be enclosed with double quotes if it contains a comma or a line break";
        #endregion

        #endregion


        /// <summary>
        /// These are keys into StringModel for columns 1, 2 and 3, in that order.
        /// </summary>
        private static readonly string[] FIELD_NAMES = { "login_field", "password_field", "url_field" };

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        private const int NOTES_INDEX = 4;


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

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            using (var reader = new TextFieldParser(new StreamReader(stream, Encoding.Default))) {
                reader.TextFieldType = FieldType.Delimited;
                reader.Delimiters = new[] { "," };

                // An exception from reading or adding one line is caught for that line alone, so
                // the remaining lines are still imported.
                while (!reader.EndOfData) {
                    try {
                        var csvFields = reader.ReadFields();
                        AddLine(database, csvFields);
                    }
                    catch (Exception ex) {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] csvFields)
        {
            D.Func();

            if (csvFields.Length >= 1) {
                var builder = new XCard.Builder().
                    SetTitle(csvFields[0]).
                    SetSymbol("web_site").
                    SetColor("green").
                    SetUseWebsiteIcon();

                // Columns 1 to 3 map onto FIELD_NAMES shifted by one. The localized string becomes
                // the field label, while the untranslated key is passed to GuessFieldType.
                // Example: 'Mail,user,pw' gives a title plus login and password fields, with no
                // URL and no notes.
                for (var i = 1; i < 4; ++i) {
                    if (i < csvFields.Length) {
                        builder.AddField(StringModel.GetString(FIELD_NAMES[i - 1]), csvFields[i], GuessFieldType(FIELD_NAMES[i - 1]));
                    }
                }

                // Column 4 holds the notes; any columns after it are ignored.
                if (csvFields.Length > NOTES_INDEX) {
                    builder.SetNotes(csvFields[NOTES_INDEX]);
                }

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
