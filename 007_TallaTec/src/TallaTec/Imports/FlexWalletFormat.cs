/*
 * Reads an XML wallet export with XmlSerializer into a tree of categories, cards and fields, then
 * turns it into labels and cards. The model classes accept element and attribute names in both
 * capitalised and lowercase form, and each public getter prefers the capitalised one. Convert
 * starts AddFolder at the root category, which recurses depth-first. Every category below the root
 * becomes a label, and each card receives the labels of all categories on its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    /// <summary>
    /// Base of all wallet nodes. The display text comes from the Description attribute or, when
    /// that attribute is absent, from the name attribute.
    /// </summary>
    public class FlexWalletItem
    {
        [XmlAttribute("Description")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string _Description { get; set; }

        [XmlAttribute("name")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string _name { get; set; }

        public string Description => _Description ?? _name;
    }

    /// <summary>
    /// Maps the document's root element. The same type is used for nested categories, whose child
    /// categories and cards may appear in either letter case.
    /// </summary>
    [XmlRoot("FlexWallet")]
    public sealed class FlexWalletCategory : FlexWalletItem
    {
        [XmlElement("Category")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public FlexWalletCategory[] _Categories { get; set; }

        [XmlElement("category")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public FlexWalletCategory[] _categories { get; set; }

        public FlexWalletCategory[] Categories => _Categories ?? _categories;

        [XmlElement("Card")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public FlexWalletCard[] _Cards { get; set; }
        
        [XmlElement("card")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public FlexWalletCard[] _cards { get; set; }

        public FlexWalletCard[] Cards => _Cards ?? _cards;
    }

    public sealed class FlexWalletCard : FlexWalletItem
    {
        [XmlElement("Field")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public FlexWalletField[] _Fields { get; set; }

        [XmlElement("field")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public FlexWalletField[] _fields { get; set; }

        public FlexWalletField[] Fields => _Fields ?? _fields;

        [XmlElement("Notes")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string _Notes { get; set; }

        [XmlElement("notes")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string _notes { get; set; }

        public string Notes => _Notes ?? _notes;
    }

    public sealed class FlexWalletField : FlexWalletItem
    {
        /// <summary>
        /// XmlText binds the field element's inner text, while the field's name comes from the
        /// inherited attributes.
        /// </summary>
        [XmlText]
        // ReSharper disable once UnassignedGetOnlyAutoProperty
        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Global
        // ReSharper disable once PropertyCanBeMadeInitOnly.Global
        public string Value { get; set; }
    }

    public class FlexWalletFormat : ImportFormat
    {
        private const string NAME = "FlexWallet";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = "- Start FlexWallet app\r\n" +
            "- Select 'Tools' > 'Export Data' in the menu\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select a wallet to export and choose XML format\r\n" +
            "- Save the resulting XML file";

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            var serializer = new XmlSerializer(typeof(FlexWalletCategory));
            FlexWalletCategory rootCategory = (FlexWalletCategory)serializer.Deserialize(stream);

            // Starts empty because the root category gets no label of its own.
            var labelIds = new List<int>();
            AddFolder(database, rootCategory, true, labelIds);
        }

        private void AddFolder(XDatabase database, FlexWalletCategory fwCategory, bool isRoot, List<int> labelIds)
        {
            D.Func();

            if (fwCategory != null)
            {
                // The root only groups its children, so it gets no label. Every deeper category
                // adds its label to the path list.
                if (!isRoot)
                {
                    XLabel label = new XLabel.Builder()
                        .SetName(fwCategory.Description)
                        .Build();

                    var labelId = AddToDatabase(database, label);
                    labelIds.Add(labelId);
                }

                if (fwCategory.Categories != null)
                {
                    foreach (FlexWalletCategory childCategory in fwCategory.Categories)
                    {
                        // Each child gets a copy of the list, so labels added inside one branch do
                        // not leak into its siblings or into this category's own cards. For
                        // example, root > Work > Mail gives cards in Mail the labels Work and
                        // Mail, while cards directly in Work get only Work.
                        AddFolder(database, childCategory, false, new List<int>(labelIds));
                    }
                }

                if (fwCategory.Cards != null)
                {
                    // One color per category, drawn only when the category has cards and shared by
                    // all of them. Child categories are handled first, so they draw their colors
                    // earlier.
                    var color = GetNextColor();
                    foreach (FlexWalletCard fwCard in fwCategory.Cards)
                    {
                        AddCard(database, fwCard, color, labelIds);
                    }
                }
            }
        }

        private void AddCard(XDatabase database, FlexWalletCard fwCard, string color, List<int> labelIds)
        {
            D.Func();

            if (fwCard != null)
            {
                var builder = new XCard.Builder()
                    .SetTitle(fwCard.Description)
                    .SetNotes(fwCard.Notes)
                    .SetColor(color)
                    .ResetUseWebsiteIcon();

                // Null field entries are skipped, and each field's type is guessed from its
                // description text.
                if (fwCard.Fields != null)
                {
                    foreach (FlexWalletField fwField in fwCard.Fields)
                    {
                        if (fwField != null)
                        {
                            builder.AddField(fwField.Description, fwField.Value, ImportFormat.GuessFieldType(fwField.Description));
                        }
                    }
                }

                builder.SetLabels(labelIds);

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
