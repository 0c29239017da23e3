/*
 * Imports a CSV export one card per row, using TextFieldParser to read quoted, comma-separated
 * fields. Each row's first column names a label. A label is created once per distinct name and
 * stored with a color, so every card with that label shares the color. Columns 1 to 5 fill title,
 * login, password, website and notes, and from column 7 on the columns are read as name/value
 * pairs of custom fields. The label and color dictionaries live on the instance and carry over
 * between Convert calls until Reset clears them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class KeeperFormat : ImportFormat
    {
        /// <summary>
        /// Maps each label name to its database id and to its color; AddLabel fills both maps, and
        /// only Reset empties them.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private const string NAME = "Keeper";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = 
            "- Open your vault at https://keepersecurity.com/vault/\r\n"
            + "- Enter your password and log in\r\n"
            + "- Click the account name and choose 'Settings'\r\n"
            + "- Select 'Export' on the side menu\r\n"
            + "- Press 'Export Now' next to 'Export to .csv File'\r\n" 
            + "- Save the resulting CSV file";

        private const int LABEL_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int LOGIN_INDEX = 2;
        private const int PASSWORD_INDEX = 3;
        private const int URL_INDEX = 4;
        private const int NOTES_INDEX = 5;
        /// <summary>
        /// Column 6 is never read; custom fields start at 7 and come in name/value pairs.
        /// </summary>
        private const int FIRST_CUSTOM_FIELD_INDEX = 7;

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
            get { return EXPORT_INSTRUCTION; }
        }

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] {","};
                // With quoted fields, a comma inside quotes stays part of the value.
                parser.HasFieldsEnclosedInQuotes = true;

                while (!parser.EndOfData)
                {
                    // Any exception from reading or adding a row is logged, and the loop continues
                    // with the next row.
                    try
                    {
                        var fields = parser.ReadFields();
                        AddLine(database, fields);
                    }
                    catch (System.Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] kFields)
        {
            D.Func();
            // Rows with fewer than 5 columns are ignored. Five columns cover label through URL;
            // notes and custom fields are optional.
            if (kFields.Length >= 5)
            {
                var labelName = kFields[LABEL_INDEX];
                // An empty first column still creates a label with an empty name, but its cards
                // get dark_green because GetCardColor skips empty names.
                var labelId = AddLabel(database, labelName);

                var cardBuilder = new XCard.Builder()
                    .SetTitle(kFields[TITLE_INDEX])
                    .SetSymbol("web_site")
                    .SetColor(GetCardColor(labelName))
                    .ResetUseWebsiteIcon();
                
                // Login, password and URL fields are always added, even when empty, with localized
                // names from StringModel.
                cardBuilder.AddField(StringModel.GetString("login_field"), kFields[LOGIN_INDEX], "login");
                cardBuilder.AddField(StringModel.GetString("password_field"), kFields[PASSWORD_INDEX], "password");
                cardBuilder.AddField(StringModel.GetString("url_field"), kFields[URL_INDEX], "website");

                if (kFields.Length > NOTES_INDEX)
                {
                    cardBuilder.SetNotes(kFields[NOTES_INDEX]);
                }

                // i + 1 < Length keeps pairs whole: with 10 columns the pairs are (7,8), and
                // column 9 is dropped as an unpaired name.
                for (int i = FIRST_CUSTOM_FIELD_INDEX; i + 1 < kFields.Length; i += 2)
                {
                    cardBuilder.AddField(kFields[i], kFields[i + 1], GuessFieldType(kFields[i]));
                }

                cardBuilder.AddLabel(labelId);

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Returns the stored id for a known name. A new name creates a label and draws its color,
        /// so colors follow the order in which labels first appear.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
            int id;
            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder()
                    .SetName(name)
                    .Build();
                id = AddToDatabase(database, label);
                _labelIds.Add(name, id);
                _colors.Add(name, GetNextColor());
            }
            else
            {
                id = _labelIds[name];
            }

            return id;
        }

        /// <summary>
        /// Falls back to dark_green when the name is empty or has no stored color.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }
            return "dark_green";
        }
    }
}
