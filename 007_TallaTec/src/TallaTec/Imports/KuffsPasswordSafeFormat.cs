/*
 * Converts a Kuffs Password Safe XML export into labels and cards in an XDatabase. Convert
 * deserializes the whole document and then makes separate passes over the item and template
 * arrays: folders (type 0) become labels, cards (type 100) become builders, and detail items
 * become fields on the builder that is their parent. The passes share three dictionaries keyed by
 * Kuffs IDs, so folders must be processed before cards and cards before details. Cards are built
 * and stored only after every detail has been attached.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public class KuffsPasswordSafeFormat : ImportFormat
    {

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            Log.Func();
            // These dictionaries are instance state, so folder IDs, colours and pending builders
            // from one Convert call stay in place for the next call on the same instance until
            // Reset clears them.
            _labelIds.Clear();
            _colors.Clear();
            _cardBuilders.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            Log.Func();

            var serializer = new XmlSerializer(typeof(KuffsRoot));
            // The serializer reads the rewritten text from GetTextReader rather than the raw
            // stream, so the root element name no longer carries the exporting version.
            var root = (KuffsRoot)serializer.Deserialize(GetTextReader(stream));

            if (root.Items != null)
            {
                // Folders come first so that AddCards can find each card's parent label in
                // _labelIds, and cards come before details so that AddDetails can find their
                // builders.
                AddFolders(database, root.Items);
                AddCards(root.Items, false);
                AddDetails(root.Items);
            }
            if (root.Templates != null)
            {
                // Template cards get a fixed gray colour and the template flag. Their details can
                // also attach to any builder already made from the items array, because the lookup
                // is by parent ID alone.
                AddCards(root.Templates, true);
                AddDetails(root.Templates);
            }
            
            // Builders are only turned into cards here, once both detail passes have added their
            // fields.
            foreach (var builder in _cardBuilders.Values)
            {
                AddToDatabase(database, builder.Build());
            }
        }

        private static TextReader GetTextReader(Stream stream)
        {
            string text = null;
            using (var r = new StreamReader(stream, Encoding.UTF8))
            {
                text = r.ReadToEnd();
            }
            // Strips digits and dots that directly follow the opening or closing KuffsPasswordSafe
            // tag name. For example, "<KuffsPasswordSafe2.1>" becomes "<KuffsPasswordSafe>", and
            // the closing tag is rewritten the same way.
            return new StringReader(Regex.Replace(text, @"(\</?KuffsPasswordSafe)([0-9\.]*)(\>)", "$1$3"));
        }

        private void AddFolders(XDatabase database, KuffsItem[] kItems)
        {
            Log.Func();
            foreach (var kItem in kItems)
            {
                // A folder ID already present in _labelIds is skipped, so a repeated folder yields
                // one label.
                if (kItem.Type == 0 && !_labelIds.ContainsKey(kItem.ID))
                {
                    var label = new XLabel.Builder().SetName(kItem.Name).Build();
                    var labelId = AddToDatabase(database, label);
                    _labelIds.Add(kItem.ID, labelId);
                }
            }
        }

        private void AddCards(KuffsItem[] kItems, bool isTemplates)
        {
            Log.Func();
            foreach (var kItem in kItems)
            {
                // The first card with a given ID wins, and later items with that ID are ignored.
                // This also applies to a template that reuses an item's ID.
                if (kItem.Type == 100 && !_cardBuilders.ContainsKey(kItem.ID))
                {
                    var builder = new XCard.Builder()
                        .SetTitle(kItem.Name)
                        .SetSymbol(GetCardSymbol(kItem.ImageID, SYMBOLS))
                        .SetColor(isTemplates ? "gray" : GetColor(kItem.ParentID))
                        .ResetUseWebsiteIcon()
                        .SetIsTemplate(isTemplates)
                        ;
                    // A label is added only when the parent is a folder seen in AddFolders. Cards
                    // with any other parent get a colour but no label.
                    if (_labelIds.ContainsKey(kItem.ParentID))
                    {
                        builder.AddLabel(_labelIds[kItem.ParentID]);
                    }
                    _cardBuilders.Add(kItem.ID, builder);
                }
            }
        }

        private void AddDetails(KuffsItem[] kItems)
        {
            Log.Func();
            foreach (var kItem in kItems)
            {
                // A detail whose parent ID has no card builder is dropped without a log entry.
                if (KuffsItem.IsDetailType(kItem.Type) && _cardBuilders.ContainsKey(kItem.ParentID))
                {
                    _cardBuilders[kItem.ParentID].AddField(
                        kItem.Name, 
                        GetFieldValue(kItem.Value, kItem.Type),
                        GetFieldType(kItem.Name, kItem.Type)
                    );
                }
            }
        }

        // One colour per folder, the same for every card in it.
        private string GetColor(int parentId)
        {
            // The first card seen under a parent takes the next colour from the base class, and
            // later cards under the same parent reuse it.
            if (!_colors.ContainsKey(parentId))
            {
                _colors.Add(parentId, GetNextColor());
            }
            return _colors[parentId];
        }

        // https://stackoverflow.com/a/19275742
        private static DateTime ToDateTime(string value)
        {
            long d;
            if (long.TryParse(value, out d)) {
                // The value is read as milliseconds after 1 January 1970, so 86400000 gives one
                // day later. A non-numeric value falls back to the current local time.
                return new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(d);
            }
            return DateTime.Now;
        }

        private static string GetFieldValue(string value, int kType)
        {
            // Type 4 is formatted as a short date in the current culture, and type 8 as a
            // two-digit month and year. Type 10 is typed as a date in GetFieldType but its value
            // passes through unchanged.
            if (kType == 4)
            {
                return ToDateTime(value).ToString("d");
            }
            if (kType == 8)
            {
                return ToDateTime(value).ToString("MM/yy");
            }
            return value;
        }

        private static string GetFieldType(string name, int kType)
        {
            // Kuffs detail types map to fixed field types here. Any type not listed falls back to
            // a guess made from the field name.
            switch (kType)
            {
                case 2:
                    return "number";
                case 4:
                case 8:
                case 10:
                    return "date";
                case 3:
                    return "phone";
                case 5:
                    return "email";
                case 6:
                    return "website";
                default:
                    // PASSWORD_TYPE = 1; TEXT_TYPE = 7
                    return GuessFieldType(name);
            }
        }

        private const string NAME = "Kuffs Password Safe";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = "- Start Kuffs Password Safe for Windows on your computer (get if from www.kuffs.co.uk)\r\n- Enter your password and log in\r\n- Select 'Export' in the drop-down menu\r\n- Choose XML format\r\n- Save the resulting XML file";

        /// <summary>
        /// Maps Kuffs folder IDs to the label IDs returned by AddToDatabase.
        /// </summary>
        private readonly Dictionary<int, int> _labelIds = new Dictionary<int, int>();
        /// <summary>
        /// Maps a card's parent ID to its colour name.
        /// </summary>
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();
        /// <summary>
        /// Maps Kuffs card IDs to builders that stay open until the end of Convert so detail items
        /// can add fields to them.
        /// </summary>
        private readonly Dictionary<int, XCard.Builder> _cardBuilders = new Dictionary<int, XCard.Builder>();

        /// <summary>
        /// Positions in this array are looked up by a card's ImageID through the base class's
        /// GetCardSymbol.
        /// </summary>
        private static readonly string[] SYMBOLS =
        {
            "", "", "mastercard", "visa", "credit_card", "",
            "f", "f", "g",
            "web_site", "web_site", "web_site", "t", "web_site", "blog", "community", "email", "",
            "", "", "", "", "computer", "lock", "computer", "", "computer", "web_site", "network", "", "", "",
            "windows", "", "user", "", "", "", "lock", "key", "user", "wifi", "windows", "gaming",
            "gaming", "money", "smartphone", "phone", "", "", "", "", "", "web_site", "web_site",
            "web_site", "web_site", "", "", "", "", "piggy_bank", "bank",
            "bank", "phone", "web_site", "g", "box", "car", "car", "user",
            "health_insurance", "", "", "health_insurance", "health_insurance", "user", "airplane", "", "", "suitcase",
            "money", "computer", "house", "", "cd", "gaiming", "gaiming", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "network", "network",
            "network", "web_site", "blog", "y", "", "", "amazon", "wifi",
            "cd", "cd", "s", "user", "user"
        };
    }
}
