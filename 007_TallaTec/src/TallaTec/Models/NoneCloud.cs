/*
 * A placeholder Cloud for when sync is off: it reports the offline state, no user name or email,
 * never asks for reauthentication, and shows the sync-disabled text in black.
 */
using TallaTec.Strings;
using static TallaTec.Support.NotifyProperty;

namespace TallaTec.Models {
    public class NoneCloud : Cloud {
        /// <summary>
        /// The empty setters discard any value the base class assigns.
        /// </summary>
        public override int State { get => (int)CloudState.OFFLINE; protected set { } }
        public override string UserName { get { return null; } protected set { } }
        public override string UserEmail { get { return null; } protected set { } }

        public NoneCloud() : base("none", null, null) {
            D.Func();
        }

        public override bool NeedsReauthentication() => false;

        public override string StateText() => StringModel.GetString("sync_disabled_state");
        public override string StateColor() => "Black";
    }
}
