/*
 * Reads a comma-separated export, drops its first line, and turns each later row into one card in
 * the given database. Convert owns the TextFieldParser and hands each row's field array to
 * AddLine. AddLine maps fixed column positions onto the card's title, notes and three typed
 * fields, then stores the card through AddToDatabase. A row that throws while being read or added
 * is passed to D.Error and skipped, so one bad row does not end the import.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class BB10PasswordKeeperFormat : ImportFormat
    {
        private const string NAME = "BlackBerry 10 Password Keeper";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
"- Start Password Keeper on a phone\r\n" +
"- Enter your password and log in\r\n" +
"- Select 'Setting' from the menu \r\n" +
"- Scroll down and press 'Export Passwords' button\r\n" +
"- Set 'Encryption' to Off and save the file\r\n" +
"- Copy the resulting CSV file to PC";

        /// <summary>
        /// Column positions within each row: URL first, then user name, password, extra text, and
        /// the entry name that becomes the card title.
        /// </summary>
        private const int URL_INDEX = 0;
        private const int USERNAME_INDEX = 1;
        private const int PASWORD_INDEX = 2;
        private const int EXTRA_INDEX = 3;
        private const int NAME_INDEX = 4;
        private const int FAV_INDEX = 6;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();


        /// <summary>
        /// Empties both per-import maps so that nothing carries over from one import to the next.
        /// </summary>
        public override void Reset()
        {
            D.Func();
            
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            // The stream is decoded as UTF-8, and commas split fields; TextFieldParser also
            // honours quoted fields, so a quoted value may contain commas.
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                // skip header line
                parser.ReadLine();

                while (!parser.EndOfData)
                {
                    // The try sits inside the loop, so an exception only costs the current row and
                    // reading continues with the next one.
                    try
                    {
                        var fields = parser.ReadFields();

                        AddLine(database, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] pkFields)
        {
            D.Func();

            // Only rows with at least six fields become cards; shorter rows are ignored without
            // reaching D.Error.
            if (pkFields.Length >= 6)
            {
                var builder = new XCard.Builder()
                    .SetTitle(pkFields[NAME_INDEX])
                    .SetNotes(pkFields[EXTRA_INDEX]);

                // Field labels come from StringModel lookups, while the third argument gives each
                // field its kind: login, password or website.
                builder.AddField(StringModel.GetString("login_field"), pkFields[USERNAME_INDEX], "login");
                builder.AddField(StringModel.GetString("password_field"), pkFields[PASWORD_INDEX], "password");
                builder.AddField(StringModel.GetString("url_field"), pkFields[URL_INDEX], "website");

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
