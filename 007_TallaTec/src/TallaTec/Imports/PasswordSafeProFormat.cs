/*
 * Imports a comma-separated PasswordSafe Pro export in which a record's notes can run over several
 * physical lines. Convert skips the header, keeps the latest complete row in prevFields and only
 * hands it to AddLine once the next complete row or the end of data shows it cannot grow further.
 * Shorter rows in between are appended to the pending row. AddLine joins every column from
 * NOTES_INDEX on into the notes and, for a non-empty group, creates or reuses a label through
 * AddLabel and colors the card from _colors. Exceptions from parsing or AddLine are not caught
 * here and leave Convert.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class PasswordSafeProFormat : ImportFormat
    {
        private const string NAME = "PasswordSafe Pro (frusso)";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
"- Open PasswordSafe Pro on a phone\r\n" +
"- Enter your login and password\r\n" +
"- Select 'Import / Export' from the menu\r\n" +
"- Select 'Export CSV'\r\n" +
"- Press 'Start Export'\r\n" +
"- Your data will be saved to \\data\\frusso\\frPasswordSafe\\passwordSafe.csv file on a phone memory\r\n" +
"- Copy this file to the PC";

        /// <summary>
        /// Column 0 is not read; the title is column 1, and everything from column 6 onwards counts
        /// as notes.
        /// </summary>
        private const int TITLE_INDEX = 1;
        private const int GROUP_INDEX = 2;
        private const int USERNAME_INDEX = 3;
        private const int PASSWORD_INDEX = 4;
        private const int URL_INDEX = 5;
        private const int NOTES_INDEX = 6;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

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
                parser.Delimiters = new[] { "," };

                // skip header line
                parser.ReadLine();

                // Holds the row still waiting to be stored; it stays null until the first row with
                // at least seven fields, so short lines before that are dropped.
                string[] prevFields = null;

                while (!parser.EndOfData)
                {
                    var fields = parser.ReadFields();

                    // A row with seven or more fields starts a new record, so the pending one is
                    // complete and is stored first.
                    if (fields.Length > NOTES_INDEX)
                    {
                        if (prevFields != null)
                        {
                            AddLine(database, prevFields);
                        }

                        prevFields = fields;
                    }
                    else if (prevFields != null)
                    {
                        // some rows are split into several lines
                        // in such cases merge them with the previous row

                        var mergedFields = new string[prevFields.Length + fields.Length];

                        // E.g. a pending row of 7 fields plus a continuation line of 2 gives a
                        // 9-field row, and AddLine later joins fields 6, 7 and 8 with newlines
                        // into the notes.
                        prevFields.CopyTo(mergedFields, 0);
                        fields.CopyTo(mergedFields, prevFields.Length);

                        prevFields = mergedFields;
                    }
                }

                if (prevFields != null)
                {
                    // don't forget the last row
                    AddLine(database, prevFields);
                }
            }
        }

        private void AddLine(XDatabase database, string[] pspFields)
        {
            D.Func();

            if (pspFields.Length > NOTES_INDEX)
            {
                var builder = new XCard.Builder()
                    .SetTitle(pspFields[TITLE_INDEX]);

                builder.AddField("User name", pspFields[USERNAME_INDEX], "login");
                builder.AddField("Password", pspFields[PASSWORD_INDEX], "password");
                builder.AddField("Url", pspFields[URL_INDEX], "website");

                var sb = new StringBuilder();

                // Notes are columns 6 onward joined with '\n' and no leading separator; e.g.
                // "Line1" and "Line2" at indexes 6 and 7 become "Line1\nLine2".
                for (var i = NOTES_INDEX; i < pspFields.Length; i++)
                {
                    if (i > NOTES_INDEX)
                    {
                        sb.Append('\n');
                    }

                    sb.Append(pspFields[i]);
                }

                builder.SetNotes(sb.ToString());

                // add group
                if (!string.IsNullOrEmpty(pspFields[GROUP_INDEX]))
                {
                    // AddLabel runs before GetCardColor so the group's color exists when it is
                    // looked up; the empty check above matters because AddLabel itself does not
                    // reject empty names.
                    var id = AddLabel(database, pspFields[GROUP_INDEX]);
                    builder.AddLabel(id).SetColor(GetCardColor(pspFields[GROUP_INDEX]));
                }

                builder.SetUseWebsiteIcon();

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Creates a label the first time an exact name is seen and pairs it with the next color;
        /// later calls with the same name return the stored id.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            int id;

            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder().SetName(name).Build();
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
        /// Returns dark_green when the name is empty or has no stored color.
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
