/*
 * Reading and writing the values and attributes of the database's XML elements. Text is sanitized
 * to the characters XML can hold; binary values are stored as base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace TallaTec.Database.Xml
{
    public static class XUtils
    {
        /// <summary>
        /// Drops the characters that XML 1.0 cannot hold (control characters other than tab, CR and
        /// LF, lone surrogates). Null stays null.
        /// </summary>
        public static string SanitizeText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    sb.Append(c).Append(text[++i]);
                }
                else if (XmlConvert.IsXmlChar(c))
                {
                    sb.Append(c);
                }
            }

            return sb.Length == text.Length ? text : sb.ToString();
        }

        public static byte[] GetByteArrayValue(XElement element)
        {
            var value = element.Value;
            return string.IsNullOrEmpty(value) ? null : Convert.FromBase64String(value);
        }

        public static string GetStringValue(XElement element, string defaultValue)
        {
            return element.IsEmpty ? defaultValue : element.Value;
        }

        public static int GetIntValue(XElement element, int defaultValue)
        {
            return int.TryParse(element.Value, out var value) ? value : defaultValue;
        }

        public static string GetStringAttribute(XElement element, string name, string defaultValue)
        {
            var attribute = element.Attribute(name);
            return attribute != null ? attribute.Value : defaultValue;
        }

        public static long GetLongAttribute(XElement element, string name, long defaultValue)
        {
            var attribute = element.Attribute(name);
            return attribute != null && long.TryParse(attribute.Value, out var value) ? value : defaultValue;
        }

        public static int GetIntAttribute(XElement element, string name, int defaultValue)
        {
            var attribute = element.Attribute(name);
            return attribute != null && int.TryParse(attribute.Value, out var value) ? value : defaultValue;
        }

        public static bool GetBoolAttribute(XElement element, string name, bool defaultValue)
        {
            var attribute = element.Attribute(name);
            return attribute != null ? attribute.Value == "true" : defaultValue;
        }

        public static string GetMD5Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                var sb = new StringBuilder();
                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
