/*
 * Memoizes reads from one XML element. Each attribute is parsed through XUtils once per name and
 * kept in a thread-safe dictionary, and the element's text is kept in a volatile field. Later
 * changes to the element are never seen through this cache.
 */
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace TallaTec.Models
{
    public class XCache
    {
        private XElement _element;
        private ConcurrentDictionary<string, object> _attributes;
        private volatile string _value;

        public XCache(XElement element) {
            _element = element;
            _attributes = new ConcurrentDictionary<string, object>();
        }

        public string GetStringAttribute(string name, string defaultValue = "") {
            // Concurrent first reads may both parse and store, and the last write wins with the
            // same value. The defaultValue of the first call is the one that gets cached.
            if (!_attributes.TryGetValue(name, out object attribute)) {
                attribute = XUtils.GetStringAttribute(_element, name, defaultValue);
                _attributes[name] = attribute;
            }

            return (string)attribute;
        }

        public long GetLongAttribute(string name, long defaultValue = 0) {
            if (!_attributes.TryGetValue(name, out object attribute)) {
                attribute = XUtils.GetLongAttribute(_element, name, defaultValue);
                _attributes[name] = attribute;
            }

            // The cached object is cast back, so each name must always be read with the same typed
            // getter. For example, GetStringAttribute("n") followed by GetLongAttribute("n")
            // throws InvalidCastException.
            return (long)attribute;
        }

        public int GetIntAttribute(string name, int defaultValue = 0) {
            if (!_attributes.TryGetValue(name, out object attribute)) {
                attribute = XUtils.GetIntAttribute(_element, name, defaultValue);
                _attributes[name] = attribute;
            }

            return (int)attribute;
        }

        public bool GetBoolAttribute(string name, bool defaultValue = false) {
            if (!_attributes.TryGetValue(name, out object attribute)) {
                attribute = XUtils.GetBoolAttribute(_element, name, defaultValue);
                _attributes[name] = attribute;
            }

            return (bool)attribute;
        }

        public string GetStringValue(string defaultValue = "") {
            if (_value == null) {
                _value = XUtils.GetStringValue(_element, defaultValue);
            }

            return _value;
        }
    }
}
