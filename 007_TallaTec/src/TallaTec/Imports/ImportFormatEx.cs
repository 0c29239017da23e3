/*
 * Shared label bookkeeping for import formats. AddLabel creates each label name once per import
 * and remembers its id plus a colour from GetNextColor. GetCardColor reads that colour back,
 * falling back to "dark_green". Reset clears both caches so the next import starts fresh.
 */
using System.Collections.Generic;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public abstract class ImportFormatEx : ImportFormat
    {
        protected readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        protected readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        /// <summary>
        /// Returns 0 for a null or empty name, meaning no label. A repeated name returns its cached
        /// id without creating a second label.
        /// </summary>
        protected int AddLabel(XDatabase database, string labelName)
        {
            D.Func();

            if (!string.IsNullOrEmpty(labelName))
            {
                int labelId;
                if (!_labelIds.ContainsKey(labelName))
                {
                    var label = new XLabel.Builder().SetName(labelName).Build();
                    labelId = AddToDatabase(database, label);
                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelName, GetNextColor());
                }
                else
                {
                    labelId = _labelIds[labelName];
                }

                return labelId;
            }

            return 0;
        }

        protected string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }

            return "dark_green";
        }
    }
}
