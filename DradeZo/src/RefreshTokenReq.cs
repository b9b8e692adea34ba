/*
 * Grant body plus refresh_token; [JsonProperty] lets the internal property serialize.
 */
using DradeZo.Internal;
using Newtonsoft.Json;

internal class RefreshTokenReq : Grant
{
	[JsonProperty]
	internal string refresh_token { get; set; }

}
