/*
 * Imports tab-delimited CSV exports in which each file holds one record type, and the file name
 * passed in names that type. Convert first creates or reuses a label named after the file. It then
 * parses every line, and AddLine turns each line into a card: the title and notes come from fixed
 * columns, and later columns are paired by position with the header names that HEADERS stores
 * under that file name. Label IDs and colors are kept per file name in instance maps. These maps
 * persist across Convert calls until Reset, so several selected files share them.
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
    public class AuroraPasswordManagerFormat : ImportFormat
    {
        private const string NAME = "Aurora Password Manager (AES Password Manager)";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Start Aurora Password Manager app on your computer\r\n" +
                                                  "- Select 'Files' > 'Export to' > 'CSV file...' in the menu\r\n" +
                                                  "- Mark all objects to export\r\n" +
                                                  "- Select 'Tab' as column delimiter\r\n" +
                                                  "- Specify a folder to export data to\r\n" +
                                                  "- Several (one per type) CSV files will be saved to the export folder\r\n" +
                                                  "\r\n" +
                                                  "Note: Select all the CSV files on the next step (press-and-hold Ctrl + left mouse click)";

        // Mandatory columns
        private const int TITLE_INDEX = 0;
        /// <summary>
        /// Besides locating the notes, this index sets the minimum row length: AddLine needs at
        /// least 7 fields.
        /// </summary>
        private const int NOTES_INDEX = 6;

        // How many columns we have to skip until fields start
        private const int FIRST_FIELD_INDEX = 8;

        // Map aurora types to safe icons
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "Bank Account", "bank" },
            { "Cell Phone", "phone"},
            { "Contact", "user" },
            { "Credit Card", "credit_card" },
            { "E-Mail", "email" },
            { "FTP Server", "network" },
            { "Note", "default" },
            { "Password", "key" },
            { "WebForm", "web_site" }
        };

        // Files to headers to ignore first 8 columns
        private static readonly Dictionary<string, string[]> HEADERS = new Dictionary<string, string[]>
        {
            { "Bank Account", new[] {
                "Bank Name", "Account Number", "Bank Corr Account", "Account Type", "Bank Branch",
                "SWIFT", "Interest Rate", "Account Owner", "PIN", "SuperPaste"
            } },
            { "Cell Phone", new[] {
                "URL", "Phone", "SuperPaste", "Mobile Operator", "PIN1", "PUK1", "PIN2",
                "PUK2", "Model", "IMEI"
            } },
            { "Contact", new[] {
                "Title", "Last Name", "First Name", "Middle Name", "Nickname", "Spouse",
                "Job Title", "Company", "E-mail", "E-mail 2", "E-mail 3", "ICQ",
                "MSN ID", "AOL IM", "Google IM", "Yahoo ID", "AOL Name", "Anniversary",
                "Birthday", "Children", "Gender", "Phone", "Business Phone", "Home Phone",
                "Business Fax", "Home Fax", "Mobile Phone", "Mobile Phone 2", "Car Phone",
                "Business Address", "Home Address", "Other Address", "Country/Region",
                "Personal Home Page", "State", "ZIP/Postal Code", "Driver Lic", "User ID",
                "Password", "Password Question", "Password Answer", "SuperPaste", "City"
            } },
            { "Credit Card", new[] {
                "Card Type", "Card Number", "Validation Code", "Card Expires", "Valid From",
                "Card User Name", "Issuing Bank", "Cust Svc Phone", "Intl Svc Phone", "PIN",
                "Credit Limit", "Interest Rate", "SuperPaste"
            } },
            { "E-Mail", new[] {
                "User Name", "Password", "URL", "E-mail", "Incoming mail server (POP3)",
                "Outgoing mail server (SMTP)", "Server Port (POP3)",
                "<Server Port (SMTP)", "SuperPaste"
            } },
            { "FTP Server", new[] {
                "User Name", "Password", "URL", "SuperPaste",  "Remote Dir"
            } },
            { "Note", new[] {
                "SuperPaste"
            } },
            { "Password", new[] {
                "User Name", "Password", "URL", "File Path", "SuperPaste"
            } },
            { "WebForm", new[] {
                "Show on Toolbar", "Autologin", "URL", "SuperPaste"
            } }
        };
        
        /// <summary>
        /// Maps a file name to the ID of the label created for it. AddLine reads this with the
        /// indexer, so AddLabel must already have run for that name.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Holds the color from GetNextColor, chosen once per file name when its label is first
        /// created.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override bool Multiselect => true;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Clears the per-import maps so the next import creates fresh labels and colors instead of
        /// reusing IDs from an earlier database.
        /// </summary>
        public override void Reset()
        {
            D.Func();
            
            _labelIds.Clear();
            _colors.Clear();
        }
        
        public override void Convert(XDatabase database, Stream stream, string fileName)
        {
            D.Func();

            // The returned ID is ignored here. The call only makes sure _labelIds holds the file
            // name before any line reaches AddLine.
            AddLabel(database, fileName);    // Each fileName is also a label

            using (TextFieldParser textFieldParser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                textFieldParser.TextFieldType = FieldType.Delimited;
                textFieldParser.Delimiters = new[] {"\t"};

                // No line is treated as a header; every line, including the first, goes through
                // AddLine.
                while (!textFieldParser.EndOfData)
                {
                    // A failing line is logged and skipped, so parsing continues with the next
                    // line.
                    try
                    {
                        string[] aurFields = textFieldParser.ReadFields();
                        // If the file name matches no HEADERS key, an empty array comes back and
                        // every extra field gets a null name.
                        AddLine(database, GetFileHeaders(fileName), aurFields, fileName);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// Rows with 7 or more fields become cards; shorter rows are dropped silently. With exactly
        /// 7 fields, the card gets only a title and notes, because the field loop starts at 8.
        /// </summary>
        private void AddLine(XDatabase database, string[] apmHeaders, string[] apmFields, string labelName)
        {
            D.Func();
            
            if (apmFields.Length > NOTES_INDEX)
            {
                XCard.Builder builder = new XCard.Builder()
                    .SetTitle(apmFields[TITLE_INDEX])
                    .SetSymbol(GetCardSymbol(labelName, SYMBOLS, false))
                    .SetColor(GetCardColor(labelName))
                    .ResetUseWebsiteIcon()
                    .SetNotes(apmFields[NOTES_INDEX]);

                for (int i = FIRST_FIELD_INDEX; i < apmFields.Length; i++)
                {
                    string value = apmFields[i];
                    // Empty values are skipped, but names are still taken from the column index.
                    // Later fields therefore keep their matching header.
                    if (!string.IsNullOrEmpty(value))
                    {
                        string name = null;
                        // Columns beyond the header list keep a null name. For example, a "Note"
                        // file has one header, so column 8 is named "SuperPaste" and column 9 has
                        // no name.
                        if (i - FIRST_FIELD_INDEX < apmHeaders.Length) name = apmHeaders[i - FIRST_FIELD_INDEX]; 
                        builder.AddField(name, value, GuessFieldType(name));
                    }
                }

                // Throws KeyNotFoundException if the label was never added; Convert's catch logs
                // this and skips the line.
                int labelId = _labelIds[labelName];
                builder.AddLabel(labelId);
                AddToDatabase(database, builder.Build());
            }
        }
        
        /// <summary>
        /// The database is written only the first time a name is seen; later calls return the
        /// cached ID. Each new label also takes the next color in sequence.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
            
            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder().SetName(name).Build();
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
        /// Matches the whole name exactly with the default comparer. "Password" returns its five
        /// names, while any name with an extension or path returns an empty array.
        /// </summary>
        private string[] GetFileHeaders(string fileName)
        {
            if (HEADERS.ContainsKey(fileName)) return HEADERS[fileName];
            return new string[0];
        }
        
        /// <summary>
        /// Falls back to "dark_green" when the name is empty or has no stored color.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName)) return _colors[labelName];
            return "dark_green";
        }
    }
}
