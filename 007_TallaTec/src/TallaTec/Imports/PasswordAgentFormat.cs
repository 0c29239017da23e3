/*
 * Imports a Password Agent XML export, in which groups nest inside groups and hold items. Convert
 * deserializes the document and starts AddGroup on each top-level group. AddGroup walks the tree
 * depth-first, creating a label for each non-root group and passing the labels collected so far
 * down to child groups and to AddEntry. Each group that has items draws one color for all of them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    [XmlRoot("data")]
    public sealed class PasswordAgentData
    {
        [XmlElement("group")]
        public PasswordAgentGroup[] Groups { get; set; }
    }

    public sealed class PasswordAgentGroup
    {
        /// <summary>
        /// A top-level group with this exact title creates no label, so its items and direct
        /// subgroups start without one.
        /// </summary>
        public const string ROOT_NAME = "Root";

        [XmlElement("group")]
        public PasswordAgentGroup[] Groups { get; set; }

        [XmlElement("item")]
        public PasswordAgentItem[] Items { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }
    }

    public sealed class PasswordAgentItem
    {
        public const string LOGIN_TYPE = "login";
        public const string NOTE_TYPE = "note";

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("kind")]
        public string Kind { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("userId")]
        public string UserId { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }

        [XmlElement("link")]
        public string Link { get; set; }

        [XmlElement("note")]
        public string Note { get; set; }
    }

    public class PasswordAgentFormat : ImportFormat
    {
        private const string NAME = "Password Agent 2017";
        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION =
                "- Start Password Agent 2017 app on your computer\r\n" +
                "- Enter your password and log in\r\n" +
                "- Select 'File' > 'Export...' in the menu\r\n" +
                "- Select 'XML' as output format\r\n" +
                "- Press 'Next' and save the resulting XML file";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, System.IO.Stream stream)
        {
            D.Func();

            var serializer = new XmlSerializer(typeof(PasswordAgentData));
            var root = (PasswordAgentData)serializer.Deserialize(stream);
            if (root.Groups != null)
            {
                foreach (var group in root.Groups)
                {
                    if (group != null)
                    {
                        var labelIds = new List<int>();
                        // Only top-level groups are compared with ROOT_NAME; nested groups are
                        // always labeled.
                        var isRoot = group.Title == PasswordAgentGroup.ROOT_NAME;
                        AddGroup(database, group, isRoot, labelIds);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new label for every non-root group, even when another group has the same
        /// title, then recurses into subgroups before adding this group's own items.
        /// </summary>
        private void AddGroup(XDatabase database, PasswordAgentGroup paGroup, bool isRoot, List<int> labelIds)
        {
            D.Func();

            if (paGroup != null)
            {
                if (!isRoot)
                {
                    var xLabel = new XLabel.Builder().SetName(paGroup.Title).Build();
                    var labelId = AddToDatabase(database, xLabel);

                    labelIds.Add(labelId);
                }

                if (paGroup.Groups != null)
                {
                    foreach (var group in paGroup.Groups)
                    {
                        // Each child gets a copy of the list, so labels from one branch never
                        // reach a sibling; with Root > Web > Mail, items in Mail carry the Web and
                        // Mail labels and items in Web only the Web label.
                        AddGroup(database, group, false, new List<int>(labelIds));
                    }
                }

                if (paGroup.Items != null)
                {
                    // One color per group that has items; groups without items draw none, and
                    // subgroups draw theirs before their parent does.
                    var color = GetNextColor();
                    foreach (var entry in paGroup.Items)
                    {
                        AddEntry(database, entry, color, labelIds);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one card for an item, using its group's color and the full list of ancestor
        /// labels.
        /// </summary>
        private void AddEntry(XDatabase database, PasswordAgentItem paEntry, string color, List<int> labelIds)
        {
            D.Func();

            if (paEntry != null)
            {
                var cardBuilder = new XCard.Builder()
                    .SetTitle(paEntry.Title)
                    .SetNotes(paEntry.Note)
                    .SetColor(color)
                    .ResetUseWebsiteIcon();

                cardBuilder.SetSymbol("web_site");

                // The same three fields are added for every item whatever its Kind, each with a
                // fixed type name.
                cardBuilder.AddField("User ID", paEntry.UserId, "login");
                cardBuilder.AddField("Password", paEntry.Password, "password");
                cardBuilder.AddField("Link", paEntry.Link, "website");

                cardBuilder.SetLabels(labelIds);

                AddToDatabase(database, cardBuilder.Build());
            }
        }
    }
}
