/*
 * XML mapping of one group: its identity, name, notes, icon and times, plus nested Group and Entry
 * children that the importer walks recursively.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class KeePassGroup
    {
        public string UUID { get; set; }
        
        public string Name { get; set; }
        
        public string Notes { get; set; }
        
        public int IconID { get; set; }
        
        public KeePassTimes Times { get; set; }
        
        [XmlElement("Group")] 
        public KeePassGroup[] Groups { get; set; }

        [XmlElement("Entry")] 
        public KeePassEntry[] Entries { get; set; }
    }
}
