using System.Xml.Linq;

namespace TallaTec.Database.Xml
{
    /// <summary>
    /// A user label: a name, a colour, pinning to the top of the list, and a type for labels the
    /// program itself keeps (e.g. web_accounts).
    /// </summary>
    public class XLabel : XItem
    {
        public const string TAG = "label";

        private const string NAME_ATTR = "name";
        private const string COLOR_ATTR = "color";
        private const string TYPE_ATTR = "type";
        private const string PIN_TO_TOP_ATTR = "pin_to_top";

        public string Name => _cache.GetStringAttribute(NAME_ATTR, "");
        public string Color => _cache.GetStringAttribute(COLOR_ATTR, "gray");
        public string Type => _cache.GetStringAttribute(TYPE_ATTR, "");
        public bool IsPinToTop => _cache.GetBoolAttribute(PIN_TO_TOP_ATTR, false);

        public XLabel(XElement element) : base(element) { }

        public static XLabel Clone(XItem item) => new XLabel(new XElement(item.Element));

        public override string ToString() => $"XLabel '{Name}' #{Id}";

        public new class Builder : XItem.Builder
        {
            public Builder(XElement element) : base(element) { }
            public Builder(XLabel label) : base(label) { }
            public Builder() : base(new XElement(TAG)) { }

            public new XLabel Build()
            {
                SetTimeStamp();
                return new XLabel(_element);
            }

            public new Builder SetId(int id)
            {
                base.SetId(id);
                return this;
            }

            public Builder SetName(string name)
            {
                _element.SetAttributeValue(NAME_ATTR, XUtils.SanitizeText(name));
                return this;
            }

            public Builder SetColor(string color)
            {
                _element.SetAttributeValue(COLOR_ATTR, color);
                return this;
            }

            public Builder SetType(string type)
            {
                _element.SetAttributeValue(TYPE_ATTR, type);
                return this;
            }

            public Builder SetPinToTop(bool isPinToTop)
            {
                _element.SetAttributeValue(PIN_TO_TOP_ATTR, isPinToTop ? "true" : null);
                return this;
            }
        }
    }
}
