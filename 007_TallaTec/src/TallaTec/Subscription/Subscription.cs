/*
 * Data classes mirroring the JSON profile returned by the Adapty subscription service. Property
 * names keep the payload's snake_case keys so a name-matching JSON deserializer can fill them
 * without attributes. Root wraps the profile under "data". The profile holds paid access levels,
 * subscriptions and one-time purchases as string-keyed dictionaries. Nullable DateTime properties
 * stay null when a timestamp is absent or null instead of defaulting to DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace TallaTec.Subscription
{
    public static class Adapty
    {
        public class Root
        {
            public Profile data { get; set; }
        }

        public class Profile
        {
            public string app_id { get; set; }
            public string profile_id { get; set; }
            public string customer_user_id { get; set; }
            /// <summary>
            /// Declared as float, so large or fine-grained revenue values are held only to single
            /// precision.
            /// </summary>
            public float total_revenue_usd { get; set; }
            public Dictionary<string, Access> paid_access_levels { get; set; }
            public Dictionary<string, Subscription> subscriptions { get; set; }
            /// <summary>
            /// Each key maps to a list, so one key can carry several one-time purchases.
            /// </summary>
            public Dictionary<string, List<NonSubscription>> non_subscriptions { get; set; }
            /// <summary>
            /// Values are typed object because custom attributes can hold any JSON type.
            /// </summary>
            public Dictionary<string, object> custom_attributes { get; set; }
            public bool promotional_offer_eligibility { get; set; }
            public bool introductory_offer_eligibility { get; set; }
        }

        /// <summary>
        /// One paid access level with its activity, renewal, billing and offer state.
        /// </summary>
        public class Access
        {
            public string id { get; set; }
            public bool is_active { get; set; }
            public bool is_lifetime { get; set; }
            public DateTime? expires_at { get; set; }
            public DateTime? starts_at { get; set; }
            public bool will_renew { get; set; }
            public string vendor_product_id { get; set; }
            public string store { get; set; }
            public DateTime? activated_at { get; set; }
            public DateTime? renewed_at { get; set; }
            public DateTime? unsubscribed_at { get; set; }
            public DateTime? billing_issue_detected_at { get; set; }
            public bool is_in_grace_period { get; set; }
            public string active_introductory_offer_type { get; set; }
            public string active_promotional_offer_type { get; set; }
            public string active_promotional_offer_id { get; set; }
            public string cancellation_reason { get; set; }
            public bool is_refund { get; set; }
        }

        /// <summary>
        /// One subscription entry with transaction identifiers and sandbox flag alongside the same
        /// state fields as Access.
        /// </summary>
        public class Subscription
        {
            /// <summary>
            /// Declared as string in this class, while Access.is_active is bool.
            /// </summary>
            public string is_active { get; set; }
            public bool is_lifetime { get; set; }
            public DateTime? expires_at { get; set; }
            public DateTime? starts_at { get; set; }
            public bool will_renew { get; set; }
            public string vendor_product_id { get; set; }
            public string vendor_transaction_id { get; set; }
            public string vendor_original_transaction_id { get; set; }
            public string store { get; set; }
            public DateTime? activated_at { get; set; }
            public DateTime? renewed_at { get; set; }
            public DateTime? unsubscribed_at { get; set; }
            public DateTime? billing_issue_detected_at { get; set; }
            public bool is_in_grace_period { get; set; }
            public string active_introductory_offer_type { get; set; }
            public string active_promotional_offer_type { get; set; }
            public string active_promotional_offer_id { get; set; }
            public string cancellation_reason { get; set; }
            public bool is_sandbox { get; set; }
            public bool is_refund { get; set; }
        }

        /// <summary>
        /// A one-time purchase record. is_one_time and is_sandbox come from the payload as
        /// booleans.
        /// </summary>
        public class NonSubscription
        {
            public string purchase_id { get; set; }
            public string vendor_product_id { get; set; }
            public string vendor_transaction_id { get; set; }
            public string vendor_original_transaction_id { get; set; }
            public string store { get; set; }
            public DateTime? purchased_at { get; set; }
            public bool is_one_time { get; set; }
            public bool is_sandbox { get; set; }
        }
    }
}
