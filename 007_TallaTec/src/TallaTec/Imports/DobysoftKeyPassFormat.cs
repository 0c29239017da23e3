/*
 * Imports a comma-separated export whose rows are either folder headers or entries, and files each
 * entry under a label named after the most recent folder. Convert skips the header row and clears
 * placeholder values. IsFolder then tells folder rows apart: a folder row only updates _labelName,
 * while any other row goes to AddCard. AddCard creates the label on first use through AddLabel,
 * which also picks that label's color, and GetCardColor colors the card to match. The label and
 * color maps live on the instance, so they carry over between imports unless Reset is called.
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
    public class DobysoftKeyPassFormat : ImportFormat
    {
        private const string NAME = "Dobysoft KeyPass";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Start Dobysoft KeyPass app on your computer\r\n- Enter your password and log in\r\n- Select 'File' > 'Export to' > 'CSV File' in the menu\r\n- Save the resulting file";

        public override string Name { get { return NAME; } }
        public override string DefaultExt { get { return DEFAULT_EXT; } }
        public override string ExportInstruction { get { return EXPORT_INSTRUCTION; } }

        /// <summary>
        /// Maps a folder name to the id returned when its label was added. Each folder name becomes
        /// one label, however many entries it holds.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Holds the color chosen for each label when it is first created; it is filled in step
        /// with _labelIds.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();
        /// <summary>
        /// Label used for entries that appear before any folder row.
        /// </summary>
        private string _labelName = "Database";

        // Fields
        private static readonly string[] FIELD_NAMES = {"url_field", "login_field", "password_field"};
        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;
        // Notes are inside fields after 3 normal fields
        private const int NOTES_INDEX = 4;

        public DobysoftKeyPassFormat()
        {
        }

        /// <summary>
        /// Restores the starting state, including the default label name. A second import on the
        /// same instance then does not reuse labels or colors recorded during the first.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            _labelIds.Clear();
            _colors.Clear();
            _labelName = "Database";
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                var isFirstLine = true;
                while (!parser.EndOfData)
                {
                    if (isFirstLine)
                    {
                        isFirstLine = false;
                        // The first row is read and dropped as a header.
                        parser.ReadFields();
                        continue;
                    }
                    var line = parser.ReadFields();

                    for (var j = 0; j < line.Length;  j++)
                    {
                        // The placeholder text is turned into null so it counts as empty, both in
                        // IsFolder and in the card fields.
                        if (line[j] == "<Change value>")
                        {
                            line[j] = null;
                        }
                    }

                    if (IsFolder(line))
                    {
                        // A folder row whose first column is empty keeps the previous label name.
                        if (!string.IsNullOrEmpty(line[0]))
                        {
                            _labelName = line[0];
                        }
                        continue;
                    }
                    
                    AddCard(database, line);
                }
            }
        }

        /// <summary>
        /// A row counts as a folder when every column after the first is null or empty, so a
        /// one-column row is treated as a folder too.
        /// </summary>
        private bool IsFolder(string[] kpFields)
        {
            for (var i = 1; i < kpFields.Length; i++)
            {
                if (!string.IsNullOrEmpty(kpFields[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private void AddCard(XDatabase database, string[] kpFields)
        {
            D.Func();
            if (kpFields.Length < 1) return;


            // The label is added before the color lookup below, so GetCardColor finds the color
            // that AddLabel has just stored.
            var labelId = AddLabel(database, _labelName);

            var builder = new XCard.Builder()
                .SetTitle(kpFields[TITLE_INDEX])
                .SetSymbol("web_site")
                .SetColor(GetCardColor(_labelName))
                .ResetUseWebsiteIcon();

            // Columns 1 to 3 map to FIELD_NAMES[0..2] (URL, login and password), with display
            // names taken from StringModel. Columns missing from a short row are left out.
            for (int i = 1; i < 4; i++)
            {
                if (i < kpFields.Length)
                {
                    builder.AddField(StringModel.GetString(FIELD_NAMES[i - 1]), kpFields[i], GuessFieldType(FIELD_NAMES[i - 1]));
                }
            }

            // Notes come from column 4 only when the row reaches that far.
            if (kpFields.Length > NOTES_INDEX)
            {
                builder.SetNotes(kpFields[NOTES_INDEX]);
            }

            builder.AddLabel(labelId);

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// For a known name, returns the stored id. Otherwise it adds a new label, records its id
        /// and takes the next color from GetNextColor. Names are compared exactly by the
        /// dictionary, so names that differ only in case give separate labels.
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
        /// Falls back to dark_green when the label name is empty or has no stored color.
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
