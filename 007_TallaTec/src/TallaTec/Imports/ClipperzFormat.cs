/*
 * Imports a JSON export, read as text, into an XDatabase. The plain classes below mirror the JSON
 * so Json.NET can map it by property name. Convert reads the whole stream, and AddCards
 * deserializes a list of cards. AddCard then builds one XCard per entry from its label, notes and
 * the fields of its current version. Field types come from the hidden flag and a type-code table,
 * with name-based guessing for text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    /// <summary>
    /// Property names are lowercase to match the JSON keys exactly, which is what lets the
    /// deserializer fill them.
    /// </summary>
    public class ClipperzField
    {
        public string label { get; set; }
        public string value { get; set; }
        public string type { get; set; }
        public bool hidden { get; set; }
    }

    public class ClipperzCurrentVersion
    {
        /// <summary>
        /// Only the dictionary's values become card fields; its keys are ignored.
        /// </summary>
        public Dictionary<string, ClipperzField> fields { get; set; }
        public string reference { get; set; }
    }

    /// <summary>
    /// Declares no members, so nothing under this key is read.
    /// </summary>
    public class ClipperzDirectLogins
    {
    }

    public class ClipperzData
    {
        public string currentVersionKey { get; set; }
        public ClipperzDirectLogins directLogins { get; set; }
        public string notes { get; set; }
    }

    public class ClipperzCard
    {
        public string label { get; set; }
        public ClipperzData data { get; set; }
        public ClipperzCurrentVersion currentVersion { get; set; }
    }

    public class ClipperzFormat : ImportFormat
    {
        private const string NAME = "Clipperz";
        private const string DEFAULT_EXT = null;

        private static readonly string EXPORT_INSTRUCTION =
            "- Log into your Clipperz account in a browser\r\n" +
            "- Click 'data' in the menu (the top-right corner)\r\n" +
            "- Click 'Export' in the menu on the left\r\n" +
            "- Click 'Export to JSON'\r\n" +
            "- A new tab will appear with the exported data\r\n" +
            "- Highlight all the data (Ctrl+A) and copy to the clipboard (Ctrl+C) \r\n" +
            "- Create a new Text Document and paste the data (Ctrl+V) \r\n" +
            "- Save the resulting TXT file";

        /// <summary>
        /// Maps the export's type codes to field types; ADDR has no dedicated type and becomes
        /// text, which then goes through name guessing.
        /// </summary>
        private static readonly Dictionary<string, string> TYPES = new Dictionary<string, string>
        {
            { "TXT", "text" },
            { "URL", "website" },
            { "PWD", "password" },
            { "DATE", "date" },
            { "ADDR", "text" }
        };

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

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            // Reads with Encoding.Default rather than the UTF-8 used by the CSV and other JSON
            // importers here.
            var sr = new StreamReader(stream, Encoding.Default);
            var text = sr.ReadToEnd();
            sr.Close();
            AddCards(database, text);
        }

        private void AddCards(XDatabase database, string data)
        {
            D.Func();
            // A single try covers the whole list, so invalid JSON or one failing card stops the
            // import at that point. Cards already handed to AddToDatabase are not undone here.
            try
            {
                var cards = JsonConvert.DeserializeObject<List<ClipperzCard>>(data);
                foreach (var card in cards)
                {
                    AddCard(database, card);
                }
            }
            catch (Exception ex)
            {
                D.Error(ex);
            }
        }

        private void AddCard(XDatabase database, ClipperzCard czCard)
        {
            D.Func();
            // Null entries in the array are skipped.
            if (czCard != null)
            {
                // Every card from this format gets the dark green color; the title comes from the
                // entry's label.
                var card = new XCard.Builder().SetTitle(czCard.label).SetColor("dark_green").ResetUseWebsiteIcon();

                if (czCard.data != null)
                {
                    card.SetNotes(GetNotesText(czCard.data.notes));
                }

                if (czCard.currentVersion != null && czCard.currentVersion.fields != null)
                {
                    foreach (var field in czCard.currentVersion.fields.Values)
                    {
                        card.AddField(field.label, field.value, GetFieldType(field));
                    }
                }

                AddToDatabase(database, card.Build());
            }
        }

        /// <summary>
        /// Turns literal backslash escapes left in the notes into real line breaks. For example,
        /// "a" followed by a literal backslash-n and "b" becomes two lines. Empty or null notes
        /// give null.
        /// </summary>
        private static string GetNotesText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // Replace escaped line breaks with real ones
                return text.Replace("\\r\\n", "\r\n").Replace("\\r", "\r").Replace("\\n", "\n");
            }

            return null;
        }

        /// <summary>
        /// Hidden fields are always passwords. Otherwise the code is looked up in TYPES, and any
        /// text result, including an unknown or missing code, is refined by GuessFieldType on the
        /// label. Example: code "URL" gives "website"; code "ADDR" with label "Email" gives
        /// whatever GuessFieldType returns for "Email".
        /// </summary>
        private static string GetFieldType(ClipperzField czField)
        {
            if (czField.hidden)
            {
                return "password";
            }

            string type;
            if (czField.type == null || !TYPES.TryGetValue(czField.type, out type))
            {
                type = "text";
            }

            if (type == "text")
            {
                return ImportFormat.GuessFieldType(czField.label);
            }

            return type;
        }
    }
}
