/*
 * Describes the shape of an XML export for XmlSerializer: a root element holds a Database element
 * whose Groups, Accounts and Logins containers repeat Group, Account or Login children. Each
 * Account may also carry its own Login children under LoginLinks. The classes only hold data that
 * the serializer fills, so the element and attribute names given here must match the input
 * exactly, and dates stay as unparsed strings for later code to interpret.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    /// <summary>
    /// XmlSerializer needs public types with parameterless constructors and public settable
    /// properties, which these sealed classes with auto-properties meet; a property without an
    /// attribute maps to a child element of the same name.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("root")]
    public sealed class StickyRoot
    {
        /// <summary>
        /// Stays null when the input has no Database element, so readers must check before walking
        /// down.
        /// </summary>
        public StickyDatabase Database { get; set; }
    }

    public sealed class StickyDatabase
    {
        public StickyGroups Groups { get; set; }
        public StickyAccounts Accounts { get; set; }
        public StickyLogins Logins { get; set; }
    }

    public sealed class StickyGroups
    {
        /// <summary>
        /// XmlElement on the array makes each Group child a direct entry, with no extra wrapper
        /// element around them.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Group")]
        public StickyGroup[] Groups { get; set; }
    }

    public sealed class StickyAccounts
    {
        [System.Xml.Serialization.XmlElement("Account")]
        public StickyAccount[] Accounts { get; set; }
    }

    public sealed class StickyLogins
    {
        [System.Xml.Serialization.XmlElement("Login")]
        public StickyLogin[] Logins { get; set; }
    }

    public sealed class StickyGroup
    {
        [System.Xml.Serialization.XmlAttribute("CreatedDate")]
        public string CreatedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute("ModifiedDate")]
        public string ModifiedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// An absent int attribute leaves 0; a value that is not an integer makes deserialization
        /// fail rather than skip the entry.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ID")]
        public int ID { get; set; }

        [System.Xml.Serialization.XmlAttribute("ParentID")]
        public int ParentID { get; set; }

        [System.Xml.Serialization.XmlAttribute("IconIndex")]
        public int IconIndex { get; set; }
    }

    public sealed class StickyAccount
    {
        [System.Xml.Serialization.XmlAttribute("CreatedDate")]
        public string CreatedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute("ModifiedDate")]
        public string ModifiedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute("ID")]
        public int ID { get; set; }

        [System.Xml.Serialization.XmlAttribute("ParentID")]
        public int ParentID { get; set; }

        [System.Xml.Serialization.XmlAttribute("Link")]
        public string Link { get; set; }

        [System.Xml.Serialization.XmlAttribute("Comments")]
        public string Comments { get; set; }

        /// <summary>
        /// With no attribute this reads a LoginLinks child of Account; the Login elements inside it
        /// map to StickyLoginLink rather than StickyLogin, because element names are matched per
        /// container.
        /// </summary>
        public StickyLoginLinks LoginLinks { get; set; }
    }

    public sealed class StickyLoginLinks
    {
        [System.Xml.Serialization.XmlElement("Login")]
        public StickyLoginLink[] LoginLinks { get; set; }
    }

    public sealed class StickyLoginLink
    {
        [System.Xml.Serialization.XmlAttribute("CreatedDate")]
        public string CreatedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute("ModifiedDate")]
        public string ModifiedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute("ID")]
        public int ID { get; set; }

        [System.Xml.Serialization.XmlAttribute("ParentID")]
        public int ParentID { get; set; }

        [System.Xml.Serialization.XmlAttribute("SourceLoginID")]
        public int SourceLoginID { get; set; }
    }

    public sealed class StickyLogin
    {
        [System.Xml.Serialization.XmlAttribute("CreatedDate")]
        public string CreatedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute("ModifiedDate")]
        public string ModifiedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute("ID")]
        public int ID { get; set; }

        [System.Xml.Serialization.XmlAttribute("ParentID")]
        public int ParentID { get; set; }

        /// <summary>
        /// Read as the raw attribute text, with no conversion applied here.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Password")]
        public string Password { get; set; }

        /// <summary>
        /// Kept as a string like the other dates, so an empty or malformed value passes through
        /// deserialization unchecked.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ExpirationDate")]
        public string ExpirationDate { get; set; }
    }
}
