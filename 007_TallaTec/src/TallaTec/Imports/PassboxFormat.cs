/*
 * Imports a semicolon-separated Passbox export, using its first row as headers that become the
 * field labels on every card. Convert reads the header row once, then sends each later row
 * together with those headers to AddLine. AddLabel turns the category column into a label id, and
 * GetCardColor looks up the color stored for that id. _labelIds maps names to ids and _colors maps
 * ids to colors; both persist through one import and are emptied by Reset. A row that throws is
 * passed to D.Error and skipped.
 */
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
    public class PassboxFormat : ImportFormat
    {
        private const string NAME = "Passbox 2007";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
"- Start Passbox 2007 app\r\n" +
"- Enter your password and log in\r\n" +
"- Select 'Fichier' > 'Exporter au format texte (csv)' > 'CSV file...' in the menu\r\n" +
"- Save the resulting CSV file";

        /// <summary>
        /// Notes come from column 4 and the category from column 5, so a usable row has at least
        /// six fields.
        /// </summary>
        private const int TITLE_INDEX = 0;
        private const int LOGIN_INDEX = 1;
        private const int PASSWORD_INDEX = 2;
        private const int URL_INDEX = 3;
        private const int NOTES_INDEX = 4;
        private const int CATEGORY_INDEX = 5;

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override bool Multiselect => false;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Colors are keyed by label id rather than by name, so GetCardColor can use the id
        /// AddLabel returns.
        /// </summary>
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

        public override void Reset()
        {
            D.Func();

            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { ";" };

                // The header row is read outside the try; on an empty file ReadFields returns null
                // and the loop below never runs.
                var headers = parser.ReadFields();

                while (!parser.EndOfData)
                {
                    try
                    {
                        var fields = parser.ReadFields();

                        AddLine(database, headers, fields);
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] pbHeaders, string[] pbFields)
        {
            D.Func();

            if (pbFields.Length > CATEGORY_INDEX)
            {
                var labelId = AddLabel(database, pbFields[CATEGORY_INDEX]);

                var builder = new XCard.Builder()
                    .SetTitle(pbFields[TITLE_INDEX])
                    .SetColor(GetCardColor(labelId))
                    .SetUseWebsiteIcon()
                    .SetNotes(pbFields[NOTES_INDEX]);

                // Each field's label is the header in the same column, e.g. a header "Login"
                // labels the value from column 1; if the header row is shorter than the index, the
                // exception reaches Convert's catch and the row is dropped.
                builder.AddField(pbHeaders[LOGIN_INDEX], pbFields[LOGIN_INDEX], "login");
                builder.AddField(pbHeaders[PASSWORD_INDEX], pbFields[PASSWORD_INDEX], "password");
                builder.AddField(pbHeaders[URL_INDEX], pbFields[URL_INDEX], "website");

                if (labelId != 0)
                {
                    builder.AddLabel(labelId);
                }

                AddToDatabase(database, builder.Build());
            }
        }

        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            // Stays 0 for a null or empty name, and that 0 tells AddLine to attach no label.
            var id = 0;

            if (!string.IsNullOrEmpty(name))
            {
                if (!_labelIds.ContainsKey(name))
                {
                    var label = new XLabel.Builder().SetName(name).Build();
                    id = AddToDatabase(database, label);

                    _labelIds.Add(name, id);
                    _colors.Add(id, GetNextColor());
                }
                else
                {
                    id = _labelIds[name];
                }
            }

            return id;
        }

        /// <summary>
        /// Id 0 never gets a color entry, so cards without a category fall back to dark_green.
        /// </summary>
        private string GetCardColor(int labelId)
        {
            if (_colors.ContainsKey(labelId))
            {
                return _colors[labelId];
            }

            return "dark_green";
        }
    }
}
