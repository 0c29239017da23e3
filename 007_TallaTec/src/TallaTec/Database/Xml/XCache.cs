/*
 * Memoizes reads from one XElement. The first read of an attribute name goes through XUtils, and
 * the boxed result is then served from a concurrent dictionary. The element's text is kept in a
 * volatile field. Cached entries do not see later edits to the element.
 */
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace TallaTec.Database.Xml
{
    public class XCache
    {
        private XElement _element;
        /// <summary>
        /// Keyed by attribute name alone, so a name must always be read with the same getter and
        /// default. The first stored value wins, and unboxing it as another type throws
        /// InvalidCastException.
        /// </summary>
        private ConcurrentDictionary<string, object> _attributes;
        private volatile string _value;

        public XCache(XElement element)
        {
            _element = element;
            _attributes = new ConcurrentDictionary<string, object>();
        }

        public string GetStringAttribute(string name, string defaultValue = "")
        {
            // If two threads miss at once, both read the element and the later indexer write
            // replaces the earlier one; both hold the same value while the element is unchanged.
            if (!_attributes.TryGetValue(name, out var value))
            {
                value = XUtils.GetStringAttribute(_element, name, defaultValue);
                _attributes[name] = value;
            }

            return (string) value;
        }

        public long GetLongAttribute(string name, long defaultValue = 0)
        {
            if (!_attributes.TryGetValue(name, out var value))
            {
                value = XUtils.GetLongAttribute(_element, name, defaultValue);
                _attributes[name] = value;
            }

            return (long) value;
        }

        public int GetIntAttribute(string name, int defaultValue = 0)
        {
            if (!_attributes.TryGetValue(name, out var value))
            {
                value = XUtils.GetIntAttribute(_element, name, defaultValue);
                _attributes[name] = value;
            }

            return (int) value;
        }

        public bool GetBoolAttribute(string name, bool defaultValue = false)
        {
            if (!_attributes.TryGetValue(name, out var value))
            {
                value = XUtils.GetBoolAttribute(_element, name, defaultValue);
                _attributes[name] = value;
            }

            return (bool) value;
        }

        public string GetStringValue(string defaultValue = "")
        {
            // Only a null field triggers a read, so a non-null result is computed once and the
            // first caller's default fixes it.
            if (_value == null)
            {
                _value = XUtils.GetStringValue(_element, defaultValue);
            }

            return _value;
        }
    }
}
