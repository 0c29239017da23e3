/*
 * Document root mapping: the group tree under Root plus the Meta block.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    [XmlRoot("KeePassFile")]
    public sealed class KeePassFile
    {
        public KeePassRoot Root { get; set; }
        public KeePassMeta Meta { get; set; }
    }
}
