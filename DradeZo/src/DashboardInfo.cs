/*
 * Maps the dashboard-urls reply envelope: headers, acp, id, status code, and a payload holding one
 * data item whose attributes carry the url.
 */
using System.Runtime.Serialization;

namespace DradeZo
{
	[DataContract]
	public class DashboardInfo
	{
	
		[DataMember(Name = "headers")]
		public Headers Headers { get; set; }
		

		[DataMember(Name = "acp")]

		public string Acp { get; set; }
	

		[DataMember(Name = "id")]
		
		public string Id { get; set; }
		

		[DataMember(Name = "status_code")]
		
		public string StatusCode { get; set; }
		

		[DataMember(Name = "payload")]
		public UserInfoPayload payload { get; set; }
	}
}
