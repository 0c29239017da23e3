/*
 * Imports a headerless CSV export into an XDatabase by column position. Column 0 is the title,
 * columns 1 to 3 become URL, login and password fields, and column 4 becomes the notes. Each row
 * is parsed on its own, and a row that throws is passed to D.Error and skipped.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class DashlaneFormat : ImportFormat
    {
        private const string NAME = "Dashlane";
        private const string DEFAULT_EXT = null;

        private const string EXPORT_INSTRUCTION =
            "- Start Dashlane app on your computer\r\n" +
            "- Select 'File' > 'Export' > 'Unsecured archive (readable) in CSV format' in the menu\r\n" +
            "- Enter your master password\r\n" +
            "- Save the resulting file\r\n" +
            "\r\n" +
            "Note: Only Passwords can be imported correctly due to the CSV format restrictions.";
        
        /// <summary>
        /// Column positions within each row; the three field columns start at FIRST_FIELD_INDEX and
        /// follow FIELD_NAMES order.
        /// </summary>
        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        private const int NOTES_INDEX = 4;

        /// <summary>
        /// These strings serve both as resource keys for the field labels and as the names passed
        /// to GuessFieldType.
        /// </summary>
        private static readonly string[] FIELD_NAMES = 
        {
            "url_field",
            "login_field",
            "password_field"
        };

        public override string Name
        {
            get { return NAME; }
        }

        public override string DefaultExt
        {
            get { return DEFAULT_EXT; }
        }

        public override string ExportInstruction
        {
            get
            {
                return EXPORT_INSTRUCTION;
            }
        }
        
        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };
                while (!parser.EndOfData)
                {
                    try
                    {
                        var dlFields = parser.ReadFields();
                        AddLine(database, dlFields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] dlFields)
        {
            D.Func();
            // Empty rows are skipped, as are rows whose first cell starts with "{".
            if (dlFields.Length >= 1 && !dlFields[0].StartsWith("{"))
            {
                var card = new XCard.Builder()
                    .SetTitle(dlFields[TITLE_INDEX])
                    .SetSymbol("web_site")
                    .SetColor("green")
                    .ResetUseWebsiteIcon();

                // Example: row ["Mail", "m.test", "me", "pw", "note"] gives title Mail, URL
                // m.test, login me, password pw and notes "note". A three-cell row gets only the
                // URL and login fields.
                for (var i = FIRST_FIELD_INDEX; i < FIRST_FIELD_INDEX + FIELD_NAMES.Length; i++)
                {
                    if (i < dlFields.Length)
                    {
                        card.AddField(StringModel.GetString(FIELD_NAMES[i - FIRST_FIELD_INDEX]), dlFields[i],
                            GuessFieldType(FIELD_NAMES[i - FIRST_FIELD_INDEX]));
                    }
                }

                // Notes are set only when the row has a fifth cell.
                if (dlFields.Length > NOTES_INDEX)
                {
                    card.SetNotes(dlFields[NOTES_INDEX]);
                }

                AddToDatabase(database, card.Build());
            }
        }
    }
}
