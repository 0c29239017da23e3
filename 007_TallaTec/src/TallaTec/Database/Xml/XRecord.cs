/*
 * Wraps a record XML element whose text is the record's value, with a builder that sets the id and
 * value and stamps the time on Build.
 */
using System.Xml.Linq;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    public class XRecord : XItem
    {
        public const string TAG = "record";
        
        public string Value => _cache.GetStringValue("");

        public XRecord() : base(new XElement("record"))
        {
        }

        public XRecord(XElement element) : base(element)
        {
        }

        /// <summary>
        /// Copies the element, so edits to the clone leave the source item's element unchanged.
        /// </summary>
        public static XRecord Clone(XItem item)
        {
            return new XRecord(new XElement(item.Element));
        }

        public override string ToString()
        {
            return $"XRecord #{Id}";
        }

        public new class Builder : XItem.Builder
        {
            public Builder(XElement element) : base(element) { }

            public Builder(XRecord record) : base(record) { }

            public Builder() : base(new XElement("record")) { }

            public XRecord Build()
            {
                SetTimeStamp();
                return new XRecord(_element);
            }

            public new Builder SetId(int id)
            {
                base.SetId(id);
                return this;
            }

            public Builder SetValue(string value)
            {
                // Null is stored as an empty value; other text passes through XUtils.SanitizeText
                // first.
                _element.Value = value != null ? XUtils.SanitizeText(value) : string.Empty;
                return this;
            }
        }
    }
}
