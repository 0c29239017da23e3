/*
 * Imports semicolon-separated One Key exports, one file per category and several files per run.
 * After the header line, each row holds the label, title, username and password, then optional
 * "Name-Value" columns. AddLine builds a card with login and password fields and colors it by the
 * label name. It turns the extra columns into fields or notes and attaches a label with that name.
 * Rows that throw are logged through D.Error and skipped.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class OneKeyFormat : ImportFormatEx
    {
        private const string NAME = "One Key";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION =
@"- Start One Key on your device
- Select 'Export/Import' in the side menu
- Press the 'Export' button
- Select a category to import and save the resulting CSV file
- Repeat this step for each category
- Transfer the exported files to the computer

Note: Select all the CSV files on the next step (press-and-hold Ctrl + left mouse click)";

        /// <summary>
        /// Fixed column order in each data row.
        /// </summary>
        private const int LABEL_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int USERNAME_INDEX = 2;
        private const int PASWORD_INDEX = 3;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override bool Multiselect => true;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream, string fileName)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                // One Key separates columns with ';' rather than ','.
                parser.Delimiters = new string[] { ";" };
                parser.ReadLine(); // skip headers
                while (!parser.EndOfData)
                {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        AddLine(database, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] okFields)
        {
            D.Func();

            // Rows without a password column are dropped without creating a card.
            if (okFields.Length > PASWORD_INDEX)
            {
                // The label column decides both the card color and, further down, the label
                // attached to the card.
                string color = GetCardColor(okFields[LABEL_INDEX]);
                var builder = new XCard.Builder()
                    .SetTitle(okFields[TITLE_INDEX])
                    .SetColor(color)
                    .ResetUseWebsiteIcon();
                builder.AddField(StringModel.GetString("login_field"), okFields[USERNAME_INDEX], "login");
                builder.AddField(StringModel.GetString("password_field"), okFields[PASWORD_INDEX], "password");
                for (int i = PASWORD_INDEX + 1; i < okFields.Length; i++)
                {
                    // Each extra column is split at its first '-'. "PIN-1234" gives name "PIN" and
                    // value "1234", and "Code-a-b" gives "Code" and "a-b". Columns with no '-' are
                    // skipped.
                    int separator = okFields[i].IndexOf('-');
                    if (separator != -1)
                    {
                        string fieldName = okFields[i].Substring(0, separator);
                        string fieldValue = okFields[i].Substring(separator + 1);
                        // The "Multiline text" entry becomes the card's notes instead of a field.
                        if (fieldName == "Multiline text")
                        {
                            builder.SetNotes(fieldValue);
                        }
                        else
                        {
                            builder.AddField(fieldName, fieldValue, GuessFieldType(fieldName));
                        }
                    }
                }

                int labelId = AddLabel(database, okFields[LABEL_INDEX]);
                builder.AddLabel(labelId);

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
