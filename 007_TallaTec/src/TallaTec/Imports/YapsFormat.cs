/*
 * Parses a plain-text dump in which cards are separated by '#,' (version 2) or '#' (version 1),
 * chosen by the header at the start of the text. Each card is a comma-separated list: the title,
 * then one value per field name, then the notes. Text without a recognised header is treated as
 * version 2 and parsed whole.
 */
using System;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class YapsFormat : ImportFormat
    {
        #region Constants

        private const string NAME = "Yaps";
        private const string DEFAULT_EXT = null;

        private const string YAPS_1_HEADER = "#Yaps Data,1#";
        private const string YAPS_2_HEADER = "#Yaps Data,2#";

        #region Instruction

        private const string EXPORT_INSTRUCTION =
            @"- Export data from Yaps into Memo app
- Sync the exported memo to PC and open it
- Highlight all the data (Ctrl+A) and copy to the clipboard (Ctrl+C) 
- Create a new Text Document and paste the data (Ctrl+V) 
- Save the resulting TXT file

Note: You can also use Yaps Viewer app on PC to export data into TXT file.";
        #endregion

        private static readonly string[] YAPS_1_FIELD_NAMES = { "Username", "Password", "Info" };
        private static readonly string[] YAPS_2_FIELD_NAMES = { "Location", "User ID", "Password", "Info" };

        #endregion

        private const int TITLE_INDEX = 0;
        private const int FIRST_FIELD_INDEX = 1;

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
            get { return EXPORT_INSTRUCTION; }
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            // The whole input is read at once, because card boundaries are found by splitting the
            // full text rather than line by line.
            var text = new StreamReader(stream, Encoding.Default);
            var data = text.ReadToEnd();
            text.Close();

            var cardSeparators = new[] { "#," };
            var fieldNames = YAPS_2_FIELD_NAMES;

            // The header is cut off and surrounding whitespace is trimmed before splitting, so the
            // header does not end up inside the first card.
            if (data.StartsWith(YAPS_2_HEADER)) {
                data = data.Substring(YAPS_2_HEADER.Length).Trim();
            } else if (data.StartsWith(YAPS_1_HEADER)) {
                data = data.Substring(YAPS_1_HEADER.Length).Trim();
                cardSeparators = new[] { "#" };
                fieldNames = YAPS_1_FIELD_NAMES;
            }

            // The split drops empty pieces, and pieces that are only whitespace are dropped after
            // trimming.
            foreach (var line in data.Split(cardSeparators, StringSplitOptions.RemoveEmptyEntries)) {
                var card = line.Trim();
                if (!string.IsNullOrEmpty(card)) {
                    AddCard(database, card, fieldNames);
                }
            }
        }

        private void AddCard(XDatabase database, string line, string[] fieldNames)
        {
            D.Func();

            // The split limit keeps commas inside the notes. Example for version 2, which has four
            // names and so a limit of 6: 'Mail,host,user,pw,misc,note, more' gives the title Mail,
            // four fields, and the notes 'note, more'. A shorter card simply gets fewer fields and
            // no notes.
            var cardFields = line.Split(new[] { ',' }, fieldNames.Length + 2);

            if (cardFields.Length >= 1) {
                var builder = new XCard.Builder().
                    SetTitle(cardFields[TITLE_INDEX]).
                    SetSymbol("web_site").
                    SetColor("green").
                    SetUseWebsiteIcon();

                // Field i takes fieldNames[i - 1], because index 0 is the title.
                for (var i = 1; i < 1 + fieldNames.Length; ++i) {
                    if (i < cardFields.Length) {
                        builder.AddField(fieldNames[i - 1], cardFields[i], GuessFieldType(fieldNames[i - 1]));
                    }
                }

                if (cardFields.Length > 1 + fieldNames.Length) {
                    builder.SetNotes(cardFields[1 + fieldNames.Length]);
                }

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
