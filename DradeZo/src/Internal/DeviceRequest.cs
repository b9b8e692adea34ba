/*
 * Builds the device registration body. Its data holds a type, optional DeviceAttributes and a
 * relationships object that names a partner by type and id.
 */
using Newtonsoft.Json;

namespace DradeZo.Internal
{
    public class DeviceData
    {
        public string type { get; set; }
        public string id { get; set; }
    }

    public class DevicePartner
    {
        public DeviceData data { get; set; }
    }

    public class DeviceRelationships
    {
        public DevicePartner partner { get; set; }
    }

    public class DeviceRegistrationData
    {
        public string type { get; set; }
        /// <summary>
        /// A null attributes value is omitted, so a device can be sent with only its type and
        /// partner.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DeviceAttributes attributes { get; set; }
        public DeviceRelationships relationships { get; set; }
    }

    public class DeviceRegistrationRequest
    {
        public DeviceRegistrationData data { get; set; }
    }
}
