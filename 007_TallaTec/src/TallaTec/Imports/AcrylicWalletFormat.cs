/*
 * Reads an Acrylic Wallet CSV export without any header handling: every line, including the first,
 * is treated as a record and becomes one green card. AddLine takes the first column as the title,
 * the last as the notes, and every non-empty column between them as an unnamed field. A record
 * that fails to parse or build is logged and skipped.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json.Linq;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class AcrylicWalletFormat : ImportFormat
    {
        private const string NAME = "Acrylic Wallet";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start AcrylicWallet app on your computer (Mac)\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export' > 'CSV...' in the menu\r\n" +
            "- Save the resulting CSV file";

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            using (TextFieldParser tfp = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                tfp.TextFieldType = FieldType.Delimited;
                tfp.Delimiters = new[] {","};

                while (!tfp.EndOfData)
                {
                    try
                    {
                        string[] awFields = tfp.ReadFields();
                        AddLine(database, awFields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] awFields)
        {
            D.Func();

            // At least two columns are needed; with exactly two the card has only a title and
            // notes.
            if (awFields.Length > FIRST_FIELD_INDEX)
            {
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(awFields[TITLE_INDEX])
                    .SetColor("green")
                    .ResetUseWebsiteIcon()
                    .SetNotes(awFields[awFields.Length - 1]);

                // Example: Bank, user, pw, (empty), memo gives title Bank, fields user and pw, and
                // notes memo; the empty column is dropped.
                for (int fieldIndex = FIRST_FIELD_INDEX; fieldIndex < awFields.Length - 1; fieldIndex++)
                {
                    if (!String.IsNullOrEmpty(awFields[fieldIndex]))
                    {
                        // No header row is read, so fields carry neither a name nor a type.
                        cardBuilder.AddField(null, awFields[fieldIndex], null);
                    }
                }

                AddToDatabase(database, cardBuilder.Build());
            }
        }
    }
}
