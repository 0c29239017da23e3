/*
 * Imports a MobileKnox unencrypted XML export: a SafeCatalog root holding SafeElement entries,
 * each with a category, a title and free-text content. Convert deserializes the whole document and
 * passes each entry to AddEntry. AddEntry skips removed entries, turns the category into a label
 * via AddLabel and parses the content into fields and notes. AddLabel and GetCardColor share two
 * dictionaries keyed by category name that live for one import and are emptied by Reset.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    [XmlRoot("SafeCatalog")]
    public sealed class MobileKnoxRoot
    {
        [XmlElement("SafeElement")]
        public MobileKnoxEntry[] Entries { get; set; }
    }

    /// <summary>
    /// Properties without XML attributes map to child elements of the same name, as XmlSerializer
    /// does by default.
    /// </summary>
    public sealed class MobileKnoxEntry
    {
        public string Category { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public long Created { get; set; }
        public long LastModified { get; set; }
        public long LastSynchronized { get; set; }
        public bool Removed { get; set; }
    }

    public class MobileKnoxFormat : ImportFormat
    {
        private const string NAME = "MobileKnox";
        private const string DEFAULT_EXT = null;

        private const string EXPORT_INSTRUCTION = "- Start DesktopKnox app on your computer\r\n" +
                                                  "- Enter your password and log in\r\n" +
                                                  "- Select 'File' > 'Export' > 'Unencrypted XML' in the menu\r\n" +
                                                  "- Select a location and a file name\r\n" +
                                                  "- Save the resulting XML file\r\n\r\n" +
                                                  "Note: You can also export your data from MobileKnox on a phone via More > Export in the menu.";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Clears the category caches so a later import creates its own labels and colors instead
        /// of reusing ids from this one.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, System.IO.Stream stream)
        {
            D.Func();

            var serializer = new XmlSerializer(typeof(MobileKnoxRoot));
            var root = (MobileKnoxRoot)serializer.Deserialize(stream);
            // Entries is null when the catalog has no SafeElement children.
            if (root.Entries != null)
            {
                foreach (var group in root.Entries)
                {
                    AddEntry(database, group);
                }
            }
        }

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private void AddEntry(XDatabase database, MobileKnoxEntry mkEntry)
        {
            D.Func();

            // Null entries and entries flagged Removed produce no card.
            if (mkEntry != null && !mkEntry.Removed)
            {
                // The label is created before the card is built so that GetCardColor can find the
                // color just assigned to this category.
                var labelId = AddLabel(database, mkEntry.Category);

                var cardBuilder = new XCard.Builder()
                    .SetTitle(mkEntry.Title)
                    .SetSymbol("web_site")
                    .SetColor(GetCardColor(mkEntry.Category))
                    .ResetUseWebsiteIcon();

                if (!string.IsNullOrEmpty(mkEntry.Content))
                {
                    string notes = null;
                    // Leading "name: value" lines become fields until the first non-empty line
                    // without a colon; that line and everything after it, including later colon
                    // lines, become notes joined by "\n". "User: bob\nkeep safe\nPIN: 1" gives the
                    // field User=bob and the notes "keep safe\nPIN: 1". Each "\r\n" splits into an
                    // extra empty entry, which is dropped before notes start and kept as a blank
                    // line after.
                    foreach (var line in mkEntry.Content.Split('\n', '\r'))
                    {
                        if (notes != null)
                        {
                            notes += "\n" + line;
                        }
                        else if (!string.IsNullOrEmpty(line))
                        {
                            if (!AddField(cardBuilder, line))
                            {
                                notes = line;
                            }
                        }
                    }

                    if (notes != null)
                        cardBuilder.SetNotes(notes);
                }

                if (labelId != 0)
                {
                    cardBuilder.AddLabel(labelId);
                }

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        private static bool AddField(XCard.Builder b, string line)
        {
            var tokens = line.Split(new[] { ':' }, 2);
            if (tokens.Length == 2)
            {
                b.AddField(tokens[0], tokens[1].Trim(), GuessFieldType(tokens[0]));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the cached id for a category, or creates the label and draws its color on first
        /// use; a null or empty category returns 0 and leaves the card unlabeled.
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();

            if (!string.IsNullOrEmpty(labelName))
            {
                int labelId;
                if (!_labelIds.ContainsKey(labelName))
                {
                    var xLabel = new XLabel.Builder().SetName(labelName).Build();
                    labelId = AddToDatabase(database, xLabel);
                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelName, GetNextColor());
                }
                else
                {
                    labelId = _labelIds[labelName];
                }

                return labelId;
            }

            return 0;
        }

        /// <summary>
        /// "dark_green" is the fallback for entries whose category has no recorded color.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
                return _colors[labelName];

            return "dark_green";
        }
    }
}
