/*
 * Imports a CSV export with a header row into an XDatabase. Convert pairs each row's cells with
 * the headers, and AddLine maps every non-empty cell. Title, notes, URLs and tags get special
 * handling, and bookkeeping columns listed in SERVICE_HEADERS and SERVICE_PREFIXES are dropped.
 * Every other column becomes a field named after its header. Tags become labels through AddLabel,
 * which caches ids by name across Convert calls until Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    public class OnePasswordCsvFormat : ImportFormat
    {
        private const string NAME = "1Password 7 (.csv)";
        private const string DEFAULT_EXT = ".csv";

        // ReSharper disable once InconsistentNaming
        protected static readonly string EXPORT_INSTRUCTION = 
            "- Start 1Password app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select the items you want to export (select all by pressing Ctrl+A)\r\n" +
            "- Right-click the selected items and choose Export\r\n" +
            "- Choose 'Comma-separated values (.csv)' format\r\n" +
            "- Save the resulting CSV file\r\n" +
            "\r\n" +
            "Note: For Mac and older Windows versions you should\r\n" +
            "- Select 'File' > 'Export...' in the menu\r\n" +
            "- Choose 'Comma-separated values (.csv)' format\r\n" +
            "- Save the resulting CSV file";

        /// <summary>
        /// Exact column names that carry no user data and are never turned into fields.
        /// </summary>
        private static readonly string[] SERVICE_HEADERS = 
        {
            "ainfo",
            "autosubmit",
            "ps",
            "scope",
            "uuid"
        };

        /// <summary>
        /// Column name prefixes with the same effect; for example "section:abc" is dropped.
        /// </summary>
        private static readonly string[] SERVICE_PREFIXES = 
        {
            "previousPassword",
            "section:",
        };

        private static string TITLE_HEADER = "title";
        private static string NOTES_HEADER = "notesPlain";
        private static string TAGS_HEADER = "tags";
        private static string URLS_HEADER = "urls"; 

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
        /// Clears the tag cache so the next import creates its labels afresh.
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
                parser.Delimiters = new[] { "," };

                // Headers are read once; a row that throws is passed to D.Error and skipped
                // without stopping the import.
                var csvHeaders = parser.ReadFields();
                while (!parser.EndOfData)
                {
                    try
                    {
                        var csvFields = parser.ReadFields();
                        AddLine(database, csvHeaders, csvFields);
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private static bool IsServiceHeader(string header)
        {
            foreach (var s in SERVICE_HEADERS)
            {
                if (header == s)
                {
                    return true;
                }
            }

            foreach (var prefix in SERVICE_PREFIXES)
            {
                if (header.StartsWith(prefix))
                {
                    return true;
                }
            }

            return false;
        }

        private void AddLine(XDatabase database, string[] csvHeaders, string[] csvFields)
        {
            D.Func();
            var card = new XCard.Builder();

            // Cells beyond the shorter of header row and data row are ignored, so ragged rows
            // neither throw nor shift columns.
            var minLength = Math.Min(csvHeaders.Length, csvFields.Length);
            for (var i = 0; i < minLength; i++)
            {
                var key = csvHeaders[i];
                var value = csvFields[i];

                // An empty header or empty cell is skipped, so blank columns never produce empty
                // fields.
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                {
                    if (key == TITLE_HEADER)
                    {
                        card.SetTitle(value);
                    }
                    else if (key == NOTES_HEADER)
                    {
                        card.SetNotes(value);
                    }
                    else if (key == URLS_HEADER)
                    {
                        // One cell may hold several URLs separated by line breaks or spaces; each
                        // becomes its own "URL" website field.
                        foreach (var url in value.Split(new[] { '\r', '\n', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            card.AddField("URL", url, "website");
                        }
                    }
                    else if (key == TAGS_HEADER)
                    {
                        // Example: "Work, Home" splits into "Work" and " Home", which trim to
                        // "Work" and "Home" and add two labels. Pieces that are only spaces trim
                        // to empty and are skipped.
                        foreach (var rawTag in value.Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var tag = rawTag.Trim();
                            if (tag.Length == 0)
                            {
                                continue;
                            }
                            var labelId = AddLabel(database, tag);
                            card.AddLabel(labelId);
                        }
                    }
                    else if (!IsServiceHeader(key))
                    {
                        // Fallback for any other column: the header becomes the field name and
                        // decides the guessed type.
                        card.AddField(key, value, GuessFieldType(key));
                    }
                }
            }

            AddToDatabase(database, card.Build());
        }

        /// <summary>
        /// Creates a label the first time a tag name is seen and returns the cached id afterwards,
        /// so a tag shared by many rows maps to one label. Names are compared exactly, so "work"
        /// and "Work" become two labels.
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
            }
            else
            {
                labelId = _labelIds[name];
            }

            return labelId;
        }

        /// <summary>
        /// Maps tag name to label id and survives between Convert calls until Reset.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
    }
}
