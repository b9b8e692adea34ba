/*
 * Maps /v2/me replies. UserInfoPayload wraps a single Data item and also serves DashboardInfo. A
 * missing key, refresh_token included, leaves its property null.
 */
using System.Runtime.Serialization;

namespace DradeZo
{
  [DataContract]
  public class UserInfoPayload
  {
	[DataMember(Name = "data")]
	public Data data { get; set; }
  }

  [DataContract]
  public class  UserInfo
  {

	  [DataMember(Name = "headers")]
	  public Headers Headers { get; set; }


	  [DataMember(Name = "acp")]

	  public string Acp { get; set; }


	  [DataMember(Name = "id")]

	  public string Id { get; set; }
	  [DataMember(Name = "payload")]
	  public UserInfoPayload payload { get; set; }

	  [DataMember(Name = "status_code")]
	  public string status_code { get; set; }


		[DataMember(Name = "refresh_token")]
		public string refresh_token { get; set; }


	}

  
}
