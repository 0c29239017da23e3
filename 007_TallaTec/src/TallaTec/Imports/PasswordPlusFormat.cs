/*
 * Reads a comma-separated Password Plus export, turning record rows into cards and their label
 * names into database labels. Convert keeps only the rows that IsRecordLine accepts. AddLine reads
 * each row as a title, a label, a run of name/value/flag triples and a trailing notes column.
 * Label ids and card colors are cached per label name in two dictionaries that stay on the
 * instance across Convert calls until Reset clears them, so several files converted in one run
 * share labels.
 */
using System;
using System.Collections.Generic;
using TallaTec.Database.Xml;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class PasswordPlusFormat : ImportFormat
    {
        public override String Name
        {
            get { return NAME; }
        }
        
        public override String DefaultExt
        {
            get { return DEFAULT_EXT; }
        }

        public override String ExportInstruction
        {
            get { return EXPORT_INSTRUCTION; }
        }

        public override void Reset()
        {
            D.Func();
            // Both caches are cleared together; they must stay in step because AddLabel adds each
            // name to both at once.
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new String[] { "," };
                // No header row is skipped here; IsRecordLine filters out non-record rows instead.
                while (!parser.EndOfData)
                {
                    String[] fields = parser.ReadFields();
                    if (IsRecordLine(fields))
                    {
                        AddLine(database, fields);
                    }
                }
            }
        }

        private static bool IsRecordLine(String[] ppFields)
        {
            // A record has more than three columns and type "0" in the first; every other row is
            // ignored.
            return (ppFields.Length > 3 && ppFields[LINE_TYPE_INDEX] == "0");
        }

        private void AddLine(XDatabase database, String[] ppFields)
        {
            D.Func();
            String labelName = ppFields[LABEL_INDEX];
            bool hasLabel = !String.IsNullOrEmpty(labelName);
            // The label is added before the builder is made because GetCardColor reads the color
            // that AddLabel stores for a new name. Without a label the id is 0 and is never
            // attached.
            int labelId = hasLabel ? AddLabel(database, labelName) : 0;
            
            XCard.Builder cardBuilder = new XCard.Builder()
                .SetTitle(ppFields[TITLE_INDEX])
                .SetColor(GetCardColor(labelName))
                .SetNotes(ppFields[ppFields.Length - 1]);

            // The columns after the first three and before the last come in triples of name, value
            // and password flag. A 10-column row gives (10-4)/3 = 2 fields at columns 3-5 and 6-8,
            // with notes at column 9; any remainder columns are ignored.
            int fieldCount = (ppFields.Length - 4)/3;
            for (int i = 0; i < fieldCount; i++)
            {
                // A flag of "1" forces the password type; any other flag lets the type be guessed
                // from the field name.
                cardBuilder.AddField(
                    ppFields[FIRST_FIELD_INDEX + i * 3],
                    ppFields[FIRST_FIELD_INDEX + i * 3 + 1],
                    ppFields[FIRST_FIELD_INDEX + i * 3 + 2] == "1" ? "password" : GuessFieldType(ppFields[FIRST_FIELD_INDEX + i * 3]));
            }

            if (hasLabel)
            {
                cardBuilder.AddLabel(labelId);
            }
            AddToDatabase(database, cardBuilder.Build());
        }

        private int AddLabel(XDatabase database, String name)
        {
            D.Func();
            int labelId;
            // Each label name creates one database label per run; repeats reuse the stored id.
            if (!_labelIds.ContainsKey(name))
            {
                XLabel label = new XLabel.Builder()
                    .SetName(name)
                    .Build();
                labelId = AddToDatabase(database, label);
                _labelIds.Add(name, labelId);
                // A color is taken only when a label is first seen, so all cards with the same
                // label share one color.
                _colors.Add(name, GetNextColor());
            }
            else
            {
                labelId = _labelIds[name];
            }
            return labelId;
        }

        private String GetCardColor(String labelName)
        {
            if (!String.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }
            else
            {
                // Cards without a label get this fixed color.
                return "dark_green";
            }
        }

        private const String NAME = "Password Plus";
        private const String DEFAULT_EXT = ".csv";
        private const String EXPORT_INSTRUCTION = "- Start Password Plus app on your computer\r\n"
            + "- Enter your password and log in\r\n"
            + "- Select 'File' > 'Export...' in the menu\r\n"
            + "- Save the resulting CSV file";
        private const int LINE_TYPE_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int LABEL_INDEX = 2;
        private const int FIRST_FIELD_INDEX = 3;

        private readonly Dictionary<String, int> _labelIds = new Dictionary<String, int>();
        private readonly Dictionary<String, String> _colors = new Dictionary<string, string>();
    }
}
