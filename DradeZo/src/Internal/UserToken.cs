/*
 * OAuth token that also carries a refresh token, read and written as refresh_token.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace DradeZo.Internal
{
    public class UserToken : OAuthToken
    {
        [JsonProperty]
        public string refresh_token { get; set; }
    }
}
