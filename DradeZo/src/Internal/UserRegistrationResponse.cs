/*
 * Describes a user registration JSON object. Its data carries a type, attributes with language,
 * country, a numeric crm_id and status, and relationships that point to a partner by type and id.
 * All classes and members are internal, and each member carries JsonProperty so that Newtonsoft
 * still reads and writes it.
 */
using Newtonsoft.Json;

namespace DradeZo.Internal
{
    class PartnerData
    {
        [JsonProperty]
        internal string type { get; set; }
        [JsonProperty]
        internal string id { get; set; }
    }

    class Partner
    {
        [JsonProperty]
        internal PartnerData data { get; set; }
    }

    class UserRegistrationRelationships
    {
        [JsonProperty]
        internal Partner partner { get; set; }
    }

    class UserRegistrationAttributes
    {
        [JsonProperty]
        internal string language { get; set; }
        [JsonProperty]
        internal string country { get; set; }
        /// <summary>
        /// A JSON value that cannot convert to int makes deserialization fail.
        /// </summary>
        [JsonProperty]
        internal int crm_id { get; set; }
        [JsonProperty]
        internal string status { get; set; }
    }

    class UserRegistrationRelationshipsAttributes
    {
        [JsonProperty]
        internal UserRegistrationRelationships relationships { get; set; }
        [JsonProperty]
        internal UserRegistrationAttributes attributes { get; set; }
        [JsonProperty]
        internal string type { get; set; }
    }

    class UserRegistrationRequest
    {
        [JsonProperty]
        internal UserRegistrationRelationshipsAttributes data { get; set; }
    }
}
