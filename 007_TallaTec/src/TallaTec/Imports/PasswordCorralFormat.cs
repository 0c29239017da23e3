/*
 * Imports a comma-separated export with no header skipped and makes one card per row, with a lock
 * symbol and green color. AddLine maps column 0 to the title, columns 1 to 4 to fields named by
 * FIELD_NAMES and column 7 to the notes. Columns 5 and 6 are not read.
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
    public class PasswordCorralFormat : ImportFormat
    {
        private const string NAME = "Password Corral";
        /// <summary>
        /// Null: this format declares no default file extension.
        /// </summary>
        private const string DEFAULT_EXT = null;
        private const string EXPORT_INSTRUCTION = "- Start Password Corral app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export Passwords...' in the menu\r\n" +
            "- Select 'Create a plain text CSV export file'\r\n" +
            "- Choose a file name and save the resulting file";

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        private const int NOTES_INDEX = 7;

        /// <summary>
        /// Keys for columns 1 to 4, in order. Each key is passed to StringModel.GetString for the
        /// field name and to GuessFieldType for the field type.
        /// </summary>
        private static readonly string[] FIELD_NAMES = {"login_field", "password_field", "url_field", "E-mail" };

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                // A failing row goes to D.Error, and the loop continues with the next row.
                while (!parser.EndOfData)
                {
                    try
                    {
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

        private void AddLine(XDatabase database, string[] pcFields)
        {
            D.Func();

            if (pcFields.Length >= 1)
            {
                var builder = new XCard.Builder()
                    .SetTitle(pcFields[0])
                    .SetSymbol("lock")
                    .SetColor("green")
                    .ResetUseWebsiteIcon();

                // Field i takes column i + 1 only if that column exists. A three-column row yields
                // the title plus the first two fields, and no notes.
                for (var i = 0; i < FIELD_NAMES.Length; i++)
                {
                    if (i + 1 < pcFields.Length)
                    {
                        builder.AddField(StringModel.GetString(FIELD_NAMES[i]), pcFields[i + 1], ImportFormat.GuessFieldType(FIELD_NAMES[i]));
                    }
                }

                // Notes are set only when the row has at least eight columns.
                if (pcFields.Length > 7)
                {
                    builder.SetNotes(pcFields[7]);
                }

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
