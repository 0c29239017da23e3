/*
 * Imports an AnyPassword Pro CSV export, read with the platform default encoding, and turns every
 * record with at least six columns into a website card. Columns 1 to 4 are mapped by position onto
 * the FIELD_NAMES keys, which supply the field name through StringModel and also feed GetFieldType
 * guessing. Column 5 holds notes whose line breaks are stored as markers, and GetNoteText turns
 * them back into control characters.
 */
using System;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class AnyPasswordFormat : ImportFormat
    {
        private const string NAME = "AnyPassword Pro";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start AnyPassword app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export to CSV...' in the menu\r\n" +
            "- Save the resulting CSV file";

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        private const int NOTES_INDEX = 5;
        private const int MODIFIED_INDEX = 6;

        /// <summary>
        /// Entry i names column i + 1, so the order must match the export's column order.
        /// </summary>
        private static readonly string[] FIELD_NAMES = new[]
        {
            "login_field",
            "password_field",
            "url_field",
            "Custom"
        };

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            using (TextFieldParser tfp = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                tfp.TextFieldType = FieldType.Delimited;
                tfp.Delimiters = new[] { "," };

                while (!tfp.EndOfData)
                {
                    try
                    {
                        string[] apFields = tfp.ReadFields();
                        AddLine(database, apFields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] apFields)
        {
            D.Func();

            // Six columns cover the title, four fields and the notes; shorter records are skipped,
            // and any columns after the notes are ignored.
            if (apFields.Length >= NOTES_INDEX + 1)
            {
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(apFields[TITLE_INDEX])
                    .SetSymbol("web_site")
                    .SetColor("dark_green")
                    .ResetUseWebsiteIcon()
                    .SetNotes(GetNoteText(apFields[NOTES_INDEX]));

                for (int fieldIndex = FIRST_FIELD_INDEX; fieldIndex < NOTES_INDEX; fieldIndex++)
                {
                    // fieldIndex runs from 1 to 4, so subtracting FIRST_FIELD_INDEX maps it onto
                    // FIELD_NAMES 0 to 3.
                    cardBuilder.AddField(StringModel.GetString(FIELD_NAMES[fieldIndex - FIRST_FIELD_INDEX]), apFields[fieldIndex],
                        GuessFieldType(FIELD_NAMES[fieldIndex - FIRST_FIELD_INDEX]));
                }

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Example: a&lt;13&gt;&lt;10&gt;b becomes a, CR, LF, b; a null or empty cell gives null
        /// notes.
        /// </summary>
        private static string GetNoteText(string text)
        {
            return !String.IsNullOrEmpty(text)
                ? text.Replace("<13>", "\r").Replace("<10>", "\n")
                : null;
        }
    }
}
