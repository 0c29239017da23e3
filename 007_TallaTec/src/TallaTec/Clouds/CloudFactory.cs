/*
 * Maps stored cloud names to Cloud instances and to display titles and logo paths. CLOUD_NAMES,
 * CLOUD_TITLES and CLOUD_LOGOS are parallel arrays: one index picks a cloud's name, title and
 * logo, so an entry added to one must be added to the others at the same position. Lookups by name
 * go through Array.IndexOf, and any unknown name or out-of-range index falls back to the none
 * cloud's values.
 */
using TallaTec.Clouds.Dropbox;
using TallaTec.Clouds.GDrive;
using TallaTec.Clouds.MsGraph;
using TallaTec.Clouds.WebDAV;
using TallaTec.Database;
using TallaTec.Strings;
using System;

namespace TallaTec.Clouds
{
    public class CloudFactory
    {
        private static string[] CLOUD_NAMES = new[]
        {
            GDRIVE_NAME,
            DROPBOX_NAME,
            MSGRAPH_NAME,
            WEBDAV_NAME,
            NONE_NAME
        };

        /// <summary>
        /// This is a static initializer, so StringModel is queried once when the type is first
        /// used, and the titles stay as they were then.
        /// </summary>
        private static string[] CLOUD_TITLES = new[]
        {
            StringModel.GetString("gdrive_cloud"),
            "Dropbox",
            "OneDrive",
            StringModel.GetString("webdav_cloud"),
            StringModel.GetString("none_cloud"),
        };

        private static string[] CLOUD_LOGOS = new[]
        {
            "/Images/gdrive_logo.png",
            "/Images/dropbox_logo.png",
            "/Images/msgraph_logo.png",
            "/Images/webdav_logo.png",
            "/Images/none_logo.png",
            };

        public const string GDRIVE_NAME = "gdrive";
        public const string DROPBOX_NAME = "dropbox2";
        /// <summary>
        /// ONEDRIVE_NAME and YDISK_NAME are not in CLOUD_NAMES, so CreateCloud returns a NoneCloud
        /// for them and title and logo lookups give the none values.
        /// </summary>
        public const string ONEDRIVE_NAME = "onedrive";
        public const string YDISK_NAME = "ydisk";
        public const string WEBDAV_NAME = "webdav";
        public const string NONE_NAME = "none";
        public const string MSGRAPH_NAME = "msgraph";

        private CloudFactory()
        {
        }

        /// <summary>
        /// Compares name with the known constants by string equality; any other value, including
        /// null or NONE_NAME, yields a NoneCloud, which does not take shouldMigrate.
        /// </summary>
        public static Cloud CreateCloud(string name, SyncModel databaseModel, bool shouldMigrate)
        {
            if (name == GDRIVE_NAME)
            {
                return new GDriveCloud(databaseModel, shouldMigrate);
            }
            if (name == DROPBOX_NAME)
            {
                return new DropboxCloud(databaseModel, shouldMigrate);
            }
            if (name == MSGRAPH_NAME)
            {
                return new MsGraphCloud(databaseModel, shouldMigrate);
            }
            if (name == WEBDAV_NAME)
            {
                return new WebDavCloud(databaseModel, shouldMigrate);
            }
            return new NoneCloud(databaseModel);
        }

        public static int GetCloudCount()
        {
            return CLOUD_NAMES.Length;
        }

        public static string GetCloudName(int index)
        {
            // Index follows CLOUD_NAMES order: for example, 3 gives "webdav", while -1 or 7 gives
            // "none".
            if (index >= 0 && index < CLOUD_NAMES.Length)
            {
                return CLOUD_NAMES [index];
            }
            return NONE_NAME;
        }

        public static string GetCloudTitle(string name)
        {
            // Array.IndexOf returns -1 for an unknown name such as "ydisk", and the index overload
            // turns that into the none title.
            return GetCloudTitle(Array.IndexOf(CLOUD_NAMES, name));
        }

        public static string GetCloudTitle(int index)
        {
            if (index >= 0 && index < CLOUD_TITLES.Length)
            {
                return CLOUD_TITLES[index];
            }
            return StringModel.GetString("none_cloud");
        }

        public static string GetCloudLogo(string name)
        {
            // The logo lookup resolves names the same way, so an unknown name gets the none logo
            // path.
            return GetCloudLogo(Array.IndexOf(CLOUD_NAMES, name));
        }

        public static string GetCloudLogo(int index)
        {
            if (index >= 0 && index < CLOUD_LOGOS.Length)
            {
                return CLOUD_LOGOS[index];
            }
            return "/Images/none_logo.png";
        }

        public static bool IsNoneCloud(string name)
        {
            return name == NONE_NAME;
        }
    }
}
