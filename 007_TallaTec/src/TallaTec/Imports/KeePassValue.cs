/*
 * Value element: its text content plus the ProtectInMemory attribute, which is compared with
 * 'True' when fields are typed.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class KeePassValue
    {
        [XmlAttribute("ProtectInMemory")]
        public string ProtectInMemory { get; set; }
        
        [XmlText]
        public string Text { get; set; }
    }
}
