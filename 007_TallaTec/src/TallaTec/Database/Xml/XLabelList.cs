/*
 * Copies the model's labels and sorts them with itself as comparer: pinned labels first, then each
 * group by name.
 */
using System.Collections.Generic;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    internal class XLabelList : List<XLabel>, IComparer<XLabel>
    {
        public XLabelList(Model model)
        {
            D.Func();
            Populate(model);
        }

        private void Populate(Model model)
        {
            D.Func();
            AddRange(model.Labels);
            Sort(this);
        }

        public int Compare(XLabel first, XLabel second)
        {
            if (first.IsPinToTop && !second.IsPinToTop)
            {
                return -1;
            }

            if (!first.IsPinToTop && second.IsPinToTop)
            {
                return 1;
            }

            // String.CompareTo uses the current culture, so name order can differ between locales.
            return first.Name.CompareTo(second.Name);
        }
    }
}
