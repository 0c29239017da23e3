/*
 * Maps a folder element of an XML export for XmlSerializer. Name and id come from attributes, and
 * repeated Folder and Card child elements fill the arrays, so folders nest recursively.
 */
using System.Xml.Serialization;

#pragma warning disable 1591

namespace TallaTec.Imports {
    [XmlRoot("HandySafe")]
    public sealed class HandySafeFolder {
        public const int MY_TEMPLATES_ID = 100;

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlElement("Folder")]
        public HandySafeFolder[] Folders { get; set; }

        [XmlElement("Card")]
        public HandySafeCard[] Cards { get; set; }
    }
}
