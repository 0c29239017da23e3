/*
 * Maps a SafeWallet 2.x export for XmlSerializer. The root element is itself a folder, folders
 * nest through Folder elements, and each folder holds Card elements. Each card's Property elements
 * carry caption and type as attributes.
 */
using System;
using System.Xml.Serialization;

using Newtonsoft.Json;

namespace TallaTec.Imports
{
  [XmlRoot("SafeWallet")]
  public sealed class SafeWallet2Folder
  {
    [XmlAttribute("Caption")]
    public string Caption { get; set; }

    [XmlAttribute("Icon")]
    public int Icon { get; set; }

    [XmlElement("Folder")]
    public SafeWallet2Folder[] Folders { get; set; }

    [XmlElement("Card")]
    public SafeWallet2Card[] Cards { get; set; }
  }

  public sealed class SafeWallet2Card
  {
    [XmlAttribute("Caption")]
    public string Caption { get; set; }

    [XmlAttribute("Icon")]
    public int Icon { get; set; }

    [XmlAttribute("Favorite")]
    public bool IsFavorite { get; set; }

    [XmlElement("Property")]
    public SafeWallet2Property[] Properties { get; set; }
  }

  public sealed class SafeWallet2Property
  {
    [XmlAttribute("Caption")]
    public string Caption { get; set; }

    [XmlAttribute("Type")]
    public string Type { get; set; }

    /// <summary>
    /// The property's value is the element's text content, not an attribute.
    /// </summary>
    [XmlText]
    public string Value { get; set; }
  }

}
