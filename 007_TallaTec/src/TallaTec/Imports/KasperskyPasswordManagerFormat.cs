/*
 * Parses a line-based text export with a small state machine: a label state, a card state and a
 * notes state, each returning the state for the next line. Outside a card, a line without the ': '
 * separator names a label, which applies to every later card until the next label line. Inside a
 * card, the first 'name: value' line becomes the title and later ones become fields. A Comment or
 * Text field, or any line without the separator, switches to collecting notes until a '---' line
 * ends the card. Convert feeds one extra separator after the last line so that a card still open
 * at end of file gets saved.
 */
using System;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class KasperskyPasswordManagerFormat : ImportFormat
    {
        private const string NAME = "Kaspersky Password Manager";
        private const string DEFAULT_EXT = ".txt";
        private const string EXPORT_INSTRUCTION = 
            "- Start Kaspersky Password Manager app on your computer\r\n"
            + "- Enter your password and log in\r\n"
            + "- Click 'Setting' gear on the side toolbar\r\n"
            + "- Select 'Import/Export'\r\n"
            + "- Scroll down and press 'EXPORT' button under 'Export to text file'\r\n" 
            + "- Select a location and save the resulting TXT file\r\n\r\n"
            + "Note: Kaspersky Password Manager exports only Websites, Applications and Notes.";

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

        /// <summary>
        /// A line starting with this ends a card; Convert also sends it once as an extra final
        /// line.
        /// </summary>
        private const string CARD_SEPARATOR = "---";
        private const string FIELD_SEPARATOR = ": ";
        private XDatabase _database;
        /// <summary>
        /// Id of the most recent label line; AddCard applies it to each card stored afterwards, and
        /// 0 means no label is added.
        /// </summary>
        private int _labelId;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            _database = database;

            // Disposing the reader also closes the passed stream, and a byte order mark, if
            // present, still decides the encoding.
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                IState state = new LabelState();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    state = state.ReadLine(this, line);
                }

                // Flush step: in the card or notes state this separator stores the pending card,
                // and in the label state it is ignored.
                state.ReadLine(this, CARD_SEPARATOR);
            }
        }

        /// <summary>
        /// Each label line creates a new label, even if one with that name already exists; its id
        /// replaces the current one.
        /// </summary>
        private void AddLabel(string name)
        {
            D.Func();
            XLabel label = new XLabel.Builder()
                .SetName(name)
                .Build();
            _labelId = AddToDatabase(_database, label);
        }

        private void AddCard(XCard.Builder b)
        {
            D.Func();
            // Cards that come before the first label line get no label.
            if (_labelId != 0)
            {
                b.AddLabel(_labelId);
            }

            AddToDatabase(_database, b.Build());
        }

        private interface IState
        {
            IState ReadLine(KasperskyPasswordManagerFormat format, string kpmLine);
        }

        /// <summary>
        /// Start state, and the state returned after each card is stored.
        /// </summary>
        private class LabelState : IState
        {
            public IState ReadLine(KasperskyPasswordManagerFormat format, string kpmLine)
            {
                // Blank lines and separator lines between cards are skipped.
                if (String.IsNullOrEmpty(kpmLine) || kpmLine.StartsWith(CARD_SEPARATOR))
                {
                    // Awaiting for the label
                    return this;
                }

                // The same line is passed on to the new card state, so its value becomes the
                // card's title.
                if (kpmLine.Contains(FIELD_SEPARATOR))
                {
                    // Got a card. Creating cardState
                    return new CardState().ReadLine(format, kpmLine);
                }

                // Got a label name
                format.AddLabel(kpmLine);
                return this;
            }
        }

        /// <summary>
        /// Collects one card; _hasTitle and _hasFields record whether the title and any regular
        /// field have been set yet.
        /// </summary>
        private class CardState : IState
        {
            private XCard.Builder _b = new XCard.Builder();
            private bool _hasTitle;
            private bool _hasFields;

            public IState ReadLine(KasperskyPasswordManagerFormat format, string kpmLine)
            {
                // A card that ends with only a title and fields is stored without notes.
                if (kpmLine.StartsWith(CARD_SEPARATOR))
                {
                    format.AddCard(_b);
                    return new LabelState();
                }
                
                // Splits at the first ': ' only; for 'Password: a: b' the name is 'Password' and
                // the value is 'a: b'.
                var sep = kpmLine.IndexOf(FIELD_SEPARATOR);
                if (sep != -1)
                {
                    var fieldName = kpmLine.Substring(0, sep);
                    var fieldValue = kpmLine.Substring(sep + FIELD_SEPARATOR.Length);

                    // If no regular field exists yet (only a title, or nothing), the card becomes
                    // a note, so a title followed directly by Comment gives a note card.
                    if (fieldName == "Comment" || fieldName == "Text")
                    {
                        if (!_hasFields)
                        {
                            // Mark as note
                            _b.SetType("note").SetSymbol("note");
                        }
                        
                        // Go to comment state
                        return new NotesState(_b, fieldValue);
                    }

                    // The first 'name: value' line of any name sets the title instead of adding a
                    // field; e.g. 'Name: Mail' gives the title 'Mail'.
                    if (!_hasTitle)
                    {
                        // Set as title
                        _b.SetTitle(fieldValue);
                        _hasTitle = true;
                    }
                    else
                    {
                        // Add a field
                        _b.AddField(fieldName, fieldValue, GuessFieldType(fieldName));
                        _hasFields = true;
                    }
                }
                else
                {
                    // Go to notes state since it's not a field
                    return new NotesState(_b, kpmLine);
                }

                return this;
            }
        }
        
        /// <summary>
        /// Collects the remaining lines of a card as notes; there is no way back to fields, so a
        /// later 'name: value' line is kept as note text.
        /// </summary>
        private class NotesState : IState
        {
            private string _notes;
            private XCard.Builder _b = new XCard.Builder();

            public NotesState(XCard.Builder b, string line)
            {
                _b = b;
                _notes = line;
            }
            
            public IState ReadLine(KasperskyPasswordManagerFormat format, string kpmLine)
            {
                if (kpmLine.StartsWith(CARD_SEPARATOR))
                {
                    // Trailing newlines are trimmed: the lines 'a', '', '' join to 'a\n\n' and are
                    // stored as 'a', while blank lines in the middle are kept.
                    _notes = _notes.TrimEnd('\n', '\r');
                    _b.SetNotes(_notes);
                    format.AddCard(_b);
                    return new LabelState();
                }
                
                // ReadLine strips line endings, so lines are joined with '\n' whatever the file's
                // own line endings were.
                _notes += "\n" + kpmLine;
                return this;
            }
        }
    }
}
