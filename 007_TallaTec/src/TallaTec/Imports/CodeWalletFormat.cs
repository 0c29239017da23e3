/*
 * Parses a CodeWallet Pro text export with a small state machine and turns each entry into a card.
 * Convert reads the whole stream as UTF-16, splits it into non-empty lines and hands all lines
 * after the first four to AddCards. AddCards feeds each line to the current IState and replaces
 * that state with the one returned. Separator lines close a title block, a field block or a folder
 * block, and other lines are read by the current state. Folder lines set _folders and create
 * labels, and every card finished afterwards gets those labels, so folder context carries over
 * until the next folder line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class CodeWalletFormat : ImportFormat
    {
        private const string NAME = "CodeWallet Pro";
        private const string DEFAULT_EXT = ".txt";

        private const string EXPORT_INSTRUCTION =
            "- Start CodeWallet Pro app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'Options' > 'Export' in the menu\r\n" +
            "- Mark 'Password fields' check box in 'Include options'\r\n" +
            "- Save the resulting TXT file";

        /// <summary>
        /// Set by Convert before parsing; AddLabel and AddCard, called from the nested states,
        /// write through it.
        /// </summary>
        private XDatabase _database;

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        /// <summary>
        /// Path from the most recent folder line, e.g. Work and Email for Folder: Work &gt; Email;
        /// it applies to every later card until replaced.
        /// </summary>
        private string[] _folders;

        private const string FOLDER_SIGNATURE = "Folder: ";

        private readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "Card holder", "credit_card" },
            { "Bank/Branch", "bank" },
            { "Pass type", "user" },
            { "Insurance Plan", "insurance" },
            { "ID number", "user" },
            { "ID/License #", "user" },
            { "S.S. Number", "user" },
            { "Software title", "cd" },
            { "Policy #", "insurance" },
            { "VIN/Serial #", "car" },
            { "Combination", "lock" },
            { "URL", "web_site" },
        };

        /// <summary>
        /// A line equal to either of these is a separator and goes to SeparatorLine instead of
        /// ReadLine.
        /// </summary>
        private const string SEPARATOR_LINE_1 = "*---------------------------------------------------";
        private const string SEPARATOR_LINE_2 = "---------------------------------------------------";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;
        
        public override void Reset()
        {
            _database = null;

            _labelIds.Clear();
            _colors.Clear();

            _folders = null;
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            _database = database;

            // Encoding.Unicode is UTF-16 little endian; a byte order mark at the start of the
            // stream can still make the reader pick another encoding.
            StreamReader sr = new StreamReader(stream, Encoding.Unicode);
            string data = sr.ReadToEnd();
            sr.Close();

            string[] cwLines = SplitLines(data, StringSplitOptions.RemoveEmptyEntries);
            AddCards(cwLines);
        }

        private void AddCards(string[] cwLines)
        {
            D.Func();

            IState state = new CardNameState();
            // The first four lines are skipped, and parsing starts by expecting a card title.
            for (int lineNumber = 4; lineNumber < cwLines.Length; lineNumber++)
            {
                string line = cwLines[lineNumber];
                if (line == SEPARATOR_LINE_1 || line == SEPARATOR_LINE_2)
                {
                    state = state.SeparatorLine(this);
                }
                else
                {
                    state = state.ReadLine(this, line);
                }

                // A null state stops the loop, and no further lines are read.
                if (state == null)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Each method returns the state that handles the next line, which may be the same
        /// instance.
        /// </summary>
        private interface IState
        {
            IState SeparatorLine(CodeWalletFormat format);
            IState ReadLine(CodeWalletFormat format, string cwLine);
        }

        /// <summary>
        /// Collects the title: each non-folder line replaces the pending builder, so the last such
        /// line before the separator wins.
        /// </summary>
        private class CardNameState : IState
        {
            private XCard.Builder _b;

            public IState SeparatorLine(CodeWalletFormat format)
            {
                D.Func();

                // A separator before any title keeps waiting for one; after a title, it moves on
                // to reading fields.
                return _b != null ? new CardFieldState(_b) : (IState)this;
            }

            public IState ReadLine(CodeWalletFormat format, string cwLine)
            {
                D.Func(cwLine);

                if (cwLine.StartsWith(FOLDER_SIGNATURE))
                {
                    // A folder line switches state and is processed at once by the new state, so
                    // the path on that line is not lost.
                    return new FolderNameState().ReadLine(format, cwLine);
                }

                _b = new XCard.Builder()
                    .SetTitle(cwLine);

                return this;
            }
        }

        private class FolderNameState : IState
        {
            public IState SeparatorLine(CodeWalletFormat format)
            {
                D.Func();

                return new CardNameState();
            }

            public IState ReadLine(CodeWalletFormat format, string cwLine)
            {
                if (cwLine.StartsWith(FOLDER_SIGNATURE))
                {
                    // Example: Folder: Work > Email gives Work and Email; empty segments are
                    // dropped.
                    string[] folders = cwLine.Substring(FOLDER_SIGNATURE.Length)
                        .Split(new[] { " > " }, StringSplitOptions.RemoveEmptyEntries);
                    format.SetFolders(folders);
                }

                return this;
            }
        }

        /// <summary>
        /// Replaces the current folder path and makes sure each folder has a label before any card
        /// uses it.
        /// </summary>
        private void SetFolders(string[] folders)
        {
            D.Func();

            _folders = folders;

            foreach (string folder in folders)
            {
                AddLabel(folder);
            }
        }

        /// <summary>
        /// Returns the cached id for a known name; otherwise stores a new label in _database and
        /// allocates its colour.
        /// </summary>
        private int AddLabel(string name)
        {
            D.Func();

            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                XLabel label = new XLabel.Builder()
                    .SetName(name)
                    .Build();

                labelId = AddToDatabase(_database, label);
                _labelIds.Add(name, labelId);
                _colors.Add(name, GetNextColor());
            }
            else
            {
                labelId = _labelIds[name];
            }

            return labelId;
        }

        private class CardFieldState : IState
        {
            private XCard.Builder _b;
            private const string NOTES_SIGNATURE = "Notes";

            public CardFieldState(XCard.Builder b)
            {
                _b = b;
            }

            public IState SeparatorLine(CodeWalletFormat format)
            {
                D.Func();

                format.AddCard(_b);
                return new CardNameState();
            }

            /// <summary>
            /// Splits at the first colon only, so URL: host:8080 gives the name URL and the value
            /// host:8080 after leading spaces are trimmed. Lines with no colon, an empty name or
            /// nothing after the colon are ignored.
            /// </summary>
            public IState ReadLine(CodeWalletFormat format, string cwLine)
            {
                D.Func(cwLine);

                string[] fieldParts = cwLine.Split(new[] { ':' }, 2);

                if (fieldParts.Length == 2 && !String.IsNullOrEmpty(fieldParts[0]) && !String.IsNullOrEmpty(fieldParts[1]))
                {
                    // A Notes line starts the notes block, and later non-separator lines are
                    // appended to it. A Notes line with nothing after the colon is ignored like
                    // any other empty field.
                    if (fieldParts[0] == NOTES_SIGNATURE)
                    {
                        return new CardNotesState(_b, fieldParts[1].TrimStart(' '));
                    }
                    _b.AddField(fieldParts[0], fieldParts[1].TrimStart(' '), GuessFieldType(fieldParts[0]));
                }

                return this;
            }
        }

        private class CardNotesState : IState
        {
            private XCard.Builder _b;
            private string _notes;

            public CardNotesState(XCard.Builder b, string notes)
            {
                _b = b;
                _notes = notes;
            }

            public IState SeparatorLine(CodeWalletFormat format)
            {
                D.Func();

                _b.SetNotes(_notes);
                format.AddCard(_b);

                return new CardNameState();
            }

            public IState ReadLine(CodeWalletFormat format, string cwLine)
            {
                D.Func(cwLine);

                // Each line keeps its own row, joined by a newline; lines that look like fields
                // still go into the notes.
                _notes += "\n" + cwLine;

                return this;
            }
        }

        private void AddCard(XCard.Builder b)
        {
            D.Func();

            // The builder is built once here only so its fields can be inspected for the symbol.
            b.SetColor("dark_green")
                .SetSymbol(GuessCardSymbol(b.Build()));

            if (_folders != null)
            {
                // Each folder's label is added, and the colour is overwritten on each pass. The
                // last folder in the path that has a label sets the card colour, and dark_green
                // remains when none does.
                foreach (string folder in _folders)
                {
                    if (_labelIds.ContainsKey(folder))
                    {
                        b.AddLabel(_labelIds[folder]).SetColor(_colors[folder]);
                    }
                }
            }

            b.ResetUseWebsiteIcon();

            AddToDatabase(_database, b.Build());
        }

        /// <summary>
        /// Walks SYMBOLS in enumeration order and returns the symbol of the first key that equals
        /// any field name, or null when none does.
        /// </summary>
        private string GuessCardSymbol(XCard card)
        {
            var fields = card.Fields;
            foreach (string k in SYMBOLS.Keys)
            {
                foreach (XField f in fields)
                {
                    if (f.Name == k)
                    {
                        return SYMBOLS[k];
                    }
                }
            }

            return null;
        }
    }
}
