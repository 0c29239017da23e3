/*
 * Defines the sidebar groups. MGroup gives each group a name, id, icon and expanded flag, and
 * MGroupFactory maps an id to one of its private group classes. Each group reads and writes its
 * expanded flag in application settings and saves at once, so the state survives restarts and all
 * instances of a group agree. Every name except the fixed TallaTec one comes from localized
 * strings.
 */
using TallaTec.Properties;
using TallaTec.Strings;

namespace TallaTec.Models
{
    public abstract class MGroup
    {
        /// <summary>
        /// These ids are the keys CreateGroup accepts; any other string gives null.
        /// </summary>
        public const string TALLATEC_GROUP_ID = "tallatec";
        public const string LABELS_GROUP_ID = "labels";
        public const string CATEGORIES_GROUP_ID = "categories";
        public const string SECURITY_GROUP_ID = "security";
        public const string SPECIAL_GROUP_ID = "special";

        public abstract string Name { get; }
        public abstract string Id { get; }
        public abstract string IconName { get; }
        /// <summary>
        /// Icons are relative paths under Images, so "labels_group.png" becomes
        /// "Images/labels_group.png"; subclasses may override it.
        /// </summary>
        public virtual string IconSource { get { return string.Format("Images/{0}", IconName); } }
        public abstract bool IsExpanded { get; set; }

        public override string ToString()
        {
            // Gives, for example, "MGroup 'labels'".
            return string.Format("MGroup '{0}'", Id);
        }
    }

    public class MGroupFactory
    {
        /// <summary>
        /// Private constructor: the factory is used only through its static method.
        /// </summary>
        private MGroupFactory()
        { }

        /// <summary>
        /// Returns a new object on every call; unknown or null ids give null, so callers must
        /// check.
        /// </summary>
        public static MGroup CreateGroup(string groupId)
        {
            if (groupId == MGroup.TALLATEC_GROUP_ID)
            {
                return new TallaTecGroup();
            }
            if (groupId == MGroup.LABELS_GROUP_ID)
            {
                return new LabelsGroup();
            }
            if (groupId == MGroup.SECURITY_GROUP_ID)
            {
                return new SecurityGroup();
            }
            if (groupId == MGroup.SPECIAL_GROUP_ID)
            {
                return new SepcialGroup();
            }
            if (groupId == MGroup.CATEGORIES_GROUP_ID)
            {
                return new CategoriesGroup();
            }

            return null;
        }

        /// <summary>
        /// Private nested classes, so groups can only be created through CreateGroup.
        /// </summary>
        private class TallaTecGroup : MGroup
        {
            public override string Name
            {
                get
                {
                    // Fixed text, not looked up in the string table like the other groups.
                    return "TallaTec";
                }
            }

            public override string Id
            {
                get
                {
                    return MGroup.TALLATEC_GROUP_ID;
                }
            }

            public override string IconName
            {
                get
                {
                    return "tallatec_group.png";
                }
            }

            public override bool IsExpanded
            {
                get
                {
                    return Settings.Default.IsTallaTecExpanded;
                }

                // Every assignment saves the settings immediately.
                set
                {
                    Settings.Default.IsTallaTecExpanded = value;
                    Settings.Default.Save();
                }
            }
        }

        private class LabelsGroup : MGroup
        {
            public override string Name
            {
                get
                {
                    // Localized through the "labels_group" string key.
                    return StringModel.GetString("labels_group");
                }
            }

            public override string Id
            {
                get
                {
                    return MGroup.LABELS_GROUP_ID;
                }
            }

            public override string IconName
            {
                get
                {
                    return "labels_group.png";
                }
            }

            public override bool IsExpanded
            {
                get
                {
                    return Settings.Default.IsLabelsExpanded;
                }

                set
                {
                    // Saved immediately, like the other groups.
                    Settings.Default.IsLabelsExpanded = value;
                    Settings.Default.Save();
                }
            }
        }

        private class CategoriesGroup : MGroup
        {
            public override string Name
            {
                get
                {
                    // Localized through the "categories_group" string key.
                    return StringModel.GetString("categories_group");
                }
            }

            public override string Id
            {
                get
                {
                    return MGroup.CATEGORIES_GROUP_ID;
                }
            }

            public override string IconName
            {
                get
                {
                    return "categories_group.png";
                }
            }

            public override bool IsExpanded
            {
                get
                {
                    return Settings.Default.IsCategoriesExpanded;
                }

                set
                {
                    // Kept in its own setting, separate from the other groups.
                    Settings.Default.IsCategoriesExpanded = value;
                    Settings.Default.Save();
                }
            }
        }

        private class SecurityGroup : MGroup
        {
            public override string Name
            {
                get
                {
                    // Localized through the "security_group" string key.
                    return StringModel.GetString("security_group");
                }
            }

            public override string Id
            {
                get
                {
                    return MGroup.SECURITY_GROUP_ID;
                }
            }

            public override string IconName
            {
                get
                {
                    return "security_group.png";
                }
            }

            public override bool IsExpanded
            {
                get
                {
                    return Settings.Default.IsSecurityExpanded;
                }

                set
                {
                    // Saved immediately, so the state survives a restart.
                    Settings.Default.IsSecurityExpanded = value;
                    Settings.Default.Save();
                }
            }
        }

        private class SepcialGroup : MGroup
        {
            public override string Name
            {
                get
                {
                    // Localized through the "special_group" string key.
                    return StringModel.GetString("special_group");
                }
            }

            public override string Id
            {
                get
                {
                    return MGroup.SPECIAL_GROUP_ID;
                }
            }

            public override string IconName
            {
                get
                {
                    return "special_group.png";
                }
            }

            public override bool IsExpanded
            {
                get
                {
                    return Settings.Default.IsSpecialExpanded;
                }

                set
                {
                    // Saved immediately; CreateGroup returns this class for the special group id.
                    Settings.Default.IsSpecialExpanded = value;
                    Settings.Default.Save();
                }
            }
        }
    }
}
