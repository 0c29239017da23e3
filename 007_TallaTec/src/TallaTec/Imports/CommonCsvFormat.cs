/*
 * Imports a plain CSV file in which each row is one record, with columns in the fixed order Title,
 * Login, Password, URL, Notes, OTP. Convert reads rows one at a time and passes each to AddLine,
 * which maps values to card parts by position and adds the card to the database. No header row is
 * skipped, so a first line of column names is imported as a record too.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class CommonCsvFormat : ImportFormat
    {
        private const string NAME = "CSV (Comma Separated Values)";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
                "Prepare your data in the following format:\r\n " +
                "\r\n   Title,Login,Password,URL,Notes,OTP\r\n\r\n" +
                "- One record per line\r\n" +
                "- Values are separated with commas\r\n" +
                "- A value must be enclosed with double quotes if it contains a comma or a line break";

        /// <summary>
        /// Column positions in a row; the switch in AddLine maps each position to a card part.
        /// </summary>
        private const int TITLE_INDEX = 0;
        private const int LOGIN_INDEX = 1;
        private const int PASSWORD_INDEX = 2;
        private const int URL_INDEX = 3;
        private const int NOTES_INDEX = 4;
        private const int OTP_INDEX = 5;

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

                while (!parser.EndOfData)
                {
                    // A row that fails to parse or convert is caught here, so the rows after it
                    // are still imported.
                    try
                    {
                        var csvFields = parser.ReadFields();
                        AddLine(database, csvFields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] csvFields)
        {
            D.Func();

            // An empty row produces no card.
            if (csvFields.Length != 0)
            {
                // Every card gets the same symbol and color, since this format carries no
                // category.
                var cardBuilder = new XCard.Builder()
                    .SetSymbol("web_site")
                    .SetColor("green")
                    .ResetUseWebsiteIcon();

                // Only values that exist are handled: a row of three values yields a title, a
                // login and a password, and values past the sixth column match no case and are
                // ignored.
                for (var i = 0; i < csvFields.Length; i++)
                {
                    switch (i)
                    {
                        case TITLE_INDEX:
                            cardBuilder.SetTitle(csvFields[0]);
                            break;
                        case LOGIN_INDEX:
                            // Field captions come from StringModel, while the two literal strings
                            // passed along are fixed for each column.
                            cardBuilder.AddField(StringModel.GetString("login_field"), csvFields[i], "login",
                                "username");
                            break;
                        case PASSWORD_INDEX:
                            cardBuilder.AddField(StringModel.GetString("password_field"), csvFields[i], "password",
                                "current-password");
                            break;
                        case URL_INDEX:
                            cardBuilder.AddField(StringModel.GetString("url_field"), csvFields[i], "website", "url");
                            break;
                        case NOTES_INDEX:
                            cardBuilder.SetNotes(csvFields[i]);
                            break;
                        case OTP_INDEX:
                            cardBuilder.AddField(StringModel.GetString("one_time_password_field"), csvFields[i],
                                "one_time_password", "one-time-code");
                            break;
                    }
                }

                AddToDatabase(database, cardBuilder.Build());
            }
        }
    }
}
