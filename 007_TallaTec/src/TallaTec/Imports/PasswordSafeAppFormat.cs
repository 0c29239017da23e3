/*
 * Imports a semicolon-separated CSV into an XDatabase, one card per row. The first six columns are
 * fixed: title, category, username, password, website and comments. Later columns become extra
 * fields named by their header. The category becomes a label whose id and colour are cached until
 * Reset, so each category yields one label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class PasswordSafeAppFormat : ImportFormat
    {
        private const string NAME = "Password Safe (Jonas Weber)";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start Password Safe app on a phone\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'Export/Import' in the menu\r\n" +
            "- Select 'CSV' from the list\r\n" +
            "- Select 'Define csv-delimeter' and choose ';'\r\n" +
            "- Select one of two options under 'Export data to csv-file'\r\n" +
            "- Copy the resulting CSV file to your computer";

        /// <summary>
        /// Fixed column positions. The header row only names the columns from
        /// FIRST_EXTRA_FIELD_INDEX on.
        /// </summary>
        private const int TITLE_INDEX = 0;
        private const int CATEGORY_INDEX = 1;
        private const int USERNAME_INDEX = 2;
        private const int PASSWORD_INDEX = 3;
        private const int WEBSITE_INDEX = 4;
        private const int COMMENTS_INDEX = 5;
        private const int FIRST_EXTRA_FIELD_INDEX = 6;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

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

            // Uses UTF-8 and the ";" delimiter that the export instructions ask the user to
            // choose.
            using (var parser = new TextFieldParser(new StreamReader(stream, System.Text.Encoding.UTF8)))
            {
                // https://docs.microsoft.com/en-us/dotnet/api/microsoft.visualbasic.fileio.textfieldparser
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] {";"};

                string[] psHeaders = parser.ReadFields();

                while (!parser.EndOfData)
                {
                    // A row that throws is passed to D.Error and skipped, so later rows are still
                    // read.
                    try
                    {
                        string[] psFields = parser.ReadFields();
                        AddLine(database, psHeaders, psFields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] psHeaders, string[] psFields)
        {
            D.Func();

            // A row needs more than COMMENTS_INDEX (5) usable columns, that is at least six in
            // both header and row. Shorter rows are skipped without error.
            int count = Math.Min(psHeaders.Length, psFields.Length);
            if (count > COMMENTS_INDEX)
            {
                var builder = new XCard.Builder()
                    .SetTitle(psFields[TITLE_INDEX])
                    .SetNotes(psFields[COMMENTS_INDEX]);

                // Login, password and website fields are added even when empty, unlike the extra
                // columns below.
                builder.AddField(StringModel.GetString("login_field"), psFields[USERNAME_INDEX], "login");
                builder.AddField(StringModel.GetString("password_field"), psFields[PASSWORD_INDEX], "password");
                builder.AddField(StringModel.GetString("url_field"), psFields[WEBSITE_INDEX], "website");

                for (int ifi = FIRST_EXTRA_FIELD_INDEX; ifi < count; ifi++)
                {
                    // Empty extra columns are left out, so only filled custom fields appear on the
                    // card.
                    if (!string.IsNullOrEmpty(psFields[ifi]))
                    {
                        builder.AddField(psHeaders[ifi], psFields[ifi], GuessFieldType(psHeaders[ifi]));
                    }
                }

                // An empty category gives id 0, leaving the card without a label or colour.
                int labelId = AddLabel(database, psFields[CATEGORY_INDEX]);
                if (labelId != 0)
                {
                    builder.AddLabel(labelId).SetColor(GetCardColor(psFields[CATEGORY_INDEX]));
                }

                builder.ResetUseWebsiteIcon();

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Returns 0 for an empty name. Otherwise it returns the cached id, creating the label and
        /// its colour the first time a name is seen.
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
        /// Falls back to "dark_green" for a name AddLabel never registered.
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
