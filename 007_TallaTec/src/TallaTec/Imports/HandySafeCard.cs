/*
 * Maps one exported card element for XmlSerializer: name and icon attributes, repeated Field
 * children, and a Note child element.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class HandySafeCard
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("icon")]
        public int Icon { get; set; }

        [XmlElement("Field")] 
        public HandySafeField[] Fields { get; set; }

        public string Note { get; set; }
    }
}
