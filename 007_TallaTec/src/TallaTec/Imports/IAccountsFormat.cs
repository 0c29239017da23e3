/*
 * Imports a comma-delimited UTF-8 CSV whose first row holds column names; each later row becomes
 * one card. Column 0 names a label and column 1 gives the title. The remaining columns become
 * fields named by their header, with trailing colons removed. A "Note" or "Notes" column goes to
 * the card notes, and all-digit values under names ending in "Date" are turned into dates. Each
 * distinct label name is created once and given a color; both are cached until Reset.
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
    public class IAccountsFormat : ImportFormat
    {
        private const string NAME = "iAccounts";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Install and start iBackup app on your computer\r\n" +
                                                  "- Backup your data from iAccounts to iBackup\r\n" +
                                                  "- Select 'File' > 'Export CSV..'\r\n" +
                                                  "- Select the comma separator\r\n" +
                                                  "- Save the resulting CSV file";

        // 	Mandatory columns
        private const int LABEL_INDEX = 0;
        /// <summary>
        /// Also sets the minimum row length: a row needs at least the label and title columns.
        /// </summary>
        private const int TITLE_INDEX = 1;

        // How many columns we have to skip until fields start
        private const int FIRST_FIELD_INDEX = 2;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by label ID, not by name, so GetCardColor works from the ID that AddCard already
        /// holds.
        /// </summary>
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

            using (TextFieldParser textFieldParser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                textFieldParser.TextFieldType = FieldType.Delimited;
                textFieldParser.Delimiters = new[] {","};

                // The header row is read outside the try, so a failure here leaves Convert. If the
                // stream is empty, EndOfData is already true and the loop never runs.
                string[] iaHeaders = textFieldParser.ReadFields();
                while (!textFieldParser.EndOfData)
                {
                    try
                    {
                        string[] iaFields = textFieldParser.ReadFields();
                        AddCard(database, iaHeaders, iaFields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for an empty string, because the loop has nothing to check. Char.IsDigit
        /// also accepts non-ASCII decimal digits; such values fail Convert.ToInt32 below and fall
        /// into the catch.
        /// </summary>
        public static bool IsDigitalString(String s)
        {
            foreach (char c in s)
            {       
                if (!Char.IsDigit(c)) 
                    return false;        
            }          
            return true;
        }

        private void AddCard(XDatabase database, string[] iaHeaders, string[] iaFields)
        {
            D.Func();

            if (iaFields.Length >= TITLE_INDEX + 1)
            {
                // Returns 0 when column 0 is empty, and the card then gets no label.
                int labelId = AddLabel(database, iaFields[LABEL_INDEX]);

                XCard.Builder builder = new XCard.Builder()
                    .SetTitle(iaFields[TITLE_INDEX]);
                // Stops at the shorter of the two rows, so extra values without a header and
                // headers without a value are both ignored.
                int columnNumber = Math.Min(iaHeaders.Length, iaFields.Length);
                for (int columnIndex = FIRST_FIELD_INDEX; columnIndex < columnNumber; columnIndex++)
                {
                    // For example, a header "Expiry Date:" becomes "Expiry Date". That trimming
                    // lets the Date suffix test below match it.
                    string name = iaHeaders[columnIndex].TrimEnd(':');
                    string value = iaFields[columnIndex];
                    if (!string.IsNullOrEmpty(value))
                    {
                        if ((name == "Note") || (name == "Notes"))
                        {
                            builder.SetNotes(value);
                        }
                        else if (name.EndsWith("Date") && IsDigitalString(value) && (value.Length == "yyyyMMddHHmm".Length || value.Length == "yyyyMMdd".Length))
                        {
                            // Only reached for an all-digit value of 8 or 12 characters under a
                            // name ending in Date. Digits 0–3 give the year, 4–5 the month and 6–7
                            // the day; any trailing time digits are dropped.
                            try
                            {
                                var date = new DateTime(System.Convert.ToInt32(value.Substring(0, 4)),
                                                        System.Convert.ToInt32(value.Substring(4, 2)),
                                                        System.Convert.ToInt32(value.Substring(6, 2)));
                                // Formats with the current culture's short date pattern.
                                builder.AddField(name, date.ToString("d"), "date");
                            }
                            catch (Exception)
                            {
                                // Ignore random numbers
                                builder.AddField(name, value, GuessFieldType(name));
                            }
                        }
                        else
                        {
                            // Handles every remaining field, including values under a Date name
                            // that are not 8 or 12 digits long.
                            builder.AddField(name, value, GuessFieldType(name));
                        }
                    }
                }
                
                // Cards without a label keep the builder's default color, because the label's
                // color is applied only together with the label.
                if (labelId != 0) builder.AddLabel(labelId).SetColor(GetCardColor(labelId));

                builder.ResetUseWebsiteIcon();
                
                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Creates a label only for an unseen, non-empty name. Otherwise it returns the cached ID,
        /// or 0 for an empty name.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            if (string.IsNullOrEmpty(name)) return 0;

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
        /// Falls back to "dark_green" for an ID with no stored color.
        /// </summary>
        private string GetCardColor(int labelId)
        {
            if (_colors.ContainsKey(labelId)) return _colors[labelId];
            return "dark_green";
        }
    }
}
