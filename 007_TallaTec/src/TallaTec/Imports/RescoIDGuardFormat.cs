/*
 * Imports a Resco IDGuard CSV export in which template rows and data rows are interleaved. After
 * skipping the first line, Convert keeps the latest row starting with T as the header set. It
 * passes each row starting with F to AddLine together with those headers; F rows that come before
 * any T row are ignored. AddLine builds a card from fixed column positions, labels it with its
 * category and with the template name, and takes its colour from the template's label. Labels and
 * colours are cached by name for the whole import until Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class RescoIDGuardFormat : ImportFormat
    {
        private const string NAME = "Resco IDGuard";
        private const string DEFAULT_EXT = null;

        private const string EXPORT_INSTRUCTION =
            "- Start Resco IDGuard on a devices\r\n" +
            "- Enter your password and log in\r\n" +
            "- Export your data in CSV format\r\n" +
            "- Copy the resulting CSV file to your computer";

        /// <summary>
        /// The header row and the data row both need at least this many columns, covering indices 0
        /// to 19.
        /// </summary>
        private const int HEADER_COUNT = 20;

        //Label
        private const int LABEL_INDEX = 1;

        //Mask
        private const int MASK_INDEX = 1;

        //Icon
        private const int ICON_INDEX = 19;

        //Fields
        private const int TITLE_INDEX = 1;
        /// <summary>
        /// Sixteen field columns start here, at indices 2 to 17, between the title and the note.
        /// </summary>
        private const int FIRST_FIELD_INDEX = 2;
        private const int FIELD_COUNT = 16;
        
        //Note
        private const int NOTE_INDEX = 18;

        //Category
        private const int CATEGORY_INDEX = 19;

        /// <summary>
        /// Label name to stored id, shared by category labels and template labels, so a category
        /// named like a template reuses the same label.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "Bank Account", "bank" },
            { "Calling Card", "calling_card" },
            { "Credit Card", "credit_card" },
            { "Email Account", "email" },
            { "Free Text", "default" },
            { "Frequent Flyer", "airplane" },
            { "Password", "lock" },
            { "Purchased App", "cd" },
            { "Web Account", "web_site" },
            { "Web Mail", "at_sign" },
        };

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

            using (TextFieldParser tfp = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
            {
                tfp.TextFieldType = FieldType.Delimited;
                tfp.Delimiters = new[] { "," };

                //skip the first line
                tfp.ReadLine();
                string[] idgHeaders = null;
                while (!tfp.EndOfData)
                {
                    try
                    {
                        string[] idgFields = tfp.ReadFields();
                        if (idgFields.Length > 0)
                        {
                            // Column 0 gives the row kind: a T row defines the headers for the F
                            // rows that follow it.
                            if (idgFields[0] == "T")
                            {
                                idgHeaders = idgFields;
                            }
                            else if (idgFields[0] == "F" && idgHeaders != null)
                            {
                                AddLine(database, idgHeaders, idgFields);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] idgHeaders, string[] idgFields)
        {
            D.Func();

            // Rows with fewer than 20 columns on either side are dropped without creating a card.
            if (Math.Min(idgHeaders.Length, idgFields.Length) >= HEADER_COUNT)
            {
                // Column 1 of the header row is the template name; it selects the symbol here and
                // becomes a label below.
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(idgFields[TITLE_INDEX])
                    .SetSymbol(GetCardSymbol(idgHeaders[MASK_INDEX], SYMBOLS, false))
                    .SetNotes(idgFields[NOTE_INDEX]);

                for (int fieldIndex = 0; fieldIndex < FIELD_COUNT; fieldIndex++)
                {
                    // Only the text before the first | of a header cell is the field name, e.g.
                    // Login|x gives Login. All sixteen fields are added, empty or not.
                    string header = idgHeaders[FIRST_FIELD_INDEX + fieldIndex].Split(new[] { '|' }, 2)[0];
                    string field = idgFields[FIRST_FIELD_INDEX + fieldIndex];

                    cardBuilder.AddField(header, field, GuessFieldType(header));
                }

                // Unfiled marks an uncategorised entry, which gets no category label.
                if (idgFields[CATEGORY_INDEX] != "Unfiled")
                {
                    int labelId = AddLabel(database, idgFields[CATEGORY_INDEX]);
                    if (labelId != 0)
                    {
                        cardBuilder.AddLabel(labelId);
                    }
                }

                // The card takes the colour of the template label; if the template name is empty,
                // neither a label nor a colour is set.
                int cardLabelId = AddLabel(database, idgHeaders[LABEL_INDEX]);

                if (cardLabelId != 0)
                {
                    cardBuilder.AddLabel(cardLabelId).SetColor(GetCardColor(idgHeaders[LABEL_INDEX]));
                }

                cardBuilder.ResetUseWebsiteIcon();
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Empty names return 0, the no-label marker; other names return the cached id or the id of
        /// a newly stored label with a fresh colour.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            if (String.IsNullOrEmpty(name))
            {
                return 0;
            }

            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                XLabel label = new XLabel.Builder()
                    .SetName(name)
                    .Build();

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

        private string GetCardColor(string labelName)
        {
            return !String.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName) ? _colors[labelName] : "dark_green";
        }
    }
}
