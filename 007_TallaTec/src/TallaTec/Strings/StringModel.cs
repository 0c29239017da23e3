using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace TallaTec.Strings
{
    /// <summary>
    /// The program's texts, read from its string table Resources/strings.xml (&lt;string
    /// name="key"&gt;text&lt;/string&gt;). A key the table lacks gives the key itself.
    /// </summary>
    public static class StringModel
    {
        private static readonly Lazy<Dictionary<string, string>> STRINGS = new Lazy<Dictionary<string, string>>(Load);

        public static string GetString(string key)
        {
            return key != null && STRINGS.Value.TryGetValue(key, out var text) ? text : key;
        }

        private static Dictionary<string, string> Load()
        {
            var info = Application.GetResourceStream(new Uri("Resources/strings.xml", UriKind.Relative));
            using (var stream = info.Stream)
            {
                return XDocument.Load(stream).Root.Elements("string")
                    .ToDictionary(element => (string) element.Attribute("name"), element => element.Value);
            }
        }
    }
}
