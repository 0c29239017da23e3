/*
 * Turns a Password Workbook Pro tab-separated export into one web-site card per line, after
 * skipping the header line. The first column is a dot-separated path: its last segment is the
 * title and each earlier segment becomes a label. Labels are cached by name, with colors keyed by
 * label id, until Reset. Columns 1 to 3 become login, password and URL fields under localized
 * names. Column 13, when present, becomes the notes.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.Text;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class PasswordWorkbookProFormat : ImportFormat
    {
        private const string NAME = "Password Workbook Pro";

        private const string DEFAULT_EXT = ".txt";

        private const string EXPORT_INSTRUCTION =
@"- Start Password Workbook Pro app on your computer
- Enter your password and log in
- Select 'File' > 'Export To' > 'Plain Text (tab separated)...' in the menu
- Save the resulting TXT file";

        /// <summary>
        /// Replaced by LABEL_DELIMITER in the card title and by a newline in the notes.
        /// </summary>
        private const string DELIMITER = @"»";

        private const string LABEL_DELIMITER = @".";

        /// <summary>
        /// Resource keys for columns 1 to 3 in order. AddLine passes each key to
        /// StringModel.GetString for the field name and to GuessFieldType for its type.
        /// </summary>
        private static readonly string[] FIELD_NAMES = new string[]
        {
            @"login_field",
            @"password_field",
            @"url_field"
        };

        private const int TITLE_INDEX = 0;

        private const int FIRST_FIELD_INDEX = 1;

        /// <summary>
        /// Notes are read from column 13 only; columns 4 to 12 are not used.
        /// </summary>
        private const int NOTES_INDEX = 13;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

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
                parser.Delimiters = new[] { "\t" };

                // skip header
                parser.ReadLine();

                while (!parser.EndOfData)
                {
                    try
                    {
                        var fields = parser.ReadFields();

                        AddLine(database, fields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] pwpFields)
        {
            D.Func();
            // Any record with at least one column becomes a card, even if it has only a title.
            if (pwpFields.Length >= FIRST_FIELD_INDEX)
            {
                var builder = new XCard.Builder().SetSymbol(@"web_site");

                var title = pwpFields[TITLE_INDEX];
                // Example: "Work.Email.my»site" gives labels "Work" and "Email" and the title
                // "my.site". Empty segments from leading, trailing or doubled dots are dropped. A
                // path with no segments leaves the card untitled and unlabelled.
                var titles = title.Split(new[] { @"." }, StringSplitOptions.RemoveEmptyEntries);
                if (titles.Length > 0)
                {
                    var cardTitle = titles[titles.Length - 1].Replace(DELIMITER, LABEL_DELIMITER);

                    builder.SetTitle(cardTitle);

                    for (var i = 0; i < titles.Length - 1; i++)
                    {
                        // Labels are looked up by segment name only, so "A.Shared.x" and
                        // "B.Shared.y" share one "Shared" label. SetColor is called once per
                        // label, with that label's color.
                        var labelId = AddLabel(database, titles[i]);
                        builder.AddLabel(labelId).SetColor(GetCardColor(labelId));
                    }
                }

                // The loop stops after three fields or at the end of a short row, whichever comes
                // first.
                for (var i = 0; i < FIELD_NAMES.Length && i + FIRST_FIELD_INDEX < pwpFields.Length; i++)
                {
                    var fieldName = FIELD_NAMES[i];
                    var fieldValue = pwpFields[i + FIRST_FIELD_INDEX];

                    builder.AddField(StringModel.GetString(fieldName), fieldValue, GuessFieldType(fieldName));
                }

                if (pwpFields.Length > NOTES_INDEX)
                {
                    builder.SetNotes(pwpFields[NOTES_INDEX].Replace(DELIMITER, "\n"));
                }

                builder.ResetUseWebsiteIcon();

                AddToDatabase(database, builder.Build());
            }
        }

        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder().SetName(name).Build();
                labelId = AddToDatabase(database, label);
                _labelIds.Add(name, labelId);
                _colors.Add(labelId, GetNextColor());
            }
            else
            {
                labelId = _labelIds[name];
            }
            return labelId;
        }

        /// <summary>
        /// An id of 0, or an id that AddLabel did not create, falls back to "dark_green".
        /// </summary>
        private string GetCardColor(int labelId)
        {
            if (labelId != 0 && _colors.ContainsKey(labelId))
            {
                return _colors[labelId];
            }

            return @"dark_green";
        }
    }
}
