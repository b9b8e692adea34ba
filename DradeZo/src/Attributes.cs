/*
 * Holds the attribute fields of a subscription or license record, such as expiry, device limit,
 * runtime and renewal link. DataContract serialization maps each member to the snake_case JSON
 * name given in its DataMember attribute.
 */
using System.Runtime.Serialization;

namespace DradeZo
{
    [DataContract]
    public class Attributes
    {
        [DataMember(Name = "is_beta_otc")]
        public bool IsBetaOtc { get; set; }
        [DataMember(Name = "runtime_unit")]
        public string RuntimeUnit { get; set; }
        [DataMember(Name = "renewal_link")]
        public string RenewalLink { get; set; }
        [DataMember(Name = "expiration_date")]
        public System.DateTime ExpirationDate { get; set; }
        [DataMember(Name = "subscription_type")]
        public string SubscriptionType { get; set; }
        /// <summary>
        /// Key is typed as object, so its JSON shape is not fixed here.
        /// </summary>
        [DataMember(Name = "key")]
        public object Key { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "devices_limit")]
        public int DevicesLimit { get; set; }
        /// <summary>
        /// The JSON name is runtime, while the C# name is RunTime.
        /// </summary>
        [DataMember(Name = "runtime")]
        public int RunTime { get; set; }
        [DataMember(Name = "expired")]
        public bool Expired { get; set; }
        [DataMember(Name = "subscription")]
        public int Subscription { get; set; }
        /// <summary>
        /// The last three members keep their JSON names as C# names, unlike the PascalCase members
        /// above.
        /// </summary>
        [DataMember(Name = "first_name")]
        public string first_name { get; set; }
        [DataMember(Name = "last_name")]
        public string last_name { get; set; }
        [DataMember(Name = "url")]
        public string url { get; set; }
    }
}
