using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    /// <summary>A Password Depot XML export: its passwords as a tree of groups.</summary>
    [XmlRoot("passwordfile")]
    public sealed class PasswordDepotFile
    {
        [XmlElement("passwords")]
        public PasswordDepotPasswords Passwords { get; set; }
    }

    public sealed class PasswordDepotPasswords
    {
        [XmlElement("group")]
        public PasswordDepotGroup RootGroup { get; set; }
    }

    public sealed class PasswordDepotGroup
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("group")]
        public PasswordDepotGroup[] Groups { get; set; }

        [XmlElement("item")]
        public PasswordDepotItem[] Items { get; set; }
    }

    public sealed class PasswordDepotItem
    {
        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("type")]
        public int Type { get; set; }

        [XmlElement("username")]
        public string UserName { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        [XmlElement("comment")]
        public string Comment { get; set; }

        /// <summary>dd.MM.yyyy; "00.00.0000" when the password never expires.</summary>
        [XmlElement("expirydate")]
        public string ExpiryDate { get; set; }

        /// <summary>0 is high importance.</summary>
        [XmlElement("importance")]
        public int Importance { get; set; }

        [XmlElement("imageindex")]
        public int ImageIndex { get; set; }

        [XmlElement("customfields")]
        public PasswordDepotCustomFields CustomFields { get; set; }
    }

    public sealed class PasswordDepotCustomFields
    {
        [XmlElement("field")]
        public PasswordDepotField[] Fields { get; set; }
    }

    public sealed class PasswordDepotField
    {
        /// <summary>A name of the program's own fields starts with "IDS_" ("IDS_CardNumber").</summary>
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("value")]
        public string Value { get; set; }
    }

    /// <summary>Reads every element as if it had no namespace, so exports of any version's schema deserialize.</summary>
    public class NamespaceIgnorantXmlTextReader : XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(Stream stream) : base(stream)
        {
        }

        public override string NamespaceURI => "";
    }
}
