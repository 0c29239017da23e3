/*
 * Adapts the cloud base class to Google Drive under the id gdrive and hands its storage to a
 * GDriveDriver. The driver's answer on whether the root folder or the app folder is in use shapes
 * the title and the name suffix. The class also manages a one-time suggestion to switch away from
 * the root folder. ShouldSwitch is true while the root folder is in use and the user has not
 * chosen to ignore the suggestion, and IgnoreSwitch stores that choice.
 */
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Support;
using System;

namespace TallaTec.Clouds.GDrive
{
    class GDriveCloud : Cloud
    {
        private const string WARN_SWITCH_SETTING = "gdrive_warn_switch";
        private const string IGNORE_SWITCH_SETTING = "gdrive_ignore_switch";

        public GDriveCloud(SyncModel databaseModel, bool shouldMigrate) : base("gdrive", databaseModel, shouldMigrate) {
            D.Func();
            _driver = new GDriveDriver( this, shouldMigrate);
        }

        public override bool CanReauthenticate
        {
            get { return true; }
        }

        public override string ReauthenticateButton
        {
            // When State is 1 the button shows the settings_button string; in every other state
            // the base class text is used.
            get { return State == 1 ? StringModel.GetString("settings_button") : base.ReauthenticateButton; }
        }

        public override string Title {
            get {
                var title = base.Title;
                // With State 0 the plain title is returned; any other state appends the folder
                // label after a colon.
                if (State == 0) {
                    return title;
                }
                var folder = (_driver as GDriveDriver).IsRootFolder() ?
                    StringModel.GetString("root_folder_option") : StringModel.GetString("app_folder_option");
                return title + ": " + folder;
            }
        }

        protected override string OldSettingsPrefix {
            get {
                return "GDrive";
            }
        }

        public override string NameExt {
            get {
                return (_driver as GDriveDriver).IsRootFolder() ? "_root_folder" : "_app_folder";
            }
        }

        public override bool ShouldWarnSwitch
        {
            get
            {
                // The warn flag is cleared on the first read that returns true, so the warning
                // appears only once even though ShouldSwitch stays true.
                if( ShouldSwitch && Config.GetValue<bool>( WARN_SWITCH_SETTING, true))
                {
                    Config.SetValue(WARN_SWITCH_SETTING, false);
                    return true;
                }
                return false;
            }
        }

        public override bool ShouldSwitch {
            get { return (_driver as GDriveDriver).IsRootFolder()
                    && !Config.GetValue<bool>(IGNORE_SWITCH_SETTING, false);
            }
        }

        public override string SwitchMessage {
            get {
                return StringModel.GetString("gdrive_switch_message_1")
                    + "\n\n" + StringModel.GetString("gdrive_switch_message_2");
            }
        }

        public override void IgnoreSwitch() {
            D.Func();
            Config.SetValue(IGNORE_SWITCH_SETTING, true);
        }
    }
}
