/*
 * Imports a semicolon-separated UTF-8 export, skipping its first line, and turns each row of at
 * least 11 columns into a green card. AddLine reads the title from column 1, four value/name
 * column pairs as fields and column 10 as the notes. A row that throws is handed to D.Error, and
 * the next row is read.
 */
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Support;
using TextFieldParser = Microsoft.VisualBasic.FileIO.TextFieldParser;

namespace TallaTec.Imports
{
    public class PasswordsAndPinsFormat: ImportFormat
    {
        private const string NAME = "Passwords & Pins";
        /// <summary>
        /// No default file extension is offered for this format.
        /// </summary>
        private const string DEFAULT_EXT = null;
        private const string EXPORT_INSTRUCTION = "Follow the export procedure described in the User Manual:\r\nhttp://www.motorcode.net/PasswordsAndPins/Support.html";
        
        public override string Name { get { return NAME; } }
        public override string DefaultExt { get { return DEFAULT_EXT; } }
        public override string ExportInstruction { get { return EXPORT_INSTRUCTION; } }

        // Fields
        private static readonly string[] FIELD_NAMES = {"E-Mail", "User Name", "Password/PIN", "Web Address"};

        private const int TITLE_INDEX = 1;
        private const int FIELD_COUNT = 4;
        private const int FIRST_FIELD_INDEX = 2;
        private const int NOTES_INDEX = 10;
        
        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new[] { ";" };

                parser.ReadLine(); //Skip first line

                while (!parser.EndOfData)
                {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        AddLine(database, fields);
                    }
                    catch (System.Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] papFields)
        {
            D.Func();
            // Rows must reach the notes column at index 10, so rows with 10 or fewer columns are
            // dropped.
            if (papFields.Length <= NOTES_INDEX) return;

            var builder = new XCard.Builder()
                .SetTitle(papFields[TITLE_INDEX])
                .SetSymbol("web_site")
                .SetColor("green")
                .ResetUseWebsiteIcon();

            for (int i = 0; i < FIELD_COUNT; i++)
            {
                // Pair i keeps its value at column (i+1)*2 and its name in the column after it. So
                // i = 0 reads value 2 and name 3, and i = 3 reads value 8 and name 9. An empty
                // name column falls back to FIELD_NAMES[i].
                var fieldName = string.IsNullOrEmpty(papFields[(i + 1)*2 + 1]) ? FIELD_NAMES[i] : papFields[(i + 1)*2 + 1];
                builder.AddField(fieldName, papFields[(i + 1)*2], GuessFieldType(fieldName));
            }

            // Each '|' in the notes column becomes a line break.
            builder.SetNotes(papFields[NOTES_INDEX].Replace("|", "\n"));

            AddToDatabase(database, builder.Build());
        }
    }
}
