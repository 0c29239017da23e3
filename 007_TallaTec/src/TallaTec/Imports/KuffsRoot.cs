/*
 * Document root mapping: repeated ITEMS and TEMPLATES elements, each deserialized into an item
 * array.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    [XmlRoot("KuffsPasswordSafe")]
    public sealed class KuffsRoot
    {
        [XmlElement("ITEMS")]
        public KuffsItem[] Items { get; set; }
        
        [XmlElement("TEMPLATES")]
        public KuffsItem[] Templates { get; set; }
    }
}
