/*
 * Imports a comma-separated export whose rows carry a backslash-separated folder path, a title,
 * credentials, notes and an extra column. Convert parses the rows one at a time and logs and skips
 * any row that throws. AddLine turns each path segment into a label, reusing labels by name
 * through a shared map, and then builds the card. Colors are keyed by label id, and both maps stay
 * filled across Convert calls until Reset clears them.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace TallaTec.Imports
{
    public class PasswordManagerDeluxeFormat : ImportFormat
    {
        private const string NAME = "Password Manager Deluxe";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION = "- Start Password Manager Deluxe app on your computer" + "\r\n" +
                                                  "- Enter your password and log in" + "\r\n" +
                                                  "- Select 'File' > 'Export To' > 'CSV File...' in the menu" + "\r\n" +
                                                  "- Save the resulting CSV file";

        /// <summary>
        /// Column positions within a row; the webpage column comes before the password column, so
        /// the indexes do not follow field order.
        /// </summary>
        private const int FOLDER_INDEX = 0;
        private const int TITLE_INDEX = 1;
        private const int USERNAME_INDEX = 2;
        private const int PASSWORD_INDEX = 4;
        private const int WEBPAGE_INDEX = 3;
        private const int OTHER_INDEX = 6;
        private const int NOTES_INDEX = 5;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            Log.Func();

            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            Log.Func();

            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] { "," };

                while (!parser.EndOfData)
                {
                    try
                    {
                        var pmdFields = parser.ReadFields();
                        AddLine(database, pmdFields);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] pmdFields)
        {
            Log.Func();

            // Seven columns (indexes 0 to 6) are needed; shorter rows are dropped without logging.
            if (pmdFields.Length > OTHER_INDEX)
            {
                var cardBuilder = new XCard.Builder().
                        SetTitle(pmdFields[TITLE_INDEX]).
                        SetNotes(pmdFields[NOTES_INDEX]);

                // A path such as "Work\Mail" yields two labels, "Work" and "Mail". Empty segments
                // from leading, trailing or doubled separators are dropped, so an empty folder
                // column gives no labels.
                var labels = pmdFields[FOLDER_INDEX].Split(new [] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
                if (labels.Length > 0)
                {
                    for (int i = 0; i < labels.Length; i++)
                    {
                        var labelId = AddLabel(database, labels[i]);
                        // SetColor is called once per segment with that label's color; the last
                        // call is for the deepest segment, "Mail" in the example above.
                        cardBuilder.AddLabel(labelId).SetColor(GetCardColor(labelId));
                    }
                }

                cardBuilder.AddField("Username", pmdFields[USERNAME_INDEX], "login");
                cardBuilder.AddField("Password", pmdFields[PASSWORD_INDEX], "password");
                cardBuilder.AddField("Webpage", pmdFields[WEBPAGE_INDEX], "website");
                cardBuilder.AddField("Other", pmdFields[OTHER_INDEX], "text");
                cardBuilder.ResetUseWebsiteIcon();

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Labels are shared by name across the whole import, so "Mail" under two different parent
        /// folders maps to one label.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            Log.Func();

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
        /// Falls back to "dark_green" for id 0 or for an id with no stored color; every id handed
        /// out by AddLabel has a stored color.
        /// </summary>
        private string GetCardColor(int labelId)
        {
            var color = "dark_green";
            if (labelId != 0 && _colors.ContainsKey(labelId))
            {
                color = _colors[labelId];
            }

            return color;
        }
    }
}
