/*
 * Describes the XML shape that XmlSerializer reads. A root <database> holds groups, and each group
 * holds nested groups and entries. The lowercase property names match the child element names
 * directly.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    #region KeePassX structures

    [XmlRoot("database")]
    public sealed class KeePassXDatabase
    {
        [XmlElement("group")]
        public KeePassXGroup[] groups { get; set; }
    }

    public sealed class KeePassXGroup
    {
        public string title { get; set; }
        public int icon { get; set; }
        /// <summary>
        /// XmlElement on these arrays means repeated &lt;group&gt; or &lt;entry&gt; children sit
        /// inline, with no wrapping element.
        /// </summary>
        [XmlElement("group")]
        public KeePassXGroup[] groups { get; set; }
        [XmlElement("entry")]
        public KeePassXEntry[] entries { get; set; }
    }

    public sealed class KeePassXEntry
    {
        public string title { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string url { get; set; }
        public string comment { get; set; }
        public int icon { get; set; }
        public string expire { get; set; }
    }

    #endregion
}
