/*
 * Deserializes an unencrypted LockCrypt XML export into the model classes declared here and turns
 * each account into one card. Groups form a tree through parent ids; an account's labels are
 * gathered by walking from its parent group up to the top, and each label is created once per
 * title with its own color. Before parsing, double-escaped character references in the text are
 * unescaped. Each field keeps its title and takes a type from its numeric meta attribute, falling
 * back to a guess from the title.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

#endregion

namespace TallaTec.Imports
{
    /// <summary>
    /// Root &lt;lockcrypt&gt; element; either the accounts or the groups element may be absent,
    /// leaving that property null, and both cases are handled when converting.
    /// </summary>
    [XmlRoot("lockcrypt")]
    public sealed class LockCryptRoot
    {
        [XmlElement("accounts")]
        public LockCryptAccounts Accounts { get; set; }

        [XmlElement("groups")]
        public LockCryptGroups Groups { get; set; }
    }

    public sealed class LockCryptGroups
    {
        [XmlElement("group")]
        public LockCryptGroup[] Items { get; set; }
    }

    /// <summary>
    /// A group's id attribute and parentid element link groups into a tree; an empty or missing
    /// parentid marks a top-level group, where the label walk stops.
    /// </summary>
    public sealed class LockCryptGroup
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("parentid")]
        public string ParentId { get; set; }
    }

    public sealed class LockCryptAccounts
    {
        [XmlElement("account")]
        public LockCryptAccount[] Items { get; set; }
    }

    public sealed class LockCryptAccount
    {
        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("icon")]
        public string Icon { get; set; }

        [XmlElement("parentid")]
        public string ParentId { get; set; }

        [XmlElement("fields")]
        public LockCryptFields Fields { get; set; }

        [XmlElement("notes")]
        public string Notes { get; set; }
    }

    public sealed class LockCryptFields
    {
        [XmlElement("field")]
        public LockCryptField[] Items { get; set; }
    }

    /// <summary>
    /// The meta attribute holds the field's numeric type; only the values named by these constants
    /// get a fixed type, and any other value, such as 3, falls back to a guess from the title.
    /// </summary>
    public sealed class LockCryptField
    {
        public const int TextType = 0;

        public const int PasswordType = 1;

        public const int WebsiteType = 2;

        public const int PhoneType = 4;

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlAttribute("meta")]
        public int Type { get; set; }

        [XmlElement("value")]
        public string Value { get; set; }
    }

    public class LockCryptFormat : ImportFormat
    {
        private const string NAME = "LockCrypt";

        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION =
            "- Start LockCrypt app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Save As...' > 'XML File' in the menu\r\n" +
            "- Set 'Encryption Algorithm' to 'None'\r\n" +
            "- Select a file name\r\n" +
            "- Save the resulting XML file";

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        /// <summary>
        /// Keyed by label id rather than by name, because AddCard only has the ids when it picks
        /// the card color.
        /// </summary>
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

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
            var serializer = new XmlSerializer(typeof (LockCryptRoot));
            var root =
                (LockCryptRoot)serializer.Deserialize(GetTextReader(stream));
            // A file with no accounts imports nothing; groups may still be null here and are
            // checked in AddCard.
            if (root.Accounts != null && root.Accounts.Items != null)
            {
                foreach (var account in root.Accounts.Items)
                {
                    AddCard(database, account, root.Groups);
                }
            }
        }

        private static TextReader GetTextReader(Stream stream)
        {
            string result = null;
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            {
                result = sr.ReadToEnd();
            }
            // Turns a double-escaped reference such as "&amp;#233;" into "&#233;", which the XML
            // reader then decodes to the character itself instead of leaving the literal text.
            return new StringReader(result.Replace("&amp;#", "&#"));
        }

        private void AddCard(XDatabase database, LockCryptAccount lcAccount, LockCryptGroups lcGroups)
        {
            D.Func();
            if (lcAccount != null)
            {
                var builder = new XCard.Builder();
                builder.SetTitle(lcAccount.Title)
                    .SetNotes(lcAccount.Notes);
                // Null field entries are skipped one by one, so a single empty element does not
                // stop the rest of the account's fields.
                if (lcAccount.Fields != null && lcAccount.Fields.Items != null)
                {
                    foreach (var item in lcAccount.Fields.Items)
                    {
                        if (item != null)
                        {
                            builder.AddField(item.Title, item.Value, GetFieldType(item.Title, item.Type));
                        }
                    }
                }
                // Without a groups list no labels are attached and the card keeps the builder's
                // default color.
                if (lcGroups != null && lcGroups.Items != null)
                {
                    var labelIds = new List<int>();
                    PopulateCardLabels(database, labelIds, lcAccount.ParentId, lcGroups);
                    if (labelIds.Count != 0)
                    {
                        // The first id collected is the account's direct parent group, so that
                        // group's color becomes the card's color.
                        builder.SetLabels(labelIds).SetColor(_colors[labelIds[0]]);
                    }
                }
                builder.ResetUseWebsiteIcon();
                AddToDatabase(database, builder.Build());
            }
        }

        private void PopulateCardLabels(XDatabase database, List<int> labelIds, string parentId, LockCryptGroups lcGroups)
        {
            if (string.IsNullOrEmpty(parentId))
            {
                return;
            }
            // Array.Find returns the first group with a matching id; an id matching no group ends
            // the walk there.
            var groupParent = Array.Find(lcGroups.Items, g => g.Id == parentId);
            if (groupParent != null)
            {
                // Recursion example: an account with parent "3", group 3 titled "Mail" with parent
                // "1", and group 1 titled "Web" with no parent gives labels Mail then Web.
                var labelId = AddLabel(database, groupParent.Title);
                // A group with an empty title yields 0 and adds no label, but the walk still
                // continues to its parent.
                if (labelId != 0)
                {
                    labelIds.Add(labelId);
                }
                PopulateCardLabels(database, labelIds, groupParent.ParentId, lcGroups);
            }
        }

        private static string GetFieldType(string name, int lcType)
        {
            switch (lcType)
            {
                case LockCryptField.PhoneType:
                    return "phone";
                case LockCryptField.WebsiteType:
                    return "website";
                case LockCryptField.PasswordType:
                    return "password";
                default:
                    return GuessFieldType(name);
            }
        }

        /// <summary>
        /// Returns 0 for a null or empty name without creating a label; callers treat 0 as "no
        /// label".
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();
            if (!string.IsNullOrEmpty(labelName))
            {
                int labelId;
                if (!_labelIds.ContainsKey(labelName))
                {
                    var item = new XLabel.Builder().SetName(labelName)
                        .Build();
                    labelId = AddToDatabase(database, item);
                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelId, GetNextColor());
                }
                else
                {
                    labelId = _labelIds[labelName];
                }
                return labelId;
            }
            return 0;
        }
    }
}
