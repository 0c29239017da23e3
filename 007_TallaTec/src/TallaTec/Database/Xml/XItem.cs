/*
 * The base of every item stored under the database's root: cards, labels, ghosts and records. An
 * item is an XML element with an id and the times it was first and last changed (milliseconds
 * since 1970, UTC). Items are immutable; a Builder copies the element, changes the copy and stamps
 * it when it builds.
 */
using System.Xml.Linq;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    public class XItem
    {
        private const string ID_ATTR = "id";
        private const string TIME_STAMP_ATTR = "time_stamp";
        private const string FIRST_STAMP_ATTR = "first_stamp";

        protected readonly XElement _element;
        protected readonly XCache _cache;

        public XElement Element => _element;
        public int Id => _cache.GetIntAttribute(ID_ATTR, 0);
        public long TimeStamp => _cache.GetLongAttribute(TIME_STAMP_ATTR, 0);
        public long FirstStamp => _cache.GetLongAttribute(FIRST_STAMP_ATTR, TimeStamp);

        public XItem(XElement element)
        {
            _element = element;
            _cache = new XCache(element);
        }

        public static int GetId(XElement element) => XUtils.GetIntAttribute(element, ID_ATTR, 0);

        public override string ToString() => $"{_element.Name} #{Id}";

        public virtual string ToNiceString() => ToString();

        public class Builder
        {
            protected readonly XElement _element;

            public Builder(XElement element)
            {
                _element = new XElement(element);
            }

            public Builder(XItem item) : this(item.Element)
            {
            }

            public Builder SetId(int id)
            {
                _element.SetAttributeValue(ID_ATTR, id);
                return this;
            }

            public Builder SetTimeStamp()
            {
                return SetTimeStamp(MiscUtils.CurrentTimeMillis(true));
            }

            /// <summary>
            /// The first stamp an item gets is kept as its creation time.
            /// </summary>
            public Builder SetTimeStamp(long timeStamp)
            {
                _element.SetAttributeValue(TIME_STAMP_ATTR, timeStamp);
                if (_element.Attribute(FIRST_STAMP_ATTR) == null && timeStamp != 0)
                {
                    _element.SetAttributeValue(FIRST_STAMP_ATTR, timeStamp);
                }
                return this;
            }

            public XItem Build()
            {
                SetTimeStamp();
                return new XItem(_element);
            }
        }
    }
}
