/*
 * Imports an exported XML document by deserializing it whole, then walking each top-level group
 * depth-first. Top-level groups and the group whose UUID matches the templates group in the
 * metadata produce no label. Every other group becomes a label carried by its own entries and by
 * those of its descendants. Each entry becomes a card: Title and Notes strings fill those card
 * properties, and every other string becomes a field typed from its key or protection flag. Only
 * entries directly in the templates group are saved as templates; ValidateEntry and ValidateString
 * are virtual hooks that let a subclass drop entries or strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    internal class KeePassFormat : ImportFormat
    {
        /// <summary>
        /// Symbol names indexed by the entry's icon number; AddEntry passes them to GetCardSymbol
        /// together with the icon.
        /// </summary>
        private static readonly string[] SYMBOLS = new string[]
        {
            "key", "web_site", "", "network", "", "blog", "", "", "web_site", "user", "", "",
            "wifi", "key", "", "", "web_site", "cd", "computer", "email", "", "", "", "", "", "", "", "",
            "", "computer", "computer", "", "", "", "", "computer", "", "bank", "windows", "", "", "", "",
            "", "", "", "", "box", "", "", "", "lock", "lock", "", "", "", "", "", "user", "", "house", "",
            "computer", "", "computer", "worldpress", "money", "", "phone"
        };

        private const string NAME = "KeePass 2.x";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = 
            "- Start KeePass 2.x app on your computer\r\n"
            + "- Enter your password and log in\r\n"
            + "- Select 'File' > 'Export...' in the menu\r\n"
            + "- Choose 'KeePass XML (2.x)' format\r\n"
            + "- Save the resulting XML file";

        public override string Name
        {
            get { return NAME;    }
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
            var serializer = new XmlSerializer(typeof(KeePassFile));
            var kpFile = (KeePassFile) serializer.Deserialize(stream);
            var labelIds = new List<int>();
            // Root, Root.Groups and Meta are read directly, so the document must contain all
            // three.
            foreach (var group in kpFile.Root.Groups)
            {
                // All top-level groups share this one list, but calls with isRoot true never add
                // to it, so it stays empty.
                AddGroup(database, group, true, labelIds, kpFile.Meta.EntryTemplatesGroup);
            }
        }

        /// <summary>
        /// On entry labelIds holds the ancestors' label ids, and this group's label is appended in
        /// place; each subgroup gets its own copy, so siblings never share labels.
        /// </summary>
        private void AddGroup(XDatabase database, KeePassGroup kpGroup, bool isRoot, List<int> labelIds, string templatesGroupUUID)
        {
            D.Func();
            if (kpGroup != null)
            {
                // A plain string comparison, so the UUID text must match exactly.
                var isTemplateGroup = kpGroup.UUID == templatesGroupUUID;
                // The templates group gets no label, but its subgroups do: entries below it are
                // labelled with the subgroup name and are not templates.
                if (!isRoot && !isTemplateGroup)
                {
                    var label = new XLabel.Builder().SetName(kpGroup.Name).Build();
                    var labelId = AddToDatabase(database, label);
                    labelIds.Add(labelId);
                }
                
                if (kpGroup.Groups != null)
                {
                    foreach (var subGroup in kpGroup.Groups)
                    {
                        AddGroup(database, subGroup, false, new List<int>(labelIds), templatesGroupUUID);
                    }
                }
                
                if (kpGroup.Entries != null)
                {
                    // One color per group that has entries, shared by all of those entries.
                    var color = GetNextColor();
                    foreach (var entry in kpGroup.Entries)
                    {
                        AddEntry(database, entry, color, labelIds, isTemplateGroup);
                    }
                }
            }
        }

        private void AddEntry(XDatabase database, KeePassEntry kpEntry, string color, List<int> labelIds, bool isTemplate)
        {
            D.Func();
            // Entries rejected by ValidateEntry are skipped; the base check rejects only null.
            if (ValidateEntry(kpEntry))
            {
                var cardBuilder = new XCard.Builder()
                    .SetIsTemplate(isTemplate)
                    .SetSymbol(GetCardSymbol(kpEntry.IconID, SYMBOLS))
                    .SetColor(color)
                    .ResetUseWebsiteIcon();
                
                if (kpEntry.Strings != null)
                {
                    foreach (var kpString in kpEntry.Strings)
                    {
                        if (ValidateString(kpString))
                        {
                            // Keys are compared case-sensitively, so 'title' would become an
                            // ordinary field.
                            if (kpString.Key == "Title")
                            {
                                cardBuilder.SetTitle(kpString.Value.Text);
                            }
                            else if (kpString.Key == "Notes")
                            {
                                cardBuilder.SetNotes(kpString.Value.Text);
                            }
                            else
                            {
                                // All other keys, including UserName, URL and Password, become
                                // fields in document order.
                                cardBuilder.AddField(kpString.Key, kpString.Value.Text, GetFieldType(kpString));
                            }    
                        }
                    }
                }

                cardBuilder.SetLabels(labelIds);

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Virtual filters; overriding them changes which entries and strings are imported without
        /// touching the walk.
        /// </summary>
        protected virtual bool ValidateEntry(KeePassEntry kpEntry)
        {
            return kpEntry != null;
        }

        protected virtual bool ValidateString(KeePassString kpString)
        {
            return kpString != null;
        }

        /// <summary>
        /// Value is read without a null check, so every string reaching here must have one. A
        /// Password key, or ProtectInMemory exactly 'True' (case-sensitive), comes before the name
        /// checks, so a custom protected key such as 'PIN' becomes a password field.
        /// </summary>
        private static string GetFieldType(KeePassString kpString)
        {
            if (kpString.Key == "Password" || kpString.Value.ProtectInMemory == "True")
            {
                return "password";
            }
            
            if (kpString.Key == "UserName")
            {
                return "login";
            }

            if (kpString.Key == "URL")
            {
                return "website";
            }

            return GuessFieldType(kpString.Key);
        }
    }
}
