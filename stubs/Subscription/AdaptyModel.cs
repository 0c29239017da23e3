/*
 * Stand-in for the program's client of its subscription (billing) service, Adapty profiles and the family plans
 * kept with them: the client is not in this repository and its server can't be had. It grants no access: no
 * profile is fetched, so HasAccess is false and there is no family profile. Compiled into the program (TallaTec.csproj).
 */
using System;

namespace TallaTec.Subscription
{
    public class AdaptyModel
    {
        public static AdaptyModel Instance { get; } = new AdaptyModel();

        /// <summary>Raised when a fetched profile changes; never, as none is fetched.</summary>
        public event Action DataUpdated;

        private AdaptyModel() { }

        public void GetProfile()
        {
            D.Func();
        }

        public bool HasAccess() => false;

        public FamilyProfile GetFamilyProfile() => null;
    }
}
