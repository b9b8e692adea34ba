/*
 * Shape of a backend notification envelope: sender, verb, acp and path strings, plus a UserToken
 * payload.
 */
using Newtonsoft.Json;

namespace DradeZo.Internal
{
    class UserTokenResp
    {
        [JsonProperty]
        internal string sender { get; set; }
        [JsonProperty]
        internal string verb { get; set; }
        [JsonProperty]
        internal string acp { get; set; }
        [JsonProperty]
        internal string path { get; set; }
        /// <summary>
        /// This stays null when the JSON has no payload key.
        /// </summary>
        [JsonProperty]
        internal UserToken payload { get; set; }
    }
}
