/*
 * Imports a CSV vault export into an XDatabase. Convert reads the first row as headers and looks
 * up each data row's columns by header name through GetField. Rows typed "login" or "note" go to a
 * builder method, and other types are skipped. Both builders share AddFields for the multi-line
 * custom fields column and AddFolderAndFavorite, which turns the folder into a label via AddLabel.
 * Label ids and colors are cached per folder name in two dictionaries that persist across Convert
 * calls until Reset clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class BitwardenFormat : ImportFormat
    {
        private const string NAME = "Bitwarden";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start Bitwarden app on a computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export Vault' in the menu\r\n" +
            "- Save the resulting CSV file\r\n" +
            "\r\n" +
            "Note 1: You can also export your data from https://vault.bitwarden.com\r\n" +
            "Note 2: Bitwarden exports only Logins and Secure Notes, but not Cards and Identities.";

        public override string Name
        {
            get { return NAME; }
        }

        public override string DefaultExt
        {
            get { return DEFAULT_EXT; }
        }

        public override string ExportInstruction
        {
            get
            {
                return EXPORT_INSTRUCTION;
            }
        }

        /// <summary>
        /// Clears both caches so the next import creates its folder labels afresh rather than
        /// reusing ids and colors from an earlier run.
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
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                // The header row is read once and data rows are matched to it by column name, so
                // column order in the file does not matter.
                var bwHeaders = parser.ReadFields();
                while (!parser.EndOfData)
                {
                    // A failure in one row, such as a malformed line from the parser, is passed to
                    // D.Error and the loop continues with the next row.
                    try
                    {
                        var bwFields = parser.ReadFields();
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
            var type = GetField("type", bwHeaders, bwFields);
            return type == "login";
        }

        private bool IsNoteItem(string[] bwHeaders, string[] bwFields)
        {
            var type = GetField("type", bwHeaders, bwFields);
            return type == "note";
        }

        private void AddLoginItem(XDatabase database, string[] bwHeaders, string[] bwFields)
        {
            D.Func();
            var card = new XCard.Builder();

            var name = GetField("name", bwHeaders, bwFields);
            card.SetTitle(name);

            var notes = GetField("notes", bwHeaders, bwFields);
            card.SetNotes(notes);

            // Login and password fields are added even when the column is empty or missing, so
            // every login card carries both.
            var login = GetField("login_username", bwHeaders, bwFields);
            card.AddField(StringModel.GetString("login_field"), login, "login");

            var password = GetField("login_password", bwHeaders, bwFields);
            card.AddField(StringModel.GetString("password_field"), password, "password");

            // Example: "a.test,b.test" yields two website fields; empty pieces from doubled commas
            // are dropped.
            var uri = GetField("login_uri", bwHeaders, bwFields);
            if (!string.IsNullOrEmpty(uri))
            {
                foreach (var url in uri.Split(new []{ ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    card.AddField(StringModel.GetString("url_field"), url, "website");
                }
            }

            var totp = GetField("login_totp", bwHeaders, bwFields);
            if (!string.IsNullOrEmpty(totp))
            {
                card.AddField(StringModel.GetString("one_time_password_type"), totp, "one_time_password");
            }

            // Custom fields are added after the standard ones; unlike for notes, the return value
            // of AddFields is not needed here.
            var fields = GetField("fields", bwHeaders, bwFields);
            AddFields(card, fields);

            var folder = GetField("folder", bwHeaders, bwFields);
            var favorite = GetField("favorite", bwHeaders, bwFields);
            AddFolderAndFavorite(database, card, folder, favorite);

            AddToDatabase(database, card.Build());
        }

        private void AddNoteItem(XDatabase database, string[] bwHeaders, string[] bwFields)
        {
            D.Func();
            var card = new XCard.Builder();

            var name = GetField("name", bwHeaders, bwFields);
            card.SetTitle(name);

            var notes = GetField("notes", bwHeaders, bwFields);
            card.SetNotes(notes);

            var fields = GetField("fields", bwHeaders, bwFields);
            // A note with no parseable custom fields becomes a plain note card with the note type
            // and symbol; one with fields keeps the builder's default type.
            if (!AddFields(card, fields))
            {
                card.SetType("note").SetSymbol("note");
            }

            var folder = GetField("folder", bwHeaders, bwFields);
            var favorite = GetField("favorite", bwHeaders, bwFields);
            AddFolderAndFavorite(database, card, folder, favorite);

            AddToDatabase(database, card.Build());
        }

        /// <summary>
        /// Parses the custom fields column, one "name: value" pair per line, and adds each pair
        /// with a type guessed from its name. Example: "PIN: 1234\nHint: a: b" gives PIN = "1234"
        /// and Hint = "a: b", since only the first ": " splits. A line without ": " is skipped.
        /// Returns true only if at least one field was added.
        /// </summary>
        private bool AddFields(XCard.Builder b, string fields)
        {
            var added = false;
            
            if (!String.IsNullOrEmpty(fields))
            {
                foreach (var field in fields.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var separatorIndex = field.IndexOf(": ");
                    if (separatorIndex != -1)
                    {
                        var name = field.Substring(0, separatorIndex);
                        var value = field.Substring(separatorIndex + 2);
                        b.AddField(name, value, GuessFieldType(name));
                        added = true;
                    }
                }
            }

            return added;
        }
        
        private void AddFolderAndFavorite(XDatabase database, XCard.Builder b, string folder, string favorite)
        {
            // Only the exact string "1" marks a favorite; any other value, including null, leaves
            // the star unset.
            if (favorite == "1")
            {
                b.SetHasStar(true);
            }

            var labelId = AddLabel(database, folder);
            // Zero means no folder, so the card gets neither a label nor a folder color.
            if (labelId != 0)
            {
                b.AddLabel(labelId).SetColor(GetCardColor(folder));
            }

            b.ResetUseWebsiteIcon();
        }

        /// <summary>
        /// Returns the cell under the first header equal to name. It returns null when no header
        /// matches or the row is shorter than the header row; the uri, totp and fields checks treat
        /// that null like an empty value.
        /// </summary>
        private string GetField(string name, string[] bwHeaders, string[] bwFields)
        {
            for (var i = 0; i < bwHeaders.Length; ++i)
            {
                if (bwHeaders[i] == name && i < bwFields.Length)
                {
                    return bwFields[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 0 for an empty or null folder name. Otherwise it creates the label once per name
        /// and reuses its id, assigning the next color from GetNextColor at creation. Example: two
        /// rows in folder "Work" share one label and one color.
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
        /// Looks up the color assigned when the folder's label was created; "dark_green" is the
        /// fallback for an empty or unknown name.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!String.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }

            return "dark_green";
        }

        /// <summary>
        /// Both dictionaries are keyed by folder name, filled together in AddLabel and cleared
        /// together in Reset, so a name is in both or in neither.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();
    }
}
