/*
 * Imports an XML export shaped as a tree of groups that hold password items. AddGroup walks the
 * tree depth-first from the root, which gets no label. Each nested group adds a new label and
 * passes its ancestors' labels down, so an item is tagged with every group on its path. All items
 * directly in one group share a single color.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    /// <summary>
    /// The document root is itself a group, and child groups use the same type recursively.
    /// </summary>
    [XmlRoot("Groups")]
    public sealed class PasswortTresorGroup
    {
        [XmlElement("groupname")]
        public string Name { get; set; }

        [XmlElement("Group")]
        public PasswortTresorGroup[] Groups { get; set; }

        [XmlElement("PassItem")]
        public PasswortTresorItem[] Items { get; set; }
    }

    public sealed class PasswortTresorItem
    {
        [XmlElement("itemname")]
        public string Name { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        [XmlElement("username")]
        public string UserName { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }

        [XmlElement("description")]
        public string Note { get; set; }
    }

    public class PasswortTresorFormat : ImportFormat
    {
        private const string NAME = "Passwort Tresor";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = "- Start Passwort Tresor app on your computer" + "\r\n" +
                                                  "- Enter your password and log in" + "\r\n" +
                                                  "- Select 'Datei' > 'XML Export' in the menu" + "\r\n" +
                                                  "- Save the resulting XML file";

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            Log.Func();

            var xmlRoot = new XmlSerializer(typeof(PasswortTresorGroup));
            var ptGroup = (PasswortTresorGroup)xmlRoot.Deserialize(stream);

            var labelIds = new List<int>();

            // The root group is passed with isRoot set to true, so it creates no label and its own
            // items get no labels.
            AddGroup(database, ptGroup, true, labelIds);
        }

        private void AddGroup(XDatabase database, PasswortTresorGroup ptGroup, bool isRoot, List<int> labelIds)
        {
            Log.Func();

            if (ptGroup != null)
            {
                if (!isRoot)
                {
                    // A label is created for every group occurrence, so two groups with the same
                    // name produce two separate labels.
                    var label = new XLabel.Builder().SetName(ptGroup.Name).Build();
                    var labelId = AddToDatabase(database, label);

                    labelIds.Add(labelId);
                }

                if (ptGroup.Groups != null)
                {
                    foreach (var subGroup in ptGroup.Groups)
                    {
                        // Each subgroup gets its own copy of the list, so the labels it adds do
                        // not leak to its siblings or back into this group's items.
                        AddGroup(database, subGroup, false, new List<int>(labelIds));
                    }
                }

                if (ptGroup.Items != null)
                {
                    // A color is taken only when the group has items, after all its subgroups are
                    // done, so groups without items use up no color.
                    var color = GetNextColor();
                    foreach (var item in ptGroup.Items)
                    {
                        AddItem(database, item, color, labelIds);
                    }
                }
            }
        }

        private void AddItem(XDatabase database, PasswortTresorItem ptItem, string color, List<int> labelIds)
        {
            Log.Func();

            if (ptItem != null)
            {
                var cardBuilder = new XCard.Builder().
                    SetTitle(ptItem.Name).
                    SetNotes(ptItem.Note).
                    SetColor(color).
                    ResetUseWebsiteIcon();

                cardBuilder.AddField("Url", ptItem.Url, "website");
                cardBuilder.AddField("Benutzername", ptItem.UserName, "login");
                cardBuilder.AddField("Passwort", ptItem.Password, "password");

                // Every item of a group receives the same list instance, which no longer changes
                // once the subgroups have run.
                cardBuilder.SetLabels(labelIds);
                AddToDatabase(database, cardBuilder.Build());
            }
        }
    }
}
