/*
 * Imports a CSV export whose first row holds column headers. Column 1 gives the card title and
 * column 2 the category; each column from 3 on becomes a field named by its header, except known
 * service columns, empty values and the two notes columns, which are merged into the card's notes.
 * Header names lose their "P_:" prefix. Categories become labels created once per name, each with
 * a color the card takes.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

#endregion

namespace TallaTec.Imports
{
    public class PasswordsMaxFormat : ImportFormat
    {
        private const string NAME = "Passwords Max";

        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start Passwords Max on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Export your data into CSV file";

        private const int NAME_INDEX = 1;

        private const int CATEGORY_INDEX = 2;

        private const int FIRST_FIELD_INDEX = 3;

        private const string NOTES_FIELD = "P_:Notes";

        private const string MORE_NOTES_FIELD = "P_:MoreNotes";

        private const string FIELD_NAME_PREFIX = "P_:";

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        /// <summary>
        /// Columns whose header exactly equals one of these names are skipped entirely; the
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        private static readonly string[] SERVICE_FIELDS = {
            "P_:ExpiryInterval", "P_:LastChangeDate", "P_:LastChangeTime",
            "P_:LastPasswordChangeDate", "P_:LastPasswordChangeTime",
            "P_:Monitor", "P_:SecondsToWait", "P_:WindowTitleToLocate",
            "P_:WindowContents", "P_:DoNotRepeatSeconds", "P_:Paste",
            "P_:Filename", "P_:SiteMustContain", "P_:Inactive"
        };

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
                parser.TextFieldType     = FieldType.Delimited;
                parser.Delimiters        = new[] {","};
                // Headers are read once before the loop and shared by every row, and each row's
                // values are matched to them by position.
                string[] pmHeaders = parser.ReadFields();
                while (!parser.EndOfData)
                {
                    try
                    {
                        var pmFields = parser.ReadFields();
                        AddLine(database, pmHeaders, pmFields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private bool IsServiceField(string name)
        {
            return Array.FindIndex(SERVICE_FIELDS, s => s == name) != -1;
        }

        private bool IsEmptyField(string value)
        {
            // Besides null and empty, only the exact text "/  /" counts as empty.
            return string.IsNullOrEmpty(value) || value == "/  /";
        }

        private void AddLine(XDatabase database, string[] pmHeaders, string[] pmFields)
        {
            D.Func();
            // A row longer or shorter than the header is cut to the shorter of the two: with 10
            // headers and an 8-value row, only columns 3 to 7 are read.
            var maxf = Math.Min(pmHeaders.Length, pmFields.Length);
            string notes = null;
            // Rows of three or fewer usable columns are dropped without a card.
            if (maxf > FIRST_FIELD_INDEX)
            {
                var builder = new XCard.Builder();
                builder.SetTitle(pmFields[NAME_INDEX]);
                for (var f = FIRST_FIELD_INDEX; f < maxf; f++)
                {
                    var fieldName  = pmHeaders[f];
                    var fieldValue =
                        pmFields[f].Replace("<13>", "").Replace("<10>", "\n");
                    if (IsServiceField(fieldName) || IsEmptyField(fieldValue))
                    {
                        continue;
                    }
                    if (fieldName == NOTES_FIELD || fieldName == MORE_NOTES_FIELD)
                    {
                        // The second notes column is appended after a dashed separator line: Notes
                        // "a" and MoreNotes "b" give "a", a newline, the dashes, a newline, then
                        // "b".
                        notes = (notes == null) ?
                            fieldValue : notes + "\n" + "---------------------------\n" + fieldValue;
                        builder.SetNotes(notes);
                    }
                    else
                    {
                        if (fieldName.StartsWith(FIELD_NAME_PREFIX))
                        {
                            // "P_:Username" becomes the field name "Username"; headers without the
                            // prefix are kept as written.
                            fieldName = fieldName.Substring(FIELD_NAME_PREFIX.Length);
                        }
                        builder.AddField(fieldName, fieldValue,
                            GuessFieldType(fieldName));
                    }
                }
                // An empty category returns 0, so the card gets no label and keeps the builder's
                // default color.
                var labelId = AddLabel(database, pmFields[CATEGORY_INDEX]);
                if (labelId != 0)
                {
                    builder.AddLabel(labelId).SetColor(GetCardColor(pmFields[CATEGORY_INDEX]));
                }
                builder.ResetUseWebsiteIcon();
                AddToDatabase(database, builder.Build());
            }
        }

        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                var item = new XLabel.Builder().SetName(name)
                    .Build();
                labelId = AddToDatabase(database, item);
                _labelIds.Add(name, labelId);
                _colors.Add(name, GetNextColor());
            }
            else
            {
                labelId = _labelIds[name];
            }
            return labelId;
        }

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
