/*
 * Holds one record of an XML password export for XmlSerializer. The id comes from an attribute,
 * the rest from child elements, and Type tells a card from a note.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class PasswordAgentEntry
    {
        /// <summary>
        /// The values of Type for a card record and a note record.
        /// </summary>
        public const int CARD_TYPE = 0;
        public const int NOTE_TYPE = 1;

        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("type")]
        public int Type { get; set; }

        [XmlElement("account")]
        public string Account { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }

        [XmlElement("link")]
        public string Link { get; set; }

        [XmlElement("note")]
        public string Note { get; set; }
    }
}
