/*
 * Timestamp and usage block of a group or entry, mapped by element name; Expires is kept as raw
 * text instead of being parsed.
 */
using System;
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class KeePassTimes
    {
        public DateTime LastModificationTime { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime ExpiryTime { get; set; }
        public string Expires { get; set; }
        public int UsageCount { get; set; }
        public DateTime LocationChanged { get; set; }
    }
}
