/*
 * Reads a comma-separated export and turns each row into one green card in the given database.
 * Convert walks the rows with a TextFieldParser and passes each one to AddLine. AddLine reads the
 * first column as the title, the last column as the notes and the columns between them as
 * name/value pairs. No header row is skipped. A row that throws is handed to D.Error, and the next
 * row is read.
 */
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Support;
using TextFieldParser = Microsoft.VisualBasic.FileIO.TextFieldParser;

namespace TallaTec.Imports
{
    public class DataVaultFormat: ImportFormat
    {
        private const string NAME = "DataVault";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Start DataVault app on your computer\r\n- Enter your password and log in\r\n- Select 'Tools' > 'Export...' in the menu\r\n- Choose 'All Items (DVX, CSV)'\r\n- Save the resulting CSV file";
        
        public override string Name { get { return NAME; } }
        public override string DefaultExt { get { return DEFAULT_EXT; } }
        public override string ExportInstruction { get { return EXPORT_INSTRUCTION; } }

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new[] { "," };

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

        private void AddLine(XDatabase database, string[] dvFields)
        {
            D.Func();
            // Only an empty row is dropped here. With a single column, that column serves as both
            // the title and the notes.
            if (dvFields.Length < FIRST_FIELD_INDEX) return;

            var builder = new XCard.Builder()
                .SetTitle(dvFields[TITLE_INDEX])
                .SetColor("green")
                .ResetUseWebsiteIcon()
                .SetNotes(dvFields[dvFields.Length - 1]);

            // Pairs sit between the title and the notes column, so two columns are removed before
            // halving. With 7 columns, (7-2)/2 = 2 pairs are read from columns 1-4, and column 5
            // is not read. Rows with fewer than 4 columns give zero pairs.
            int count  = (dvFields.Length - 2)/2;

            for (int i = 0; i < count; i++)
            {
                var name = dvFields[FIRST_FIELD_INDEX + i*2];
                var value = dvFields[FIRST_FIELD_INDEX + i*2 + 1];
                // A pair is skipped only when both its name and its value are empty. A pair with
                // one side filled is kept.
                if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(value)) continue;
                // The field type is guessed from the name column, which holds the same text as
                // name.
                builder.AddField(name, value, GuessFieldType(dvFields[FIRST_FIELD_INDEX + i*2]));
            }

            AddToDatabase(database, builder.Build());
        }
    }
}
