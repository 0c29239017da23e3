/*
 * Imports a comma-separated vault export into an XDatabase, turning each row whose type column is
 * "login" or "note" into one card. Convert reads the header row once and passes it with every data
 * row to the Add methods, which find columns by header name through GetField, so column order in
 * the file does not matter. Folder names become labels through AddLabel, which caches label ids
 * and colours across rows until Reset clears them, so a folder seen in many rows maps to one
 * label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class BitwardenCsvFormat : ImportFormat
    {
        private const string NAME = "Bitwarden (.csv)";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start Bitwarden app on a computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export Vault' in the menu\r\n" +
            "- Select '.csv' File Format\r\n" +
            "- Save the resulting CSV file\r\n\r\n" +
            "Note 1: You can also export your data from https://vault.bitwarden.com\r\n" +
            "Note 2: This file format only exports Logins and Secure Notes, but not Cards and Identities.";

        /// <summary>
        /// Folder name to label id, and folder name to colour. AddLabel fills both in the same
        /// step, so a name is in both or in neither. Keys compare case-sensitively, so "Work" and
        /// "work" become two labels.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Clears the label caches so that a later import does not reuse ids of labels created by
        /// an earlier one.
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

            using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(new StreamReader(stream, System.Text.Encoding.UTF8)))
            {
                // https://docs.microsoft.com/en-us/dotnet/api/microsoft.visualbasic.fileio.textfieldparser
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new[] {","};

                // The first row is taken as header names. Every later lookup goes through these
                // names, so a file without this row would have its first record read as headers.
                string[] bwHeaders = parser.ReadFields();

                while (!parser.EndOfData)
                {
                    // Each row is handled in its own try, so a row that throws is passed to
                    // D.Error and skipped while the remaining rows are still imported.
                    try
                    {
                        string[] bwFields = parser.ReadFields();

                        // Rows with any other type value, or with no type column at all (GetField
                        // returns null), are skipped without error.
                        if (IsLoginItem(bwHeaders, bwFields))
                        {
                            AddLoginItem(database, bwHeaders, bwFields);
                        }
                        else if (IsNoteItem(bwHeaders, bwFields))
                        {
                            AddNoteItem(database, bwHeaders, bwFields);
                        }
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private bool IsLoginItem(string[] bwHeaders, string[] bwFields)
        {
            string type = GetField("type", bwHeaders, bwFields);
            return type == "login";
        }

        private bool IsNoteItem(string[] bwHeaders, string[] bwFields)
        {
            string type = GetField("type", bwHeaders, bwFields);
            return type == "note";
        }

        /// <summary>
        /// Username and password fields are added even when empty or null. URI, TOTP and custom
        /// fields are added only when present.
        /// </summary>
        private void AddLoginItem(XDatabase database, string[] bwHeaders, string[] bwFields)
        {
            D.Func();

            var builder = new XCard.Builder();

            builder.SetTitle(GetField("name", bwHeaders, bwFields));
            builder.SetNotes(GetField("notes", bwHeaders, bwFields));

            string username = GetField("login_username", bwHeaders, bwFields);
            builder.AddField(StringModel.GetString("login_field"), username, "login");

            string password = GetField("login_password", bwHeaders, bwFields);
            builder.AddField(StringModel.GetString("password_field"), password, "password");

            string uri = GetField("login_uri", bwHeaders, bwFields);
            if (!string.IsNullOrEmpty(uri))
            {
                // The URI column may hold several addresses separated by commas. Each becomes its
                // own website field, and empty pieces are dropped, so "a.com,,b.com" gives two
                // fields.
                foreach (string url in uri.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries))
                {
                    builder.AddField(StringModel.GetString("url_field"), url, "website");
                }
            }

            string totp = GetField("login_totp", bwHeaders, bwFields);
            if (!string.IsNullOrEmpty(totp))
            {
                builder.AddField(StringModel.GetString("one_time_password_type"), totp, "one_time_password");
            }

            string fields = GetField("fields", bwHeaders, bwFields);
            AddFields(builder, fields);

            string folder = GetField("folder", bwHeaders, bwFields);
            string favorite = GetField("favorite", bwHeaders, bwFields);
            AddFolderAndFavorite(database, builder, folder, favorite);

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// The card gets the "note" type and symbol only when no custom field could be parsed. A
        /// note with custom fields keeps the builder's default type.
        /// </summary>
        private void AddNoteItem(XDatabase database, string[] bwHeaders, string[] bwFields)
        {
            D.Func();
            var builder = new XCard.Builder();

            builder.SetTitle(GetField("name", bwHeaders, bwFields));
            builder.SetNotes(GetField("notes", bwHeaders, bwFields));

            string fields = GetField("fields", bwHeaders, bwFields);
            bool hasFields = AddFields(builder, fields);

            if (!hasFields)
            {
                builder.SetType("note").SetSymbol("note");
            }

            string folder = GetField("folder", bwHeaders, bwFields);
            string favorite = GetField("favorite", bwHeaders, bwFields);
            AddFolderAndFavorite(database, builder, folder, favorite);

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Parses the custom fields column, one "name: value" pair per line, and returns true if at
        /// least one pair was added. Splitting on both CR and LF with empty entries removed treats
        /// CRLF and LF endings alike. Each line is cut at the first ": ", so "PIN: 12: 34" gives
        /// name "PIN" and value "12: 34". A line without ": " is dropped, and null or empty input
        /// returns false.
        /// </summary>
        private bool AddFields(XCard.Builder b, string fields)
        {
            var hasFields = false;
            if (!string.IsNullOrEmpty(fields))
            {
                foreach (string field in fields.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries))
                {
                    int pos = field.IndexOf(": ");
                    if (pos != -1)
                    {
                        string name = field.Substring(0, pos);
                        string val = field.Substring(pos + 2);
                        b.AddField(name, val, GuessFieldType(name));
                        hasFields = true;
                    }
                }
            }

            return hasFields;
        }

        /// <summary>
        /// Only the exact string "1" stars the card. A folder adds its label and that label's
        /// colour, while no folder (id 0) leaves the colour unset.
        /// </summary>
        private void AddFolderAndFavorite(XDatabase database, XCard.Builder builder, string folder, string favorite)
        {
            if (favorite == "1")
            {
                builder.SetHasStar(true);
            }

            int labelId = AddLabel(database, folder);
            if (labelId != 0)
            {
                builder.AddLabel(labelId).SetColor(GetCardColor(folder));
            }

            builder.ResetUseWebsiteIcon();
        }

        /// <summary>
        /// Returns the value under the first header equal to name whose index exists in this row.
        /// It returns null when no header matches or the row is too short: with ten headers and an
        /// eight-field row, a header at index 9 yields null.
        /// </summary>
        private string GetField(string name, string[] bwHeaders, string[] bwFields)
        {
            for (var ie = 0; ie < bwHeaders.Length; ie++)
            {
                if (bwHeaders[ie] == name)
                {
                    if (ie < bwFields.Length)
                    {
                        return bwFields[ie];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 0 for a null or empty folder, which callers treat as "no label". On the first
        /// sighting of a name, a label is built, added to the database, and its id cached together
        /// with the next colour. Later calls return the cached id.
        /// </summary>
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
        /// Falls back to "dark_green" when the name is empty or was never registered through
        /// AddLabel.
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
