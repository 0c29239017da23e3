/*
 * Imports a comma-separated export in which each row holds a title, three credential columns and a
 * notes column. Convert reads the rows one at a time with TextFieldParser and passes each one to
 * AddLine. A row that fails to parse or convert is logged and skipped, and the remaining rows are
 * still imported.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class Password360Format : ImportFormat
    {
        private const string NAME = "Password 360";
        private const string DEFAULT_EXT = null;
        private const string EXPORT_INSTRUCTION = "- Start Password 360 app on a phone" + "\r\n" +
                                                  "- Enter your password and log in" + "\r\n" +
                                                  "- Select 'More' > 'Export (Clear Text)' in the menu" + "\r\n" +
                                                  "- Copy the resulting CSV file to your computer";

		private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        private const int NOTES_INDEX = 4;
        /// <summary>
        /// Keys for columns 1 to 3, in order: column i uses FIELD_NAMES[i - 1].
        /// </summary>
        private static readonly string[] FIELD_NAMES = { "login_field", "password_field", "url_field" };

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            Log.Func();

            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                while (!parser.EndOfData)
                {
                    try
                    {
                        var p360Fields = parser.ReadFields();
                        AddLine(database, p360Fields);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] pFields)
        {
            Log.Func();

            // A row needs at least five columns (indexes 0 to 4); shorter rows are dropped without
            // logging, and columns after index 4 are ignored.
            if (pFields.Length > NOTES_INDEX)
            {
                var cardBuilder = new XCard.Builder().
                        SetTitle(pFields[TITLE_INDEX]).
                        SetSymbol("web_site").
                        SetColor("green").
                        ResetUseWebsiteIcon();

                for (var i = FIRST_FIELD_INDEX; i < NOTES_INDEX; i++)
                {
                    // The field label is the text StringModel returns for the key, while the type
                    // is guessed from the raw key; for i = 2 both use "password_field".
                    cardBuilder.AddField(StringModel.GetString(FIELD_NAMES[i - 1]), pFields[i], GuessFieldType(FIELD_NAMES[i - 1]));
                }

                cardBuilder.SetNotes(pFields[NOTES_INDEX]);

                AddToDatabase(database, cardBuilder.Build());
            }
        }
    }
}
