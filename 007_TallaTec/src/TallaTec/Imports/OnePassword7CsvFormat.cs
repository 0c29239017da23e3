/*
 * Imports 1Password 7 CSV exports, whose set of columns varies, as cards. Convert lower-cases the
 * header row and feeds each data row to AddLine, which skips empty cells. AddLine recognises
 * one-time-password columns by a localized name suffix and drops bookkeeping columns by exact name
 * or prefix. It then handles title, notes, URLs and tags, and turns everything else into generic
 * fields. Tags become labels through a private AddLabel that caches ids by name in _labelIds;
 * Reset empties that cache. Rows that throw are logged and skipped.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    /*
       Import from 1Password 7 CSV files.
    */

    public class OnePassword7CsvFormat : ImportFormat
    {
        /// <summary>
        /// The header constants are lower case because Convert lower-cases headers before they are
        /// compared.
        /// </summary>
        private const string NAME = "1Password 7 (.csv)";
        private const string DEFAULT_EXT = ".csv";
        private const string TITLE_HEADER = "title";
        private const string NOTES_HEADER = "notesplain";
        private const string NOTES_HEADER_2 = "notes";
        private const string TAGS_HEADER = "tags";
        private const string URLS_HEADER = "urls";
        private const string URL_HEADER = "url";

        private static readonly string EXPORT_INSTRUCTION =
@"- Start 1Password 7 app on your computer
- Enter your password and log in
- Select the items you want to export (select all by pressing Ctrl+A)
- Right-click the selected items and choose Export
- Choose 'Comma-separated values (.csv)' format
- Save the resulting CSV file

Note: This import is only intended for 1Password 7 app version. 
Use '1Password 8 (.1pux)' import for the latest 1Password app.";

        /// <summary>
        /// Endings of the one-time-password column name in the export's languages. They are matched
        /// against lower-cased headers, so they are written in lower case.
        /// </summary>
        private static readonly string[] OTP_SUFFIXES = new string[]
        {
            // EN
            "one-time password",
            // DE
            "einmalpasswort",
            // ES
            "contraseña de un solo uso",
            // PT
            "senha de uso único",
            // RU
            "одноразовый пароль",
            // FR
            "mot de passe à usage unique",
            // IT
            "password monouso",
            // JP
            "ワンタイムパスワード",
            // KR
            "일회용 비밀번호",
            // zh-Hans
            "一次性密码",
            // zh-Hant
            "一次性密碼",
        };

        /// <summary>
        /// Columns that are never imported: the exact names listed here, plus any header starting
        /// with one of SERVICE_PREFIXES.
        /// </summary>
        private static readonly string[] SERVICE_HEADERS = new string[] { "ainfo", "autosubmit", "ps", "scope", "uuid" };

        private static readonly string[] SERVICE_PREFIXES = new string[] { "previouspassword", "section", "item field" };
        /// <summary>
        /// Maps a label name to its database id, so a tag seen again, in this file or a later one,
        /// reuses its label instead of adding another.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Empties the label cache. Without this, a later conversion would hand out ids cached
        /// during an earlier run.
        /// </summary>
        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new string[] { "," };
                string[] headers = parser.ReadFields();
                for (int i = 0; i < headers.Length; i++) headers[i] = headers[i].ToLower(); // filed names are lower case
                while (!parser.EndOfData)
                {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        AddLine(database, headers, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private static bool IsServiceHeader(string header)
        {
            foreach (string s in SERVICE_HEADERS)
            {
                if (header == s) return true;
            }
            foreach (string p in SERVICE_PREFIXES)
            {
                if (header.StartsWith(p)) return true;
            }
            return false;
        }

        private static bool IsOtpHeader(string header)
        {
            foreach (string p in OTP_SUFFIXES)
            {
                if (header.EndsWith(p)) return true;
            }
            return false;
        }

        private void AddLine(XDatabase database, string[] csvHeaders, string[] csvFields)
        {
            D.Func();

            // Collects the URLs already added to this card across both the url and urls columns,
            // so each address is added only once.
            List<string> usedUrls = new List<string>();
            var cardBuilder = new XCard.Builder();
            int len = Math.Min(csvHeaders.Length, csvFields.Length);
            for (int i = 0; i < len; i++)
            {
                string header_i = csvHeaders[i];
                string field_i = csvFields[i];

                // An empty header or an empty value causes the column to be skipped entirely.
                if (!string.IsNullOrEmpty(header_i) && !string.IsNullOrEmpty(field_i))
                {
                    // The one-time-password test runs first, so such a column is kept even if its
                    // name also starts with a service prefix such as "section".
                    if (IsOtpHeader(header_i))
                    {
                        cardBuilder.AddField(StringModel.GetString("one_time_password_field"), field_i, "one_time_password");
                    }
                    else if (IsServiceHeader(header_i))
                    {
                        continue;
                    }
                    else if (header_i == TITLE_HEADER)
                    {
                        cardBuilder.SetTitle(field_i);
                    }
                    else if (header_i == NOTES_HEADER || header_i == NOTES_HEADER_2)
                    {
                        cardBuilder.SetNotes(field_i);
                    }
                    else if (header_i == URL_HEADER)
                    {
                        if (!usedUrls.Contains(field_i))
                        {
                            cardBuilder.AddField("URL", field_i, "website");
                            usedUrls.Add(field_i);
                        }
                    }
                    else if (header_i == URLS_HEADER)
                    {
                        // The urls cell may list several addresses separated by line breaks or
                        // spaces. Each address not yet used becomes its own URL field.
                        string[] urls = field_i.Split(new char[] { '\r', '\n', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string url in urls)
                        {
                            if (!usedUrls.Contains(url))
                            {
                                cardBuilder.AddField("URL", url, "website");
                                usedUrls.Add(url);
                            }
                        }
                    }
                    else if (header_i == TAGS_HEADER)
                    {
                        // Tags are split on line breaks, commas and spaces, so "work,home" gives
                        // two labels.
                        string[] tags = field_i.Split(new char[] { '\r', '\n', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string name in tags)
                        {
                            int labelId = AddLabel(database, name);
                            cardBuilder.AddLabel(labelId);
                        }
                    }
                    else
                    {
                        string fieldName = GetFieldName(header_i);
                        cardBuilder.AddField(fieldName, field_i, GuessFieldType(fieldName));
                    }
                }
            }

            XCard card = cardBuilder.Build();
            AddToDatabase(database, card);
        }

        /// <summary>
        /// Keeps only the part after the last ": " and title-cases it with the current culture, so
        /// "identity: first name" becomes "First Name". A header that is just ": " splits into no
        /// parts and is kept whole.
        /// </summary>
        private string GetFieldName(string header)
        {
            string[] parts = header.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);
            string fieldName = parts.Length > 0 ? parts[parts.Length - 1] : header;
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(fieldName); // make title style
        }

        /// <summary>
        /// Returns the cached id for a known name. Otherwise it builds an XLabel, stores it in the
        /// database and caches the new id. Names match case-sensitively, so "Work" and "work"
        /// become two labels.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            int labelId;
            if (_labelIds.ContainsKey(name))
            {
                labelId = _labelIds[name];
            }
            else
            {
                var label = new XLabel.Builder()
                    .SetName(name)
                    .Build();
                labelId = AddToDatabase(database, label);
                _labelIds.Add(name, labelId);
            }

            return labelId;
        }
    }
}
