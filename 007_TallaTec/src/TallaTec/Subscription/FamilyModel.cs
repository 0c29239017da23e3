/*
 * Derives family-plan access from the family profile that AdaptyModel holds, as a lazily created
 * singleton. After Init, each AdaptyModel.DataUpdated passes this model's DataUpdated event to
 * NotifyUtils.Sync.
 */
using System;
using TallaTec.Support;

namespace TallaTec.Subscription
{
    public class FamilyModel
    {
        private static readonly Lazy<FamilyModel> LAZY = new Lazy<FamilyModel>(() => new FamilyModel());

        public event Action DataUpdated;

        public static FamilyModel Instance
        {
            get { return LAZY.Value; }
        }

        private FamilyModel() { }

        public void Init()
        {
            D.Func();

            AdaptyModel.Instance.DataUpdated += this.OnDataUpdated;
        }

        private void OnDataUpdated()
        {
            D.Func();

            NotifyUtils.Sync(this.DataUpdated);
        }

        public bool HasAccess()
        {
            FamilyProfile profile = AdaptyModel.Instance.GetFamilyProfile();

            // False when there is no profile or no family head. Only the head's has_family_access
            // counts, not the profile's own has_access or has_family_access.
            return profile?.family_head != null && profile.family_head.has_family_access;
        }
    }
}
