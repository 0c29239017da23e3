/*
 * Imports a comma-separated UTF-8 export with a header row and makes one card per row, with login,
 * password and website fields. Each card also gets a label named after this format's Name,
 * obtained through the base class's AddLabel.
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
    public class ChromeFormat : ImportFormatEx
    {
        private const string NAME = "Google Chrome";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Start Google Chrome browser on your computer\r\n" +
            "- Select 'Settings' in the menu\r\n" +
            "- Open 'Passwords' under 'Autofill' (if you cannot find it, press Ctrl+F and type 'passwords')\r\n" +
            "- Open the menu (3 dots) next to 'Saved passwords' title\r\n" +
            "- Select 'Export passwords...' in the menu\r\n" +
            "- Save the resulting CSV file";

        private const int TITLE_INDEX = 0;
        private const int URL_INDEX = 1;
        private const int USERNAME_INDEX = 2;
        private const int PASWORD_INDEX = 3;

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };
                // Discards the first line as the header. It is read raw rather than parsed, so its
                // columns are never checked.
                parser.ReadLine();

                while (!parser.EndOfData)
                {
                    // A row that throws is handed to D.Error, and the loop continues with the next
                    // row.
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

        private void AddLine(XDatabase database, string[] gcFields)
        {
            D.Func();

            // Rows need at least four columns: 0 is the title, 1 the URL, 2 the user name and 3
            // the password. Shorter rows are skipped without a card, and extra columns are
            // ignored.
            if (gcFields.Length > 3)
            {
                var builder = new XCard.Builder()
                    .SetTitle(gcFields[0]);

                builder.AddField(StringModel.GetString("login_field"), gcFields[2], "login");
                builder.AddField(StringModel.GetString("password_field"), gcFields[3], "password");
                builder.AddField(StringModel.GetString("url_field"), gcFields[1], "website");

                // Called for every row with the same name, Name, and the returned id is attached
                // to the card.
                var groupId = AddLabel(database, Name);
                builder.AddLabel(groupId);

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
