/*
 * Common OAuth token fields, read from JSON under these same snake_case names; expires_in is an
 * integer lifetime.
 */
using Newtonsoft.Json;

namespace DradeZo
{
    public class OAuthToken
    {
        [JsonProperty]
        public string access_token { get; set; }
        [JsonProperty]
        public string token_type { get; set; }
        [JsonProperty]
        public int expires_in { get; set; }
        [JsonProperty]
        public string scope { get; set; }
    }
}
