using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class FirefoxFormat : ImportFormatEx
    {
        private const string NAME = "Firefox";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION =
@"- Start Firefox browser on your computer
- Select 'Settings' in the menu
- Select 'Logins and Passwords'
- Open the menu (3 dots) in the top-right corner next to your profile picture
- Select 'Export Logins...' in the menu
- Save the resulting CSV file

Attention: you must have Firefox version 80 or higher to be able exporting the passwords.";

        /// <summary>
        /// Column positions in each exported row: the URL first, then the username, then the
        /// password.
        /// </summary>
        private const int URL_INDEX = 0;
        private const int USERNAME_INDEX = 1;
        private const int PASWORD_INDEX = 2;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new string[] { "," };
                // The first line holds column names rather than a login, so it is read and
                // discarded without being parsed into fields.
                parser.ReadLine(); // skip headers

                while (!parser.EndOfData)
                {
                    // The try sits inside the loop, so one malformed row does not stop the
                    // remaining rows from being imported.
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

        private void AddLine(XDatabase database, string[] ffFields)
        {
            D.Func();

            if (ffFields.Length > 2 && !string.IsNullOrEmpty(ffFields[URL_INDEX]) && !ffFields[URL_INDEX].StartsWith("chrome://"))
            {
                var builder = new XCard.Builder()
                    .SetTitle(MiscUtils.GetHost(ffFields[URL_INDEX]));
                builder.AddField(StringModel.GetString("login_field"), ffFields[USERNAME_INDEX], "login");
                builder.AddField(StringModel.GetString("password_field"), ffFields[PASWORD_INDEX], "password");
                builder.AddField(StringModel.GetString("url_field"), ffFields[URL_INDEX], "website");

                // Every card from this import gets the same label, named by Name.
                int labelId = AddLabel(database, Name);
                builder.AddLabel(labelId);

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
