/*
 * Maps one field element of an exported card: name and numeric type attributes, with the element's
 * text as the value.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class HandySafeField
    {
        /// <summary>
        /// Any code without its own case in the converter's switch, this text code included, falls
        /// to name-based guessing.
        /// </summary>
        public const int TextType = 0;
        public const int NumberType = 1;
        public const int PhoneType = 2;
        public const int DateType = 3;
        
        public const int PasswordType = 6;

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public int Type { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
