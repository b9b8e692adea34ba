/*
 * Models the JSON body that registers an app instance. The data object holds relationships that
 * link a device, an app and, optionally, a user by id. The body also has optional meta with email
 * settings and optional attributes with a download source. Newtonsoft writes each member under its
 * own name. Members marked NullValueHandling.Ignore are left out of the JSON when they are null,
 * and the other members are written as null.
 */
using Newtonsoft.Json;

namespace DradeZo.Internal
{
    public class AppRegistrationMeta
    {
        public bool send_email { get; set; }
        /// <summary>
        /// Only email is dropped when null; send_email is a bool and is always written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string email { get; set; }
    }

    public class AppRegistrationAttributes
    {
        public string download_source { get; set; }
    }

    /// <summary>
    /// The relationships' Data classes are identical id holders, kept separate one per relationship.
    /// </summary>
    public class AppRegistrationDeviceData
    {
        public string id { get; set; }
    }

    public class AppRegistrationDevice
    {
        public AppRegistrationDeviceData data { get; set; }
    }

    public class AppRegistrationAppData
    {
        public string id { get; set; }
    }

    public class AppRegistrationApp
    {
        public AppRegistrationAppData data { get; set; }
    }

    public class AppRegistrationUserData
    {
        public string id { get; set; }
    }

    public class AppRegistrationUser
    {
        public AppRegistrationUserData data { get; set; }
    }

    public class AppRegistrationRelationships
    {
        public AppRegistrationDevice device { get; set; }
        public AppRegistrationApp app { get; set; }
        /// <summary>
        /// A registration can omit user. Device and app are still written, as null if they were not
        /// set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AppRegistrationUser user { get; set; }
    }

    public class AppRegistrationData
    {
        /// <summary>
        /// A null attributes object is left out entirely.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AppRegistrationAttributes attributes { get; set; }
        public AppRegistrationRelationships relationships { get; set; }
    }

    public class AppRegistrationRequest
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AppRegistrationMeta meta { get; set; }
        public AppRegistrationData data { get; set; }
    }
}
