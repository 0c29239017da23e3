/*
 * Imports a comma-separated UTF-8 export with a header row. Each row holds a group path, title,
 * user name, password, URL and notes, and becomes one card. The segments of the group path after
 * the first become labels through the base class's AddLabel.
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
    internal class KeePassXFormat : ImportFormatEx
    {
        private const string NAME = "KeePassX";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Start KeePassX app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'Database' > 'Export to CSV file' in the menu\r\n" +
            "- Save the resulting CSV file";

        private const int GROUP_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int USERNAME_INDEX = 2;
        private const int PASSWORD_INDEX = 3;
        private const int URL_INDEX = 4;
        private const int NOTES_INDEX = 5;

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
                // The first record is read as the header and its values are discarded.
                parser.ReadFields();

                while (!parser.EndOfData)
                {
                    // A failing row goes to D.Error and the import moves on to the next row.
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

        private void AddLine(XDatabase database, string[] kpxFields)
        {
            D.Func();

            // At least six columns are needed because the notes sit at index 5; shorter rows
            // produce no card.
            if (kpxFields.Length > NOTES_INDEX)
            {
                var builder = new XCard.Builder()
                    .SetTitle(kpxFields[TITLE_INDEX])
                    .SetNotes(kpxFields[NOTES_INDEX]);

                builder.AddField(StringModel.GetString("login_field"), kpxFields[USERNAME_INDEX], "login");
                builder.AddField(StringModel.GetString("password_field"), kpxFields[PASSWORD_INDEX], "password");
                builder.AddField(StringModel.GetString("url_field"), kpxFields[URL_INDEX], "website");

                // The path is split on slashes, empty pieces are dropped and the first piece is
                // skipped. "/Root/Internet/Mail" gives Root, Internet and Mail, and only Internet
                // and Mail become labels; a single-segment group adds none.
                var tokens = kpxFields[GROUP_INDEX].Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 1; i < tokens.Length; i++)
                {
                    var groupId = AddLabel(database, tokens[i]);
                    // An id of 0 means no label, so nothing is attached.
                    if (groupId != 0)
                    {
                        builder.AddLabel(groupId);
                    }
                }

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
