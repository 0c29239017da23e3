/*
 * Reads a comma-separated Password Box export and adds one card per data row to the database.
 * Convert discards the header row and then passes every remaining row to AddLine. AddLine maps
 * fixed column positions to a card with a fixed symbol and color.
 */
using System;
using TallaTec.Database.Xml;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class PasswordBoxFormat : ImportFormat
    {
        public override String Name
        {
            get { return NAME; }
        }
        
        public override String DefaultExt
        {
            get { return DEFAULT_EXT; }
        }

        public override String ExportInstruction
        {
            get { return EXPORT_INSTRUCTION; }
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new String[] { "," };
                // The first row is a header and is thrown away unread.
                parser.ReadFields();
                while (!parser.EndOfData)
                {
                    String[] fields = parser.ReadFields();
                    AddLine(database, fields);
                }
            }
        }

        private void AddLine(XDatabase database, String[] pbFields)
        {
            D.Func();
            // A row needs at least five columns (title, three fields, notes); shorter rows are
            // silently dropped.
            if (pbFields.Length > NOTES_INDEX)
            {
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(pbFields[TITLE_INDEX])
                    .SetSymbol("web_site")
                    .SetColor("green");
                for (int i = FIRST_FIELD_INDEX; i < NOTES_INDEX; i++)
                {
                    if (i < pbFields.Length)
                    {
                        cardBuilder.AddField(FIELD_NAMES[i - FIRST_FIELD_INDEX], pbFields[i], GuessFieldType(FIELD_NAMES[i - FIRST_FIELD_INDEX]));
                    }
                }
                cardBuilder.SetNotes(pbFields[NOTES_INDEX]);
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        private const String NAME = "Password Box";
        private const String DEFAULT_EXT = ".csv";
        private const String EXPORT_INSTRUCTION = "- Start Password Box app on your computer\r\n"
            + "- Enter your password and log in\r\n"
            + "- Select 'File' > 'Export' in the menu\r\n"
            + "- Save the resulting CSV file";

        /// <summary>
        /// The order must match export columns 1 to 3; the array is indexed by column minus
        /// FIRST_FIELD_INDEX.
        /// </summary>
        private static readonly String[] FIELD_NAMES = { "UserID", "Password", "URL" };

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        /// <summary>
        /// This is the notes column, and it is also the lowest index a row must reach to be
        /// imported.
        /// </summary>
        private const int NOTES_INDEX = 4;
    }
}
