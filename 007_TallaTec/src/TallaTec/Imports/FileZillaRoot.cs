using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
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

    public sealed class FileZillaServer
    {
        public string Host { get; set; }
        public string Port { get; set; }
        public string User { get; set; }

        [XmlElement("Pass")]
        public FileZillaPass PassElement { get; set; }

        public string Comments { get; set; }
        public string LocalDir { get; set; }
        public string RemoteDir { get; set; }
        public string Name { get; set; }

        [XmlIgnore]
        public string Pass => PassElement?.Text;
    }

    /// <summary>FileZilla 3 writes the password base64-encoded, saying so in the encoding attribute.</summary>
    public sealed class FileZillaPass
    {
        [XmlAttribute("encoding")]
        public string Encoding { get; set; }

        [XmlText]
        public string Value { get; set; }

        public string Text => Encoding == "base64" && Value != null
            ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Value))
            : Value;
    }
}
