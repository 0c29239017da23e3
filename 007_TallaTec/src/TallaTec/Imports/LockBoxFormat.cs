/*
 * Imports a comma-separated export with a fixed column layout as one card per row, grouping cards
 * under labels named by a group column. Convert reads every row, including the first, and passes
 * it to AddLine. Any exception for a row goes to D.Error, and that row is skipped. AddLine maps
 * fixed columns to named fields, notes and extra fields. When a group is present, AddLabel creates
 * or reuses the label and its color, which GetCardColor applies to the card. The label and color
 * maps persist on the instance until Reset clears them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;
using TextFieldParser = Microsoft.VisualBasic.FileIO.TextFieldParser;

namespace TallaTec.Imports
{
    public class LockBoxFormat: ImportFormat
    {
        private const string NAME = "CoffeeCup LockBox 4.x";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- CoffeeCup LockBox app on your computer\r\n- Enter your password and log in\r\n- Select 'File' > 'Export' > 'Export to Comma Separated Values...' in the menu\r\n- Set to export All accounts in the database\r\n- Save the resulting file";
        
        public override string Name { get { return NAME; } }
        public override string DefaultExt { get { return DEFAULT_EXT; } }
        public override string ExportInstruction { get { return EXPORT_INSTRUCTION; } }

        /// <summary>
        /// Maps a group name to its label id, giving one label per distinct group text.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Holds the color assigned to each group's label when that label is first added.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        // Fields
        private static readonly string[] FIELD_NAMES = { "login_field", "password_field", "url_field", "", "Contact Email", "Company", ""};
        /// <summary>
        /// Names for columns 9 through 28, in column order. Column c is named EXTRA_FIELD_NAMES[c -
        /// 9].
        /// </summary>
        private static readonly string[] EXTRA_FIELD_NAMES = {"Telephone", "Fax", "Address", "City", "State", "Zip Code", "Country", "Custom 8", "Custom 9", "Custom 10", "Custom 11", "Custom 12", "Custom 13", "Custom 14", "Custom 15", "Custom 16", "Custom 17", "Custom 18", "Custom 19", "Custom 20"};

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        /// <summary>
        /// Column 8 holds the notes, between the fixed fields in columns 1-7 and the extra fields.
        /// </summary>
        private const int NOTES_INDEX = 8;
        private const int FIRST_EXTRA_FIELD_INDEX = 9;
        /// <summary>
        /// The registration key and group columns sit after the extra fields. Reading them from a
        /// row shorter than 32 columns throws, and Convert catches that.
        /// </summary>
        private const int REGISTRATION_KEY_INDEX = 30;
        private const int GROUP_INDEX = 31;
        
        public LockBoxFormat()
        {
        }
        
        /// <summary>
        /// Clears the group maps so a later import starts without labels from this one.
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
            using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                while (!parser.EndOfData)
	            {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        AddLine(database, fields);
                    }   
	                catch (System.Exception e)
	                {
                        D.Error(e);
	                }
	            }
            }
        }

        private void AddLine(XDatabase database, string[] lbFields)
        {
            D.Func();
            if (lbFields.Length < 0) return;

            var builder = new XCard.Builder()
                .SetTitle(lbFields[TITLE_INDEX])
                .SetSymbol("web_site")
                .SetColor("green")
                .ResetUseWebsiteIcon();

            // Column 1 + i gets the name FIELD_NAMES[i], passed through StringModel. Entries with
            // an empty name skip their column, so columns 4 and 7 are not stored.
            for (int i = 0; i < FIELD_NAMES.Length; i++)
            {
                if (!string.IsNullOrEmpty(FIELD_NAMES[i]))
                {
                    builder.AddField(StringModel.GetString(FIELD_NAMES[i]), lbFields[FIRST_FIELD_INDEX + i],
                                     GuessFieldType(FIELD_NAMES[i]));
                }
            }

            // The registration key is added even when it is empty. Its <br> markers become line
            // breaks, as in the notes.
            builder.AddField("Registration key", lbFields[REGISTRATION_KEY_INDEX].Replace("<br>", "\n"), "text");
            builder.SetNotes(lbFields[NOTES_INDEX].Replace("<br>", "\n"));

            // Extra fields are added only when their column has a value. For example, text in
            // column 11 becomes an 'Address' field.
            for (int i = 0; i < EXTRA_FIELD_NAMES.Length; i++)
            {
                if (!string.IsNullOrEmpty(lbFields[FIRST_EXTRA_FIELD_INDEX + i]))
                {
                    builder.AddField(EXTRA_FIELD_NAMES[i], lbFields[FIRST_EXTRA_FIELD_INDEX + i], GuessFieldType(EXTRA_FIELD_NAMES[i]));
                }
            }

            // A non-empty group adds the card to that group's label and replaces the default green
            // with the label's color.
            if (!string.IsNullOrEmpty(lbFields[GROUP_INDEX]))
            {
                int labelId = AddLabel(database, lbFields[GROUP_INDEX]);

                builder.AddLabel(labelId)
                    .SetColor(GetCardColor(lbFields[GROUP_INDEX]));
            }

            builder.ResetUseWebsiteIcon();

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Adds a label the first time a group name is seen, storing its id and the next color.
        /// Later calls with the same name return the stored id.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            int id = 0;

            if (!_labelIds.ContainsKey(name))
            {
                var xLabel = new XLabel.Builder()
                    .SetName(name)
                    .Build();

                id = AddToDatabase(database, xLabel);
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
        /// Returns the color stored by AddLabel, or dark_green for an empty or unknown name.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName))
            {
                if (_colors.ContainsKey(labelName))
                {
                    return _colors[labelName];
                }
            }

            return "dark_green";
        }
    }
}
