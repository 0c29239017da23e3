/*
 * Holds a user's profile together with its family-plan data, built from a JSON string. The
 * lower-case snake_case property names follow the keys of that JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TallaTec.Support;

namespace TallaTec.Subscription
{
    public class FamilyProfile
    {
        public string profile { get; set; }
        public string email { get; set; }
        public bool has_access { get; set; }
        public bool has_family_access { get; set; }
        public FamilyHead family_head { get; set; }
        public List<string> family_members { get; set; }
        public Adapty.Root adapty { get; set; }

        public class FamilyHead
        {
            public string email { get; set; }
            public bool has_family_access { get; set; }
        }

        /// <summary>
        /// Returns null for a null or empty string and for JSON that fails to deserialize, after
        /// passing the exception to D.Error. It also returns null for the JSON literal null, so
        /// callers must check for null.
        /// </summary>
        public static FamilyProfile MakeProfile(string userInfo)
        {
            if (!string.IsNullOrEmpty(userInfo))
            {
                try
                {
                    return JsonConvert.DeserializeObject<FamilyProfile>(userInfo);
                }
                catch (Exception e)
                {
                    D.Error(e);
                }
            }

            return null;
        }
    }
}
