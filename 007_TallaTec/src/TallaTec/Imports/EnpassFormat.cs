/*
 * Imports an Enpass JSON export into the XDatabase. Convert reads the whole stream as UTF-8 text
 * and deserializes it into EnpassRoot. It then processes every folder before any item, because
 * AddFolder fills _folders with a map from each folder uuid to a label id. AddItem later uses that
 * map to attach labels and colors to cards. Each item becomes one card whose symbol comes from its
 * template type or category, and whose fields take their types from FIELD_TYPES.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class EnpassFormat : ImportFormatEx
    {
        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Clears the inherited state through base.Reset, then the uuid-to-label map, so folder
        /// uuids from one file cannot attach labels to cards of the next.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            base.Reset();
            _folders.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            var sr = new StreamReader(stream, Encoding.UTF8);
            var jsonString = sr.ReadToEnd();
            sr.Close();

            // A null result, as an empty document gives, adds nothing; missing folders or items
            // arrays are skipped independently.
            var root = JsonConvert.DeserializeObject<EnpassRoot>(jsonString);
            if (root != null)
            {
                // Folders go first because items refer to folders by uuid, and that link only
                // resolves once AddFolder has stored the uuid.
                if (root.folders != null)
                    foreach (var folder in root.folders)
                        AddFolder(database, folder);

                if (root.items != null)
                    foreach (var item in root.items)
                        AddItem(database, item);
            }
        }

        private void AddFolder(XDatabase database, EnpassFolder epFolder)
        {
            D.Func();

            // Folders lacking a title or uuid are dropped, so items pointing at them get no label
            // from them. A repeated uuid makes Dictionary.Add throw, and Convert does not catch
            // it.
            if (epFolder != null && !string.IsNullOrEmpty(epFolder.title) && !string.IsNullOrEmpty(epFolder.uuid))
            {
                var id = AddLabel(database, epFolder.title);
                _folders.Add(epFolder.uuid, id);
            }
        }

        private void AddItem(XDatabase database, EnpassItem epItem)
        {
            D.Func();

            var builder = new XCard.Builder();

            builder.SetTitle(epItem.title);
            // Only the integer 1 marks a favorite; any other value leaves the star off.
            builder.SetHasStar(epItem.favorite == 1);
            // The website icon is switched on here and switched off again below once the item is
            // placed in a known folder, so only unfiled cards keep it.
            builder.SetSymbol(GetCardSymbol(epItem)).SetUseWebsiteIcon();
            builder.SetNotes(epItem.note);

            // Entries of type "section" add no field; every other entry becomes a field whose type
            // comes from GetFieldType.
            if (epItem.fields != null)
                foreach (var epField in epItem.fields)
                    if (epField.type != "section")
                    {
                        var fieldType = GetFieldType(epField);
                        builder.AddField(epField.label, epField.value, fieldType);
                    }

            if (epItem.folders != null)
                foreach (var uuid in epItem.folders)
                    if (_folders.ContainsKey(uuid))
                    {
                        var labelId = _folders[uuid];
                        // Finds the key the inherited _labelIds map holds for this label id and
                        // passes it to GetCardColor; with no matching entry the default key is
                        // passed. With several known folders each pass adds its label and
                        // overwrites the color, so the last matching folder decides the color.
                        var color = GetCardColor(_labelIds.FirstOrDefault(pair => pair.Value == labelId).Key);

                        builder.SetColor(color).ResetUseWebsiteIcon();
                        builder.AddLabel(labelId);
                    }

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Maps the type through FIELD_TYPES, falling back to "text" for unknown types, then turns
        /// sensitive plain values into secrets. For example "ccNumber" with sensitive = 1 goes
        /// "number" to "secret", while "ccCvc" stays "pin", since only "text" and "number" are
        /// changed.
        /// </summary>
        private string GetFieldType(EnpassItemField epField)
        {
            var result = "text";
            if (FIELD_TYPES.ContainsKey(epField.type))
                result = FIELD_TYPES[epField.type];

            // ReSharper disable once ConvertIfStatementToSwitchStatement
            if (epField.sensitive == 1)
                if (result == "text" || result == "number")
                    result = "secret";

            return result;
        }

        /// <summary>
        /// Tries the specific template_type first, e.g. "finance.bankaccount" gives "bank", and
        /// only when that yields null falls back to the category, e.g. "finance" gives "money".
        /// </summary>
        private string GetCardSymbol(EnpassItem epItem)
        {
            var result = GetCardSymbol(epItem.template_type, TEMPLATE_TYPES);
            if (result == null)
                result = GetCardSymbol(epItem.category, CATEGORIES);

            return result;
        }

        /// <summary>
        /// Enpass folder uuid to created label id; filled by AddFolder, read by AddItem, emptied by
        /// Reset.
        /// </summary>
        private readonly Dictionary<string, int> _folders = new Dictionary<string, int>();

        private const string NAME = "Enpass";
        private const string DEFAULT_EXT = ".json";

        private const string EXPORT_INSTRUCTION = @"- Start Enpass app (version 6 or higher) on your computer
- Enter your password and log in
- Select 'File' > 'Export' in the menu
- Save the resulting JSON file";

        /// <summary>
        /// Enpass field type names mapped to the field types passed to AddField.
        /// </summary>
        private readonly Dictionary<string, string> FIELD_TYPES = new Dictionary<string, string>
        {
            { "text", "text" },
            { "username", "login" },
            { "password", "password" },
            { "url", "website" },
            { "date", "date" },
            { "numeric", "number" },
            { "phone", "phone" },
            { "email", "email" },
            { "totp", "one_time_password" },
            { "ccName", "text" },
            { "ccType", "text" },
            { "ccNumber", "number" },
            { "ccCvc", "pin" },
            { "ccPin", "pin" },
            { "ccExpiry", "expiry" },
            { "ccBankname", "text" },
            { "ccTxnpassword", "secret" }
        };

        /// <summary>
        /// Category symbols, used only when template_type has no entry in TEMPLATE_TYPES.
        /// </summary>
        private readonly Dictionary<string, string> CATEGORIES = new Dictionary<string, string>
        {
            { "creditcard", "credit_card" },
            { "computer", "computer" },
            { "login", "web_site" },
            { "misc", "default" },
            { "finance", "money" },
            { "license", "id" },
            { "travel", "airplane" },
            { "identity", "user" },
            { "note", "note" },
            { "password", "key" }
        };

        private readonly Dictionary<string, string> TEMPLATE_TYPES = new Dictionary<string, string>
        {
            { "creditcard.default", "credit_card" },

            { "computer.emailaccount", "at_sign" },
            { "computer.database", "server" },
            { "computer.ftp", "server" },
            { "computer.messaging", "email" },
            { "computer.internetprovider", "web_site" },
            { "computer.server", "server" },
            { "computer.hosting", "server" },
            { "computer.wifi", "wifi" },

            { "finance.bankaccount", "bank" },
            { "finance.insurance", "insurance" },
            { "finance.loan", "money" },
            { "finance.mutualfund", "piggy_bank" },
            { "finance.other", "money" },
            { "finance.stock", "money" },

            { "identity.default", "user" },

            { "license.driving", "id" },
            { "license.other", "id" },
            { "license.hunting", "id" },
            { "license.software", "cd" },

            { "login.default", "key" },

            { "misc.address", "house" },
            { "misc.cellphone", "phone" },
            { "misc.clothsize", "tshirt" },
            { "misc.combilock", "lock" },
            { "misc.contact", "user" },
            { "misc.emergencyno", "fitness" },
            { "misc.identity", "user" },
            { "misc.lens", "glasses" },
            { "misc.library", "id" },
            { "misc.membership", "id" },
            { "misc.prescription", "prescription" },
            { "misc.propertyinfo", "house" },
            { "misc.regcode", "cd" },
            { "misc.rewardprogram", "membership" },

            { "note.default", "note" },
            { "password.default", "key" },

            { "travel.flightdetails", "airplane" },
            { "travel.freqflyer", "airplane" },
            { "travel.hotelreservation", "house" },
            { "travel.other", "airplane" },
            { "travel.passport", "passport" },
            { "travel.visa", "id" }
        };

        public class EnpassRoot
        {
            public List<EnpassFolder> folders { get; set; }
            public List<EnpassItem> items { get; set; }
        }

        public class EnpassFolder
        {
            public string title;
            public string uuid;
        }

        /// <summary>
        /// favorite is compared with 1; folders lists uuids matched against the root's folder
        /// uuids.
        /// </summary>
        public class EnpassItem
        {
            public string category;
            public int favorite;
            public List<EnpassItemField> fields;
            public string note;
            public string template_type;
            public string title;
            public List<string> folders;
        }

        /// <summary>
        /// sensitive is compared with 1 in GetFieldType.
        /// </summary>
        public class EnpassItemField
        {
            public string label;
            public int sensitive;
            public string type;
            public string value;
        }
    }
}
