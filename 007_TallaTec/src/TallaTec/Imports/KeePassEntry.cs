/*
 * XML mapping of one exported entry: its id, icon number, timestamps and the repeated String
 * key/value elements.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class KeePassEntry
    {
        public string UUID { get; set; }
        public int IconID { get; set; }
        public KeePassTimes Times { get; set; }
        
        [XmlElement("String")]
        public KeePassString[] Strings { get; set; }
    }
}
