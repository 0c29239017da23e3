/*
 * Imports a RoboForm CSV export, matching columns by header name rather than by fixed position.
 * Convert parses the first row as headers and passes them, with each later row, to AddLine.
 * AddLine reads name, login, password, URL, note and folder through GetFieldValue and builds one
 * web-site card per row. The folder path is split on "/" into labels, cached by name with their
 * colors until Reset. A row that throws while being parsed or added is logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Support;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class RoboFormFormat : ImportFormat
    {
        private const string NAME = "RoboForm";

        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
@"- Start RoboForm Editor on your computer
- Select 'Options' in the main menu
- Select 'Account & Data'
- Presss 'Export' button
- Select 'CSV file' Format and press 'Export'
- Save the resulting CSV file";

        /// <summary>
        /// Standard column order, used by GetHeaderIndex only when a header name is not found in
        /// the file's own header row.
        /// </summary>
        private static readonly string[] HEADERS = new string[]
        {
            @"Name",
            @"Url",
            @"MatchUrl",
            @"Login",
            @"Pwd",
            @"Note",
            @"Folder",
            @"Rf_fields"
        };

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
            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                // The header row is parsed like data, so quoted header names are unquoted before
                // matching.
                var headers = parser.ReadFields();

                while (!parser.EndOfData)
                {
                    try
                    {
                        var fields = parser.ReadFields();

                        AddLine(database, headers, fields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] rfHeaders, string[] rfFields)
        {
            D.Func();
            // Missing columns and short rows come back as empty strings, so every card gets all
            // three fields and notes even when they are empty.
            var title = GetFieldValue(@"Name", rfHeaders, rfFields);
            var builder = new XCard.Builder().SetTitle(title).SetSymbol(@"web_site");

            var login = GetFieldValue(@"Login", rfHeaders, rfFields);
            var password = GetFieldValue(@"Pwd", rfHeaders, rfFields);
            var url = GetFieldValue(@"Url", rfHeaders, rfFields);
            builder.AddField(StringModel.GetString(@"login_field"), login, @"login");
            builder.AddField(StringModel.GetString(@"password_field"), password, @"password");
            builder.AddField(StringModel.GetString(@"url_field"), url, @"website");

            var note = GetFieldValue(@"Note", rfHeaders, rfFields);
            builder.SetNotes(note);

            var folder = GetFieldValue(@"Folder", rfHeaders, rfFields);
            // Example: folder "Work / Mail/" gives labels "Work" and "Mail". A segment that trims
            // to an empty string gets id 0 and is skipped. SetColor is called once per label, with
            // that label's color.
            var labels = folder.Split(new[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var label in labels)
            {
                var labelValue = label.Trim();
                var labelId = AddLabel(database, labelValue);
                if (labelId != 0)
                {
                    builder.AddLabel(labelId).SetColor(GetCardColor(labelValue));
                }
            }

            builder.ResetUseWebsiteIcon();

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Returns "" when the column cannot be located or the row is too short to contain it.
        /// </summary>
        private string GetFieldValue(string header, string[] rfHeaders, string[] rfFields)
        {
            var index = GetHeaderIndex(header, rfHeaders);
            if (index < 0 || index >= rfFields.Length)
            {
                return @"";
            }

            return rfFields[index];
        }

        /// <summary>
        /// First looks for an exact, case-sensitive match among the file's headers. Failing that,
        /// it returns the header's position in HEADERS, provided the file has at least that many
        /// columns. Example: the header row "name,url,matchurl,login,pwd,note,folder" has no exact
        /// "Login", so HEADERS gives 3. The file has seven columns, so column 3 is used.
        /// </summary>
        private int GetHeaderIndex(string header, string[] rfHeaders)
        {
            for (var i = 0; i < rfHeaders.Length; i++)
            {
                if (header == rfHeaders[i])
                {
                    return i;
                }
            }

            for (var i = 0; i < Math.Min(rfHeaders.Length, HEADERS.Length); i++)
            {
                if (header == HEADERS[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns 0 for an empty name. Otherwise it reuses the cached id, or adds the label and
        /// assigns it the next color.
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();
            var labelId = 0;
            if (!string.IsNullOrEmpty(labelName))
            {
                if (!_labelIds.ContainsKey(labelName))
                {
                    var label = new XLabel.Builder().
                        SetName(labelName).
                        Build();
                    labelId = AddToDatabase(database, label);
                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelName, GetNextColor());
                }
                else
                {
                    labelId = _labelIds[labelName];
                }
            }
            return labelId;
        }

        /// <summary>
        /// Falls back to "dark_green" for an empty name or for a name that AddLabel never stored.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }

            return @"dark_green";
        }
    }
}
