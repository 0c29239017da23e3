/*
 * Builds the ordered label list used for navigation. The fixed order is general built-ins, then
 * categories and templates, then every user label from XLabelList, then security labels, then
 * status labels, with Trash last.
 */
using System.Collections.Generic;
using static TallaTec.D;

namespace TallaTec.Models
{
    public class MLabelList : List<MLabel>
    {
        public MLabelList()
        {
            Func();
            Populate();
        }

        /// <summary>
        /// The order of the Add calls is the display order, and user labels are inserted in
        /// whatever order XLabelList returns them.
        /// </summary>
        private void Populate() 
        {
            Func();
            Add(MLabelFactory.CreateLabel(-1));
            Add(MLabelFactory.CreateLabel(-5));
            Add(MLabelFactory.CreateLabel(-11));

            Add(MLabelFactory.CreateLabel(-18));
            Add(MLabelFactory.CreateLabel(-17));
            Add(MLabelFactory.CreateLabel(-14));
            Add(MLabelFactory.CreateLabel(-15));
            Add(MLabelFactory.CreateLabel(-16));
            Add(MLabelFactory.CreateLabel(-2));

            foreach (XLabel label in new XLabelList())
            {
                Add(MLabelFactory.CreateLabel(label));
            }

            Add(MLabelFactory.CreateLabel(-13));
            Add(MLabelFactory.CreateLabel(-6));
            Add(MLabelFactory.CreateLabel(-7));
            Add(MLabelFactory.CreateLabel(-8));
            Add(MLabelFactory.CreateLabel(-9));

            Add(MLabelFactory.CreateLabel(-12));
            Add(MLabelFactory.CreateLabel(-3));
        }
    }
}
