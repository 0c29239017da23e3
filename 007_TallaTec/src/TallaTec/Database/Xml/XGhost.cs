/*
 * An XItem stored under the "ghost" tag. Clone wraps a copy of any item's element, and the Builder
 * sets the timestamp before wrapping its element.
 */
using System.Xml.Linq;

namespace TallaTec.Database.Xml
{
    public class XGhost : XItem
    {
        public const string TAG = "ghost";

        public XGhost() : base(new XElement(TAG))
        {
        }

        public XGhost(XElement element) : base(element)
        {
        }

        public static XGhost Clone(XItem item)
        {
            // The copy is a separate element, so later edits to the ghost do not alter the item it
            // came from.
            return new XGhost(new XElement(item.Element));
        }

        public override string ToString()
        {
            return $"XGhost #{Id}";
        }

        public new class Builder : XItem.Builder
        {
            public Builder(XElement element) : base(element)
            {
            }

            public Builder(XGhost ghost) : base(ghost)
            {
            }

            public Builder() : base(new XElement(TAG))
            {
            }

            public XGhost Build()
            {
                // Every Build call sets the timestamp first.
                SetTimeStamp();
                return new XGhost(_element);
            }

            /// <summary>
            /// Hides the base SetId only to return this builder type, so chained calls still reach
            /// this Build.
            /// </summary>
            public new Builder SetId(int id)
            {
                base.SetId(id);
                return this;
            }
        }
    }
}
