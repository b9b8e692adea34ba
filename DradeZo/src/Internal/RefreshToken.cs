/*
 * User token with refresh support, extended with a login_url read from JSON.
 */
using Newtonsoft.Json;

namespace DradeZo.Internal
{
    public class RefreshToken : UserToken
    {
        [JsonProperty]
        public string login_url { get; set; }
    }
}
