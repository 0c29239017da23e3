using System.Xml.Linq;

namespace TallaTec.Models
{
    /// <summary>
    /// Represents data item that takes place of a previously deleted <see cref="XItem"/>. 
    /// </summary>
    public class XGhost : XItem
    {
        /// <summary>
        /// Tag name used for xml serialization.
        /// </summary>
        public const string TAG = "ghost";

        // Create ghost with default xml.
        public XGhost() : base(new XElement(TAG))
        {
        }

        // Create ghost from xml.
        public XGhost(XElement element) : base(element)
        {
        }

        ///<summary>
        ///Creates a copy if XItem.
        ///</summary>
        ///<param name="item">item to copy and construct <see cref="XGhost"/> from</param>
        ///<returns><see cref="XGhost"/> that contains copy of item</returns>
        public static XGhost Clone(XItem item)
        {
            return new XGhost(new XElement(item.Element));
        }

        /// <summary>
        /// Returns the string representation of the current item.
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            return string.Format("XGhost #{0}", Id);
        }

        /// <summary>
        /// Represents a builder of <see cref="XGhost"/> items.
        /// </summary>
        public new class Builder : XItem.Builder
        {
            /// <summary>
            /// Constructs <see cref="Builder"/> with a copy of given element.
            /// </summary>
            /// <param name="element">element to construct from</param>
            public Builder(XElement element) : base(element)
            {
            }

            /// <summary>
            /// Constructs <see cref="Builder"/> with a copy of given <see cref="XGhost"/> item.
            /// </summary>
            /// <param name="ghost">item to construct from</param>
            public Builder(XGhost ghost) : base(ghost)
            {
            }

            /// <summary>
            /// Constructs <see cref="Builder"/> with the new <see cref="XGhost"/> item.
            /// </summary>
            public Builder() : base(new XElement(TAG))
            {
            }

            /// <summary>
            /// Creates an instance of <see cref="XGhost"/> item from the data that has been set in the builder.
            /// </summary>
            /// <returns><see cref="XGhost"/> item</returns>
            public new XGhost Build()
            {
                SetTimeStamp();
                return new XGhost(_element);
            }

            /// <summary>
            /// Sets id of item.
            /// </summary>
            /// <param name="id">id of item</param>
            /// <returns>builder</returns>
            public new Builder SetId(int id)
            {
                base.SetId(id);
                return this;
            }
        }
    }
}
