/*
 * Reads a comma-separated export row by row and adds one card per row to the database. Rows whose
 * first column holds the secure-note marker become plain note cards, and all other rows become
 * web-site cards with URL, username and password fields. A row's grouping column becomes a label.
 * Each distinct group name gets one label and one color, cached so that later rows in the same
 * group reuse them. Reset empties both caches so that ids from an earlier conversion are not
 * reused.
 */
using System;
using System.Collections.Generic;
using TallaTec.Database.Xml;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class NortonIdentitySafeFormat : ImportFormat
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
                // The first row holds column titles and is read only to discard it.
                parser.ReadFields(); // Skip titles
                while (!parser.EndOfData)
                {
                    String[] fields = parser.ReadFields();
                    if (IsSecureNoteLine(fields))
                    {
                        AddSecureNote(database, fields);
                    }
                    else
                    {
                        AddSite(database, fields);
                    }
                }
            }
        }

        private static bool IsSecureNoteLine(String[] lpFields)
        {
            // Length is checked first so that an empty row is never indexed. Only the URL column
            // is compared, as an exact case-sensitive match.
            return lpFields.Length > 0 && lpFields[URL_INDEX] == "http://sn";
        }

        private void AddSecureNote(XDatabase database, String[] lpFields)
        {
            D.Func();
            // Rows with fewer than six columns are skipped without notice, so every index up to
            // EXTRA_INDEX can be read safely below.
            if (lpFields.Length > EXTRA_INDEX)
            {
                String labelName = lpFields[GROUPING_INDEX];
                // AddLabel must run before GetCardColor, because AddLabel is what assigns a new
                // group its color. In the other order, the first card of a group such as "Work"
                // would get the default color.
                int labelId = AddLabel(database, labelName);
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(lpFields[NAME_INDEX])
                    .SetColor(GetCardColor(labelName))
                    .SetNotes(lpFields[EXTRA_INDEX]);
                // A label id of 0 means the row had no group name, so no label is attached.
                if (labelId != 0)
                {
                    cardBuilder.AddLabel(labelId);
                }
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        private void AddSite(XDatabase database, String[] lpFields)
        {
            D.Func();
            if (lpFields.Length > EXTRA_INDEX)
            {
                String labelName = lpFields[GROUPING_INDEX];
                int labelId = AddLabel(database, labelName);
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(lpFields[NAME_INDEX])
                    .SetSymbol("web_site")
                    .SetColor(GetCardColor(labelName))
                    .SetNotes(lpFields[EXTRA_INDEX]);
                // Each field's type is chosen by GuessFieldType from the field name, not from its
                // value.
                AddField(cardBuilder, "URL", lpFields[URL_INDEX]);
                AddField(cardBuilder, "Username", lpFields[USERNAME_INDEX]);
                AddField(cardBuilder, "Password", lpFields[PASSWORD_INDEX]);
                if (labelId != 0)
                {
                    cardBuilder.AddLabel(labelId);
                }
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        private static void AddField(XCard.Builder cardBuilder, String name, String value)
        {
            cardBuilder.AddField(name, value, GuessFieldType(name));
        }

        private int AddLabel(XDatabase database, String labelName)
        {
            D.Func();
            if (!String.IsNullOrEmpty(labelName))
            {
                int labelId;
                // On a name's first appearance, a label is created and its id is cached, and a
                // color is taken from GetNextColor. For the groups "Work", "Home", "Work", two
                // labels are added and GetNextColor is called twice.
                if (!_labelIds.ContainsKey(labelName))
                {
                    XLabel label = new XLabel.Builder()
                        .SetName(labelName)
                        .Build();
                    labelId = AddToDatabase(database, label);
                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelName, GetNextColor());
                }
                else
                {
                    labelId = _labelIds[labelName];
                }
                return labelId;
            }
            else
            {
                // Callers treat 0 as "no label" and skip attaching one.
                return 0;
            }
        }

        private String GetCardColor(String labelName)
        {
            if (!String.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }
            else
            {
                // This is the fallback for rows without a group. Once AddLabel has seen a
                // non-empty name, that name is always in _colors.
                return "dark_green";
            }
        }

        private const String NAME = "Norton Identity Safe";
        private const String DEFAULT_EXT = ".csv";
        private const String EXPORT_INSTRUCTION = "- Open your Norton Identity Safe Vault in a browser\r\n"
            + "- Enter your password and log in\r\n"
            + "- Click on 'Vault Open' in the browser toolbar\r\n"
            + "- Select 'Settings' > 'Export' in the menu\r\n"
            + "- Choose 'Plain text - CSV file' and press 'Browse'\r\n"
            + "- Select a location and a file name\r\n"
            + "- Press 'OK' to save the resulting CSV file";
        /// <summary>
        /// These are the column positions within each row.
        /// </summary>
        private const int URL_INDEX = 0;
        private const int USERNAME_INDEX = 1;
        private const int PASSWORD_INDEX = 2;
        private const int NAME_INDEX = 3;
        private const int GROUPING_INDEX = 4;
        private const int EXTRA_INDEX = 5;

        /// <summary>
        /// Both dictionaries are keyed by group name with the default case-sensitive comparison.
        /// Entries are added to both together in AddLabel and cleared together in Reset.
        /// </summary>
        private readonly Dictionary<String, int> _labelIds = new Dictionary<String, int>();
        private readonly Dictionary<String, String> _colors = new Dictionary<String, String>();
    }
}
