using TallaTec.Database.Xml;
using TallaTec.Support;
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    [XmlRoot("FileZilla3")]
    public sealed class FileZillaRoot
    {
        public FileZillaFolder Servers { get; set; }
    }

    public sealed class FileZillaFolder
    {
        [XmlElement("Folder")]
        public FileZillaFolder[] Folders { get; set; }

        [XmlElement("Server")]
        public FileZillaServer[] Servers { get; set; }
    }
}
