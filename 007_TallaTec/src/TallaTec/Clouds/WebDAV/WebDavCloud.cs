/*
 * Cloud for WebDAV storage. It builds a WebDavDriver bound to itself and allows reauthentication
 * under a settings button label. It picks its state text from State.
 */
using System;
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Clouds.WebDAV
{
    internal class WebDavCloud : Cloud
    {
        public WebDavCloud(SyncModel databaseModel, bool shouldMigrate) :
            base(CloudFactory.WEBDAV_NAME, databaseModel, shouldMigrate)
        {
            D.Func();

            // shouldMigrate is passed on so the driver can copy older stored credentials into its
            // JSON settings.
            _driver = new WebDavDriver(this, shouldMigrate);
        }

        public override bool CanReauthenticate => true;

        public override string ReauthenticateButton => StringModel.GetString("settings_button");

        public override string StateText
        {
            get
            {
                switch (State)
                {
                    case STATE_ENABLED:
                        return base.StateText;
                    case STATE_NEED_AUTHENTICATION:
                        return StringModel.GetString("authentication_error_state");
                    case STATE_UNCONFIGURED:
                    // Unconfigured and any unlisted state share the not-configured text, so a new
                    // state added elsewhere shows as not configured here until it gets its own
                    // case.
                    default:
                        return StringModel.GetString("not_configured_state");
                }
            }
        }

        protected override string OldSettingsPrefix => "WebDav";
    }
}
