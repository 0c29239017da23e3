/*
 * Defines the XmlSerializer model for a SafeWallet 3.x export: the root holds one vault folder,
 * folders nest to any depth and hold cards, logins and an optional websites group, and cards carry
 * typed arrays of fields. The export's short element tags are mapped here to descriptive property
 * names, and any element or attribute that is absent leaves its property null or at its default
 * value.
 */
#region

using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

#endregion

namespace TallaTec.Imports
{
    [XmlRoot("SafeWallet")]
    public sealed class SafeWallet3Root
    {
        [XmlElement("T37")]
        public SafeWallet3Folder Vault { get; set; }
    }

    /// <summary>
    /// Logins directly in a folder and logins inside its websites group use the same element tag at
    /// different nesting levels.
    /// </summary>
    public sealed class SafeWallet3Folder
    {
        [XmlAttribute("Caption")]
        public string Caption { get; set; }

        [XmlAttribute("Icon")]
        public int Icon { get; set; }

        [XmlElement("T3")]
        public SafeWallet3Folder[] Folders { get; set; }

        [XmlElement("T21")]
        public SafeWallet3Websites Websites { get; set; }

        [XmlElement("T4")]
        public SafeWallet3Card[] Cards { get; set; }

        [XmlElement("T22")]
        public SafeWallet3Login[] Logins { get; set; }
    }

    /// <summary>
    /// Not sealed because SafeWallet3Login derives from it; each field array is read with one fixed
    /// field type, and an array that is absent stays null and is skipped.
    /// </summary>
    public class SafeWallet3Card
    {
        [XmlAttribute("Caption")]
        public string Caption { get; set; }

        [XmlAttribute("Icon")]
        public int Icon { get; set; }

        [XmlAttribute("Favorite")]
        public bool IsFavorite { get; set; }

        [XmlElement("T257")]
        public SafeWallet3Field[] StringFields { get; set; }

        [XmlElement("T258")]
        public SafeWallet3Field[] NumericFields { get; set; }

        [XmlElement("T259")]
        public SafeWallet3Field[] DateFields { get; set; }

        [XmlElement("T260")]
        public SafeWallet3Field[] TimeFields { get; set; }

        [XmlElement("T261")]
        public SafeWallet3Field[] DateAndTimeFields { get; set; }

        [XmlElement("T262")]
        public SafeWallet3Field[] UpperCaseFields { get; set; }

        [XmlElement("T263")]
        public SafeWallet3Field[] PasswordFields { get; set; }

        [XmlElement("T264")]
        public SafeWallet3Field[] WebAddressFields { get; set; }

        [XmlElement("T265")]
        public SafeWallet3Field[] EmailFields { get; set; }

        [XmlElement("T266")]
        public SafeWallet3Field[] PhoneNumberFields { get; set; }

        [XmlElement("T267")]
        public SafeWallet3Field[] NoteFields { get; set; }
    }
}
