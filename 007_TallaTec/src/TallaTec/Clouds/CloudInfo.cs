/*
 * Holds settable values describing one database's sync setup for display. These cover the database
 * and account details, the last sync, and the status with its colour. They also cover the cloud's
 * logo and title, flags saying whether log out, reauthenticate and sync are offered, and the label
 * texts for those buttons and fields. It has no logic; whoever fills it decides every value.
 */
using System.Windows.Media;

namespace TallaTec.Clouds
{
    public class CloudInfo
    {
        public string DatabaseName { get; set; }
        public bool SyncEnabled { get; set; }
        public string CloudName { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string LastSync { get; set; }

        public string SyncStatus { get; set; }
        public Brush SyncStatusColor { get; set; }

        public string CloudLogo { get; set; }
        public string CloudTitle { get; set; }

        public bool CanLogOut { get; set; }
        public string LogOutButton { get; set; }

        public bool CanReauthenticate { get; set; }
        public string ReauthenticateButton { get; set; }

        public bool CanSync { get; set; }
        public string SyncButton { get; set; }

        public string DatabaseText { get; set; }
        public string SyncText { get; set; }
        public string CloudText { get; set; }

        public string DatabaseNameText { get; set; }
        public string ForgetButton { get; set; }
        public string AddDatabaseButton { get; set; }
    }
}
