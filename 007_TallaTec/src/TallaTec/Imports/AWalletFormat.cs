/*
 * Converts aWallet CSV exports, where each file holds one category, into cards in an XDatabase.
 * Convert first registers a label named after the file name, then reads the header row. It passes
 * each later record, with those headers, to AddLine, which builds one card per record and tags it
 * with that label. The _labelIds and _colors maps are shared by every file converted in one
 * session, so selected files with the same name reuse one label and colour; Reset clears them
 * before a new import. A record that throws is logged and skipped without stopping the rest of the
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class AWalletFormat : ImportFormat
    {
        private const string NAME = "aWallet";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start aWallet app on your phone\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'More' > 'Export data to CSV' in the menu\r\n" +
            "- Several (one per category) CSV files will be saved to the 'Android/data/org.awallet.free/csv/' folder on the external storage\r\n" +
            "- Copy all the exported CSV files to the computer\r\n\r\n" +
            "Note: Select all the CSV files on the next step (press-and-hold Ctrl + left mouse click)";

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;

        /// <summary>
        /// Label name (here the file name) to the id returned when the label was stored; AddLine
        /// indexes it directly, relying on Convert having filled the entry before any record is
        /// read.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Label name to the colour taken from GetNextColor when the label was created, so all
        /// cards from one file share a colour.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        /// <summary>
        /// Keys are matched against the file name passed in as the label name, so one symbol is
        /// chosen for a whole file.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "e-Shops", "shopping" },
            { "e-Banking", "bank" },
            { "Web Accounts", "web_site" },
            { "Computer Logins", "computer" },
            { "Credit Cards", "credit_card" },
            { "Email Accounts", "email" }
        };

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override bool Multiselect => true;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            D.Func();

            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream, string fileName)
        {
            D.Func();

            // Must run before any record is read: AddLine looks up _labelIds[fileName] with the
            // indexer and would throw KeyNotFoundException without this entry.
            AddLabel(database, fileName);
            
            using (TextFieldParser tfp = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                tfp.TextFieldType = FieldType.Delimited;
                tfp.Delimiters = new[] { "," };

                // The first record is the header row; its cells name the fields of every later
                // record.
                string[] awHeaders = tfp.ReadFields();

                while (!tfp.EndOfData)
                {
                    try
                    {
                        string[] awFields = tfp.ReadFields();
                        AddLine(database, awHeaders, awFields, fileName);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] awHeaders, string[] awFields, string labelName)
        {
            D.Func();

            // Rows and headers of different lengths are cut to the shorter one, e.g. 4 headers and
            // 3 values give 3 columns, and the fourth header is never used.
            int cnt = Math.Min(awHeaders.Length, awFields.Length);
            if (cnt >= FIRST_FIELD_INDEX)
            {
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(awFields[TITLE_INDEX])
                    .SetSymbol(GetCardSymbol(labelName, SYMBOLS, false))
                    .SetColor(GetCardColor(labelName))
                    .ResetUseWebsiteIcon();

                // When the first column is a website, its value serves as both the card title and
                // a website field.
                if (awHeaders[TITLE_INDEX] == "Web Site")
                {
                    cardBuilder.AddField(awHeaders[TITLE_INDEX], awFields[TITLE_INDEX], "website");
                }

                for (int fieldIndex = FIRST_FIELD_INDEX; fieldIndex < cnt; fieldIndex++)
                {
                    // Example: headers Title, Login, Password, Note with values Mail, bob, pw, hi
                    // give title Mail, fields Login and Password, and notes hi.
                    if (awHeaders[fieldIndex] == "Note")
                    {
                        cardBuilder.SetNotes(awFields[fieldIndex]);
                    }
                    else
                    {
                        cardBuilder.AddField(awHeaders[fieldIndex], awFields[fieldIndex],
                            GuessFieldType(awHeaders[fieldIndex]));
                    }
                }

                cardBuilder.AddLabel(_labelIds[labelName]);
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Creates a label and its colour once per name; later calls with the same name return the
        /// cached id without touching the database.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                XLabel label = new XLabel.Builder()
                    .SetName(name)
                    .Build();

                labelId = AddToDatabase(database, label);
                _labelIds.Add(name, labelId);
                _colors.Add(name, GetNextColor());
            }
            else
            {
                labelId = _labelIds[name];
            }

            return labelId;
        }

        /// <summary>
        /// Falls back to dark_green when the name is empty or has no colour recorded yet.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            return !String.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName) ? _colors[labelName] : "dark_green";
        }
    }
}
