/*
 * A record item whose content is the element's text, read through the shared attribute cache.
 * Clone deep-copies another item's element.
 */
using System.Xml.Linq;

namespace TallaTec.Models {
    public class XRecord : XItem {
        public const string TAG = "record";

        public string Value => _cache.GetStringValue();

        public XRecord() : base(new XElement(TAG)) { }

        public XRecord(XElement element) : base(element) { }

        public static XRecord Clone(XItem item) => new XRecord(new XElement(item.Element));

        public override string ToString() => $"XRecord #{Id}";

        public new class Builder : XItem.Builder {
            public Builder(XElement element) : base(element) { }

            public Builder(XRecord record) : base(record) { }

            public Builder() : base(new XElement(TAG)) { }

            public XRecord Build() {
                // Stamps the time on every Build. The returned record shares the builder's
                // element, so later builder calls change it too.
                SetTimeStamp();

                return new XRecord(_element);
            }

            public new Builder SetId(int id) {
                base.SetId(id);

                return this;
            }

            public Builder SetValue(string value) {
                // Null is stored as empty text, and any other value is sanitized first.
                _element.Value = value != null ? XUtils.SanitizeText(value) : string.Empty;

                return this;
            }
        }
    }
}
