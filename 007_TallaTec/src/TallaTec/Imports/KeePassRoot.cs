/*
 * Root element mapping; its Group children are the importer's top-level groups.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class KeePassRoot
    {
        [XmlElement("Group")] 
        public KeePassGroup[] Groups { get; set; }
    }
}
