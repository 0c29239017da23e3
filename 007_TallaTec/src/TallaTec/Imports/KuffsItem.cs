/*
 * One XML item record; numeric type constants separate folders, cards and detail kinds, and
 * IsDetailType says which codes count as details.
 */
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    public sealed class KuffsItem
    {
        public const int FolderType = 0;
        public const int CardType = 100;
        public const int TextType = 1;
        public const int NumberType = 2;
        public const int PhoneType = 3;
        public const int DateType = 4;
        public const int MonthYearType = 8;
        public const int EmailType = 5;
        public const int WebSiteType = 6;
        public const int PictureType = 7;
        public const int CheckBoxType = 9;
        public const int AlarmType = 10;

        /// <summary>
        /// True for codes 1 through 10 except the picture code 7; folder 0 and card 100 fall
        /// outside. For example, month/year 8 passes, while 7 and 100 fail.
        /// </summary>
        public static bool IsDetailType(int type)
        {
            return type >= TextType && type <= AlarmType && type != PictureType;
        }

        public int ID { get; set; }
        public int ParentID { get; set; }
        public int ImageID { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
        public int Sort { get; set; }
        public string GroupName { get; set; }
        public int GroupExpanded { get; set; }
    }
}
