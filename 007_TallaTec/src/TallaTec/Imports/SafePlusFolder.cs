using System.Xml.Serialization;

namespace TallaTec.Imports
{
    /// <summary>A folder of a Safe+ XML export; the root element is the top folder.</summary>
    [XmlRoot("folder")]
    public sealed class SafePlusFolder
    {
        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlElement("folder")]
        public SafePlusFolder[] Folders { get; set; }

        [XmlElement("card")]
        public SafePlusCard[] Cards { get; set; }
    }

    public sealed class SafePlusCard
    {
        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlElement("field")]
        public SafePlusField[] Fields { get; set; }
    }

    public sealed class SafePlusField
    {
        [XmlAttribute("title")]
        public string Title { get; set; }

        /// <summary>"text", "numeric", or "datetime" (milliseconds since 1970).</summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("hidden")]
        public bool IsHidden { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
