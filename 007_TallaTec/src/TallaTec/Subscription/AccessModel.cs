/*
 * Keeps one app-wide access flag, true when either the user's own subscription or a family plan
 * grants access. It persists the flag in Properties.Settings.Default.HasAccess, so it survives
 * restarts. Init subscribes to UnlockModel.Unlocked and AdaptyModel.DataUpdated. An unlock asks
 * AdaptyModel for the profile again, while a data update recomputes the flag.
 */
using System;
using TallaTec.Support;

namespace TallaTec.Subscription
{
    public class AccessModel
    {
        private static readonly Lazy<AccessModel> LAZY = new Lazy<AccessModel>(() => new AccessModel());

        public event Action AccessUpdated;

        public static AccessModel Instance
        {
            get { return LAZY.Value; }
        }

        private AccessModel() { }

        public void Init()
        {
            D.Func();

            Models.UnlockModel.Instance.Unlocked    += this.OnUnlocked;
            AdaptyModel.Instance.DataUpdated        += this.OnAccessUpdated;

            // Evaluates access from data AdaptyModel already holds before requesting the profile.
            // Any later DataUpdated re-runs UpdateAccess through OnAccessUpdated.
            UpdateAccess();
            CheckAccess();
        }

        private void OnAccessUpdated()
        {
            D.Func();

            UpdateAccess();
        }

        private void OnUnlocked()
        {
            D.Func();

            CheckAccess();
        }

        private void CheckAccess()
        {
            D.Func();

            AdaptyModel.Instance.GetProfile();
        }

        private void UpdateAccess()
        {
            D.Func();

            bool hasUserAccess = AdaptyModel.Instance.HasAccess();
            bool hasFamilyAccess = FamilyModel.Instance.HasAccess();

            this.SetHasAccess(hasUserAccess || hasFamilyAccess);
        }

        private void SetHasAccess(bool hasAccess)
        {
            D.Func(hasAccess);

            // Saves and notifies only on a real change, so repeated updates with the same result
            // neither rewrite settings nor fire AccessUpdated.
            if (hasAccess != Properties.Settings.Default.HasAccess) {
                Properties.Settings.Default.HasAccess = hasAccess;
                Properties.Settings.Default.Save();

                NotifyUtils.Sync(this.AccessUpdated);
            }
        }

        /// <summary>
        /// Returns the persisted flag rather than recomputing it, so it reflects the last
        /// SetHasAccess result, including one saved in an earlier run.
        /// </summary>
        public bool HasAccess()
        {
            return Properties.Settings.Default.HasAccess;
        }
    }
}
