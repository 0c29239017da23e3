/*
 * Turns a tab-delimited text export into cards, one card per row. Convert reads the stream with
 * the platform default encoding and passes each parsed row to AddLine. AddLine maps column 0 to
 * the title, columns 1 to 4 to named fields and column 5 to the notes. No header row is skipped,
 * so every row that parses becomes a card.
 */
using System;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;
using Microsoft.VisualBasic.FileIO;

namespace TallaTec.Imports
{
    public class AcerosePasswordVaultFormat : ImportFormat
    {
        private const string NAME = "Acerose PasswordVault";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Start Acerose PasswordVault Format app on your computer\r\n" +
            "- Enter your user name and password and log in\r\n" +
            "- Select 'File' > 'Export records...' in the menu\r\n" +
            "- Select Tab delimiter\r\n" +
            "- Save the resulting CSV file";

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        private const int NOTES_INDEX = 5;

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Field name keys for columns 1 to 4, indexed by column minus FIRST_FIELD_INDEX. Each key
        /// is passed both to StringModel.GetString for the shown field name and to GuessFieldType
        /// for the field type.
        /// </summary>
        private static readonly string[] FIELD_NAMES = { "login_field", "password_field", "url_field", "Date" };

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "\t" };

                while (!parser.EndOfData)
                {
                    try
                    {
                        // A row that throws while parsing or adding is handed to D.Error and the
                        // loop moves on, so one bad row does not end the import.
                        string[] fields = parser.ReadFields();
                        AddLine(database, fields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] apvFields)
        {
            D.Func();

            if (apvFields.Length >= 1)
            {
                var builder = new XCard.Builder()
                    .SetTitle(apvFields[0])
                    .SetSymbol("web_site")
                    .SetColor("green")
                    .ResetUseWebsiteIcon();

                // Only columns that exist are added. A row of three columns yields the title plus
                // fields for columns 1 and 2, and no notes because column 5 is missing.
                for (var i = FIRST_FIELD_INDEX; i < NOTES_INDEX; i++)
                {
                    if (i < apvFields.Length)
                    {
                        builder.AddField(StringModel.GetString(FIELD_NAMES[i - FIRST_FIELD_INDEX]), apvFields[i], ImportFormat.GuessFieldType(FIELD_NAMES[i - FIRST_FIELD_INDEX]));
                    }
                }

                if (apvFields.Length > NOTES_INDEX)
                {
                    builder.SetNotes(apvFields[NOTES_INDEX]);
                }

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
