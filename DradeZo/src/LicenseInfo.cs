/*
 * Maps ACP reply envelopes with DataContract names for the JSON keys. Headers and Data are shared
 * with UserInfo and DashboardInfo. Here the payload holds an array of data items plus paging
 * links.
 */
using System;
using System.Runtime.Serialization;

namespace DradeZo
{
  [DataContract]
  public class LicenseInfo
  {
	[DataMember(Name = "headers")]
	public Headers Headers { get; set; }

	[DataMember(Name = "acp")]
	public string Acp { get; set; }

	[DataMember(Name = "Id")]
	public string Id { get; set; }

	[DataMember(Name = "status_code")]
	public string StatusCode { get; set; }

	[DataMember(Name = "payload")]
	public Payload Payload { get; set; }


  }

  [DataContract]
  public class Headers
  {
	/// <summary>
	/// Parsed as a DateTime from the header's text, so that value must be in a date format the
	/// parser accepts.
	/// </summary>
	[DataMember(Name = "X-Dalrotia-Date")]
	public DateTime DalrotiaDate { get; set; }

	[DataMember(Name = "X-Dalrotia-Cache-Control")]
	public string DalrotiaCacheControl { get; set; }
	[DataMember(Name = "etag")]
	public string Etag { get; set; }
	[DataMember(Name = "Content-Type")]
	public string ContentType { get; set; }
	[DataMember(Name = "Cache-Control")]
	public string CacheControl { get; set; }
  }

  [DataContract]
  public class Payload
  {
	/// <summary>
	/// An array here, whereas UserInfoPayload holds a single Data item.
	/// </summary>
	[DataMember(Name = "data")]
	public Data[] Data { get; set; }
	[DataMember(Name = "links")]
	public Links Links { get; set; }
  }

  public class Links
  {
	[DataMember(Name = "first")]
	public string First { get; set; }
	[DataMember(Name = "next")]
	public string Next { get; set; }
	[DataMember(Name = "self")]
	public string Self { get; set; }
	[DataMember(Name = "prev")]
	public string Prev { get; set; }
  }

  [DataContract]
  public class Data
  {
	[DataMember(Name = "relationships")] 
	public Relationships Relationships { get; set; }

	[DataMember(Name = "attributes")]
	public Attributes Attributes { get; set; }

	[DataMember(Name = "type")]
	public string Type { get; set; }

	[DataMember(Name = "id")]
	public string Id { get; set; }
  }
}
