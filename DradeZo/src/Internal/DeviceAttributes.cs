/*
 * Carries the descriptive fields of a device being registered: its name, agent and OS details,
 * hardware id, country and tracking id. Every member is skipped when null. A caller sets only the
 * values it knows, and the serialized object contains just those keys. With nothing set, the
 * object serializes as {}.
 */
using Newtonsoft.Json;

namespace DradeZo.Internal
{
    public class DeviceAttributes
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string agent_version { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string type { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string brand { get; set; }
        /// <summary>
        /// hardware_id and tracking_id are plain strings, and nothing here checks their format.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string hardware_id { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string country { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string model { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string os { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string os_version { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string download_source { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string agent_language { get; set; }
        /// <summary>
        /// os_type is a separate string from os and os_version, and nothing here ties the three
        /// together.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string os_type { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string tracking_id { get; set; }
    }
}
