/*
 * Gives XmlSerializer the shape of an AccessManager3 document: a root holding repeated Passwords
 * elements, each read into a record of plain string properties.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    [XmlRoot("AccessManager3")]
    public sealed class AccessManagerRoot
    {
        /// <summary>
        /// XmlElement on an array makes each Passwords element an item directly under the root,
        /// with no wrapping container element.
        /// </summary>
        [XmlElement("Passwords")]
        public AccessManagerPassword[] Passwords { get; set; }
    }

    public sealed class AccessManagerPassword
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public string Username { get; set; }
        public string PW { get; set; }
        public string Passphrase { get; set; }
        public string Document { get; set; }
        public string Notes { get; set; }
    }
}
