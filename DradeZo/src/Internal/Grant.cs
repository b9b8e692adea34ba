/*
 * Token grant body with a grant type and a client_id that is dropped when null.
 */
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace DradeZo.Internal
{
    class Grant
    {
        /// <summary>
        /// JsonProperty makes Newtonsoft serialize these internal members, which it would otherwise
        /// skip.
        /// </summary>
        [JsonProperty]
        internal string grant_type { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal string client_id { get; set; }
    }
}
