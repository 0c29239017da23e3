/*
 * Cloud used when sync is off: it reports itself as unconfigured, offers no reauthentication, and
 * shows a sync-disabled text in the primary text colour.
 */
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Support;
using System;

namespace TallaTec.Clouds
{
    public class NoneCloud : Cloud
    {
        public override int State
        {
            get { return STATE_UNCONFIGURED; }
            // Writes are discarded so State stays unconfigured whatever the base class assigns.
            protected set { }
        }

        /// <summary>
        /// Passes false for migration because there are no stored settings to carry over.
        /// </summary>
        public NoneCloud(SyncModel databaseModel) : base(CloudFactory.NONE_NAME, databaseModel, false)
        {
            D.Func();
        }

        public override bool CanReauthenticate => false;

        public override string StateText => StringModel.GetString("sync_disabled_state");

        public override string StateColor => ColorUtils.PrimaryText();
    }
}
