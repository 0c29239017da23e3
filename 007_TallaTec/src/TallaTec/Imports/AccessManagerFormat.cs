/*
 * Imports an Access Manager XML export by deserialising it into an AccessManagerRoot and turning
 * each password entry into one card. The entry's Type drives three things at once: the label the
 * card is tagged with, the symbol looked up in SYMBOLS, and the card colour tied to that label.
 * Labels and colours are cached by type name in _labelIds and _colors, so all entries of the same
 * type share one label; Reset empties the caches between imports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class AccessManagerFormat : ImportFormat
    {
        private const string NAME = "Access Manager";
        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION =
            "- Start Access Manager 2 app on your computer\r\n" +
            "- Select 'Tools' > 'Export to Access Manager 3...' in the menu\r\n" +
            "- Select a location and a file name\r\n" +
            "- Save the resulting XML file";

        /// <summary>
        /// Type name to stored label id, filled by AddLabel on the first entry of each type.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Type name to the colour allocated together with its label, read back by GetCardColor.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        private readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "Computer logon", "computer" },
            { "Document access", "default" },
            { "E-mail account", "email" },
            { "Instant messaging", "blog" },
            { "PIN", "key" },
            { "Security code", "lock" },
            { "Software access", "cd" },
            { "Telephone services", "phone" },
            { "Web site logon", "web_site" },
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

            XmlSerializer xsAccesManager = new XmlSerializer(typeof(AccessManagerRoot));
            // Deserialize throws on malformed XML, and Convert has no per-entry catch, so one bad
            // document ends the whole conversion.
            AccessManagerRoot amRoot = (AccessManagerRoot)xsAccesManager.Deserialize(stream);

            // A null Passwords collection yields no cards instead of an exception.
            if (amRoot.Passwords != null)
            {
                foreach (AccessManagerPassword amPassword in amRoot.Passwords)
                {
                    AddPassword(database, amPassword);
                }
            }
        }

        private void AddPassword(XDatabase database, AccessManagerPassword amPassword)
        {
            D.Func();

            if (amPassword != null)
            {
                // Runs before the builder so that GetCardColor below finds the type's colour, even
                // for the first entry of that type.
                int labelId = AddLabel(database, amPassword.Type);
                XCard.Builder cardBuilder = new XCard.Builder()
                    .SetTitle(amPassword.Title)
                    .SetSymbol(GetCardSymbol(amPassword.Type, SYMBOLS, false))
                    .SetColor(GetCardColor(amPassword.Type))
                    .ResetUseWebsiteIcon()
                    .SetNotes(amPassword.Notes);

                // The four fixed fields are added for every entry, whatever their values.
                cardBuilder.AddField("Username", amPassword.Username, "login");
                cardBuilder.AddField("Password", amPassword.PW, "password");
                cardBuilder.AddField("Passphrase", amPassword.Passphrase, "password");
                cardBuilder.AddField("Link", amPassword.Document, "website");

                // Zero means the entry had no type, so the card gets no label and GetCardColor
                // falls back to dark_green.
                if (labelId != 0)
                {
                    cardBuilder.AddLabel(labelId);
                }

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();

            // A null or empty type never creates a label; 0 is returned as the no-label marker.
            if (!String.IsNullOrEmpty(labelName))
            {
                int labelId;

                if (!_labelIds.ContainsKey(labelName))
                {
                    XLabel label = new XLabel.Builder().SetName(labelName).Build();
                    labelId = AddToDatabase(database, label);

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

        private string GetCardColor(string labelName)
        {
            return !String.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName) ? _colors[labelName] : "dark_green";
        }
    }
}
