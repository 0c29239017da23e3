/*
 * Describes the shape XmlSerializer maps a Firefox password XML onto: a root element named xml
 * holding one entries element, whose repeated entry elements each carry one saved login entirely
 * as attributes. An attribute missing from an entry leaves the matching property null.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    [XmlRoot("xml")]
    public sealed class FirefoxRoot
    {
        [XmlElement("entries")]
        public FirefoxEntries Entries { get; set; }
    }

    public sealed class FirefoxEntries
    {
        /// <summary>
        /// Each entry child element becomes one item of this array, in document order.
        /// </summary>
        [XmlElement("entry")]
        public FirefoxEntry[] Entries { get; set; }
    }

    public sealed class FirefoxEntry
    {
        [XmlAttribute("host")]
        public string Host { get; set; }

        [XmlAttribute("user")]
        public string User { get; set; }

        [XmlAttribute("password")]
        public string Password { get; set; }

        [XmlAttribute("formSubmitURL")]
        public string FormSubmitURL { get; set; }

        [XmlAttribute("httpRealm")]
        public string HttpRealm { get; set; }

        [XmlAttribute("userFieldName")]
        public string UserFieldName { get; set; }

        [XmlAttribute("passFieldName")]
        public string PassFieldName { get; set; }
    }
}
