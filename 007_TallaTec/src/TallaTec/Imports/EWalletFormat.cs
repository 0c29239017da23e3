/*
 * Imports a plain-text export by running its lines through a small state machine, creating a label
 * for each category line and a card for each card block. Convert reads the whole stream as UTF-8,
 * keeps the database in _database and splits the text into lines. Empty lines are kept because
 * blank lines end blocks. AddCards feeds each line to the current IState, which returns the next
 * state. CategoryNameState waits for a category or card header, CardNameState starts a card,
 * CardFieldState collects fields and CardNotesState collects notes. Finished cards go through
 * AddCard, which attaches the current label and color and picks a symbol from the field names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class EWalletFormat : ImportFormat
    {
        private const string NAME = "eWallet";
        private const string DEFAULT_EXT = ".txt";
        private const string EXPORT_INSTRUCTION = "- Start eWallet app on your computer\r\n- Enter your password and log in\r\n- Select 'File' > 'Save As...' > 'Text File' in the menu\r\n- Save the resulting TXT file\r\n\r\nNote: eWallet format is ambiguous and thus convertion may not be 100% accurate.";

        #region Public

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
        /// Drops the database reference and the current label, so cards from a later import are not
        /// filed under the last category of this one. The color returns to its default.
        /// </summary>
        public override void Reset()
        {
            _database = null;
            _labelId = 0;
            _color = "dark_green";
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            // Stored before AddCards runs because AddLabel and AddCard, called from inside the
            // states, write through this field instead of taking the database as an argument.
            _database = database;

            //Reading the whole file
            var reader = new StreamReader(stream, Encoding.UTF8);
            var content = reader.ReadToEnd();
            reader.Close();

            //Splitting to lines
            var splitter = SplitLines(content, StringSplitOptions.None);
            
            AddCards(splitter);
        }

        #endregion

        #region Constants

        private TallaTec.Database.Xml.XDatabase _database;
        /// <summary>
        /// Id of the label from the most recent category line. A value of 0 means no category has
        /// been seen yet, and cards then get no label.
        /// </summary>
        private int _labelId;
        /// <summary>
        /// Color given to cards of the current category. It changes each time a new category label
        /// is added.
        /// </summary>
        private string _color = "dark_green";
        /// <summary>
        /// These line prefixes are matched with StartsWith, and some include a trailing space. As a
        /// result, 'Card Notes' also starts with CARD_SIGNATURE, while CARD_NOTES_SIGNATURE itself
        /// is compared against the whole line.
        /// </summary>
        private const string CATEGORY_SIGNATURE = "Category: ";
        private const string CARD_SIGNATURE = "Card ";
        private const string CARD_NOTES_SIGNATURE = "Card Notes";
        private const string NOTE_SIGNATURE = "Note ";

        // Symbols
        private readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            {"Card Number", "credit_card"},
            {"Bank Name", "bank"},
            {"Passport No.", "user"},
            {"ID Number", "user"},
            {"Driver's License Number", "user"},
            {"Policy Number", "insurance"},
            {"Social Security Number", "user"},
            {"Vehicle Number", "car"},
            {"Serial Number", "cd"},
            {"URL", "web_site"},
        };

        #endregion
        
        #region Private
        
        /// <summary>
        /// Each empty line goes to EmptyLine and every other line goes to ReadLine, and the
        /// returned state replaces the current one. The loop stops early if a state returns null.
        /// </summary>
        private void AddCards(string[] ewLines)
        {
            D.Func();

            IState state = new CategoryNameState();

            foreach (var line in ewLines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    state = state.EmptyLine(this);
                }
                else
                {
                    state = state.ReadLine(this, line);
                }

                if (state == null) break;
            }

            // At the end of input a card may still be open. A CardFieldState is first closed with
            // a simulated blank line. A bare category prefix is then fed in: in CardNotesState
            // this stores the notes and adds the card. In the other states it creates nothing,
            // because the category name after the prefix is empty.
            if (state != null)
            {
                if (state is CardFieldState)
                {
                    state = state.EmptyLine(this);
                }
                state.ReadLine(this, CATEGORY_SIGNATURE);
            }
        }

        /// <summary>
        /// Each new category replaces the current label id and takes the next color, so the cards
        /// that follow inherit both until the next category.
        /// </summary>
        private void AddLabel(XLabel label)
        {
            D.Func();

            _labelId = AddToDatabase(_database, label);
            _color = GetNextColor();
        }

        /// <summary>
        /// The builder is built once so GuessCardSymbol can read the collected fields. It is built
        /// again after the color and symbol are set, and that second result is what gets stored.
        /// </summary>
        private void AddCard(XCard.Builder b)
        {
            D.Func();

            // Cards read before any category line are stored without a label.
            if (_labelId != 0)
            {
                b.AddLabel(_labelId);
            }
            
            b.SetColor(_color)
                .SetSymbol(GuessCardSymbol(b.Build()))
                .ResetUseWebsiteIcon();

            AddToDatabase(_database, b.Build());
        }

        /// <summary>
        /// Looks up each SYMBOLS key among the card's field names, in the dictionary's enumeration
        /// order, and returns the symbol of the first key found. For example, a card with a 'URL'
        /// field gets 'web_site'. Null is returned when no key matches.
        /// </summary>
        private string GuessCardSymbol(XCard card)
        {
            var fields = card.Fields;
            
            foreach (var symbol in SYMBOLS.Keys)
            {
                foreach (var field in fields)
                {
                    if (field.Name == symbol)
                    {
                        return SYMBOLS[symbol];
                    }
                }
            }

            return null;
        }

        #endregion
        

        #region States

        /// <summary>
        /// One state of the line parser. Each call handles one line and returns the state to use
        /// for the next line.
        /// </summary>
        private interface IState
        {
          IState EmptyLine (EWalletFormat format);
          IState ReadLine (EWalletFormat format, string ewLine);  
        }

        // Here client expects next category or end of stream 
        private class CategoryNameState : IState
        {
            /// <summary>
            /// Blank lines between blocks are ignored.
            /// </summary>
            public IState EmptyLine(EWalletFormat format)
            {
                D.Func();
                return this;
            }

            public IState ReadLine(EWalletFormat format, string ewLine)
            {
                D.Func(ewLine);
                // A category line with text after the prefix adds a label, which becomes current
                // for later cards. An empty name leaves the current label in place.
                if (ewLine.StartsWith(CATEGORY_SIGNATURE))
                {
                    var name = ewLine.Substring(CATEGORY_SIGNATURE.Length);

                    if (!string.IsNullOrEmpty(name))
                    {
                        var xLabel = new XLabel.Builder()
                            .SetName(name)
                            .Build();

                        format.AddLabel(xLabel);
                    }

                    return this;
                }

                // Any other line is handed to a fresh CardNameState, so a card header can follow a
                // category line or a blank line directly.
                return new CardNameState().ReadLine(format, ewLine);
            }
        }

        // We expect a line signifying a new card
        private class CardNameState : IState
        {
            /// <summary>
            /// A blank line returns the parser to waiting for a category.
            /// </summary>
            public IState EmptyLine(EWalletFormat format)
            {
                D.Func();
                return new CategoryNameState();
            }

            public IState ReadLine(EWalletFormat format, string ewLine)
            {
                D.Func(ewLine);

                // A 'Card ' line starts a new builder titled with the rest of the line; for
                // example, 'Card Home Bank' gives the title 'Home Bank'. Any other line is
                // dropped, and the parser waits for a category.
                if (ewLine.StartsWith(CARD_SIGNATURE))
                {
                    return new CardFieldState(new XCard.Builder().SetTitle(ewLine.Substring(CARD_SIGNATURE.Length)));
                }

                return new CategoryNameState();
            }
        }

        // Next comes card fields
        private class CardFieldState : IState
        {
            /// <summary>
            /// Builder for the card being read. It is passed on to CardNotesState so that notes
            /// land on the same card.
            /// </summary>
            private XCard.Builder _b;
            public CardFieldState(XCard.Builder b)
            {
                _b = b;
            }

            /// <summary>
            /// A blank line ends the field block. The card is added as it stands, and the parser
            /// waits for the next category or card.
            /// </summary>
            public IState EmptyLine(EWalletFormat format)
            {
                D.Func();
                format.AddCard(_b);
                return new CategoryNameState();
            }

            public IState ReadLine(EWalletFormat format, string ewLine)
            {
                D.Func(ewLine);
                // A line that is exactly the notes header switches to collecting notes. The header
                // itself is not stored.
                if (ewLine == CARD_NOTES_SIGNATURE)
                {
                    return new CardNotesState(_b);
                }

                // A 'Note ' line starts the notes with the rest of that line. For example, 'Note
                // call back' makes 'call back' the first notes line.
                if (ewLine.StartsWith(NOTE_SIGNATURE))
                { 
                    return new CardNotesState(_b).ReadLine(format, ewLine.Substring(NOTE_SIGNATURE.Length));
                }

                // Other lines are fields. GetFieldName matches or guesses the name, and the value
                // is the rest of the line with leading colons and spaces removed. For example,
                // 'User Name: bob' gives the name 'User Name' and the value 'bob'.
                var fieldName = GetFieldName(ewLine);
                var fieldValue = ewLine.Substring(fieldName.Length).TrimStart(new[] {':', ' '});

                _b.AddField(fieldName, fieldValue, GuessFieldType(fieldName));

                return this;
            }

            /// <summary>
            /// Known names are tried first with StartsWith. Longer names are listed ahead of
            /// shorter ones they begin with, such as 'Telephone 3' before 'Telephone', so the
            /// longer name wins. Otherwise the text before the first colon is used, or failing that
            /// the text before the first space. A line with neither yields an empty name, and the
            /// whole line becomes the value.
            /// </summary>
            private string GetFieldName(string ewLine)
            {
                foreach (var fieldName in FEILD_NAMES)
                {
                    if (ewLine.StartsWith(fieldName))
                    {
                        return fieldName;
                    }
                }

                // Guessing field name
                var index = ewLine.IndexOf(':');

                if (index != -1)
                {
                    return ewLine.Substring(0, index);
                }

                index = ewLine.IndexOf(' ');
                if (index != -1)
                {
                    return ewLine.Substring(0, index);
                }

                return "";
            }

            private readonly string[] FEILD_NAMES =
            {
                "Year",
                "When to Take",
                "Web Site",
                "Warranty",
                "Ward",
                "Waist",
                "Voting Location",
                "Voter Number",
                "Voice Mail Access Number",
                "Version",
                "Vehicle Number",
                "User Name",
                "URL",
                "Type",
                "Title",
                "Telephone Number",
                "Telephone 3",
                "Telephone 2",
                "Telephone",
                "System",
                "SWIFT Code",
                "Surname",
                "Support URL",
                "Support Phone",
                "Support email",
                "Support",
                "Suit",
                "Store",
                "State/Province",
                "State Senate",
                "State Rep:",
                "Start Date",
                "Sort Code",
                "Social Security Number",
                "Social Security",
                "Skirt",
                "Sizes For",
                "Site Password",
                "Site Name",
                "SIM",
                "Shoe",
                "Shirt",
                "Sex",
                "Serial Number",
                "Security Code",
                "Save",
                "Rx Number",
                "Right SPH",
                "Right Prism",
                "Right Power",
                "Right Base",
                "Right Add",
                "Rewind",
                "Representative",
                "Registered Name",
                "Record",
                "Purchased From",
                "Purchase Location",
                "Purchase Date",
                "Pupil Distance (mm)",
                "Provider",
                "Product",
                "Prev",
                "Precinct",
                "Policy Number",
                "Police",
                "Poison",
                "Points/Miles to Date",
                "Play",
                "Plan Sponsor",
                "Plan",
                "PIN2",
                "PIN",
                "Phone Number",
                "Phone No.",
                "Pharmacy Phone Number",
                "Pharmacy",
                "Password",
                "Passport Number",
                "Part Number",
                "Pants",
                "Outgoing SMTP Server",
                "Other Information",
                "Other Info",
                "Other",
                "Organization",
                "Number3",
                "Number2",
                "Number1",
                "Number of Refills",
                "Number",
                "Notes and Instructions",
                "Next",
                "News Server",
                "Netmask",
                "Neck",
                "Nationality",
                "Name/Label",
                "Name Server",
                "Name on Card",
                "Name",
                "Model Number",
                "Model",
                "Manufacturer",
                "Make",
                "Mail Server",
                "Lock",
                "Location",
                "License Number",
                "Library Name",
                "Library Card Number",
                "Lens Type",
                "Left SPH",
                "Left Prism",
                "Left Power",
                "Left Base",
                "Left Add",
                "Key",
                "Issued",
                "Issue Date",
                "ISP/System",
                "IP Address",
                "Insurance Type",
                "Insurance Telephone",
                "Insurance Company",
                "Inspection Expires on",
                "Inseam",
                "Info6",
                "Info5",
                "Info4",
                "Info3",
                "Info2",
                "Info1",
                "Incoming Pop Server",
                "IMEI/ESN",
                "If card is lost or stolen call",
                "ID Number",
                "Host Name",
                "Help Phone Number",
                "Help",
                "Group",
                "Glove",
                "Given Names",
                "Generic For",
                "Frame Type",
                "Fire",
                "FFwd",
                "Expires On",
                "Expires",
                "Expiration Date",
                "Expiration",
                "Emergency Numbers",
                "Email",
                "Drug Name",
                "Doctor's Phone #",
                "Doctor's Name",
                "Doctor",
                "Diameter",
                "Detail9",
                "Detail8",
                "Detail7",
                "Detail6",
                "Detail5",
                "Detail4",
                "Detail3",
                "Detail2",
                "Detail10",
                "Detail1",
                "Delete",
                "Default Gateway",
                "Date Stopped",
                "Date Started",
                "Date Issued",
                "Date",
                "Cylinders",
                "CYL",
                "Credit Card Type",
                "Country or Organization",
                "Cost",
                "Congress",
                "Company",
                "Combination",
                "Code of issuing state",
                "Class",
                "City/Location",
                "Carrier",
                "Card Title",
                "Card Provider",
                "Card Number",
                "Brand",
                "Birth place",
                "Birth Date",
                "Base Curve",
                "Bank Name",
                "AXIS",
                "Authority",
                "Amount",
                "Ambulance",
                "Agent",
                "Admin Password",
                "Account Type",
                "Account Number",
                "Access Phone Number",
                "Access Number",
                "ABA/Routing #",
                "3-digit CVC#"
            };
        }

        // Collecting all the notes lines
        private class CardNotesState : IState
        {
            public CardNotesState(XCard.Builder b)
            {
                _b = b;
            }

            /// <summary>
            /// A blank line inside the notes becomes an empty notes line, but blank lines before
            /// the first notes text are dropped. For example, 'a', a blank line and then 'b' give
            /// a, two line breaks, b. Trailing blank lines leave trailing breaks.
            /// </summary>
            public IState EmptyLine(EWalletFormat format)
            {
                D.Func();

                if (_notes != null)
                {
                    _notes += '\n';
                }

                return this;
            }

            public IState ReadLine(EWalletFormat format, string ewLine)
            {
                D.Func(ewLine);

                // A category or card line ends the notes. The notes and the card are stored first,
                // and the line is then replayed in the matching state so it still creates its
                // label or starts the next card.
                if (ewLine.StartsWith(CATEGORY_SIGNATURE))
                {
                    _b.SetNotes(_notes);
                    format.AddCard(_b);
                    return new CategoryNameState().ReadLine(format, ewLine);
                }

                if (ewLine.StartsWith(CARD_SIGNATURE))
                {
                    _b.SetNotes(_notes);
                    format.AddCard(_b);
                    return new CardNameState().ReadLine(format, ewLine);
                }

                // The first text line starts the notes, and each later line is appended after a
                // single line break.
                if (_notes == null)
                {
                    _notes = ewLine;
                }
                else
                {
                    _notes += '\n' + ewLine;
                }

                return this;
            }

            private XCard.Builder _b;
            /// <summary>
            /// Stays null until the first text line, which is how EmptyLine knows whether to add a
            /// break.
            /// </summary>
            private string _notes;
        }

        #endregion
    }
}
