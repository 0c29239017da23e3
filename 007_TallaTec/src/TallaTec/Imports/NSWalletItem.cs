using System.Xml.Serialization;

namespace TallaTec.Imports
{
    /// <summary>An item of an NSWallet XML export: a folder, or a card with its fields.</summary>
    public sealed class NSWalletItem
    {
        [XmlElement("item_id")]
        public string ItemId { get; set; }

        [XmlElement("parent_id")]
        public string ParentId { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("folder")]
        public bool IsFolder { get; set; }

        [XmlElement("field")]
        public NSWalletField[] Fields { get; set; }
    }

    public sealed class NSWalletField
    {
        [XmlElement("label")]
        public string Label { get; set; }

        [XmlElement("value")]
        public string Value { get; set; }

        /// <summary>A four-letter code: PASS, USER, LINK, MAIL, DATE...</summary>
        [XmlElement("type")]
        public string Type { get; set; }
    }
}
