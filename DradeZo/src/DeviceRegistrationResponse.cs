/*
 * Classes that Newtonsoft.Json fills from the /v2/devices reply in CreateAnonymousDeviceAsync. The
 * data object holds an id, a type, relationships to a partner and a user, and device attributes.
 */
using System;

namespace DradeZo
{
    public class DeviceRegistrationPartnerData
{
    public string type { get; set; }

    public string id { get; set; }
}

public class DeviceRegistrationResponsePartner
{
    public DeviceRegistrationPartnerData data { get; set; }
}

/// <summary>
/// Same shape as DeviceRegistrationPartnerData, used for the user relationship.
/// </summary>
public class DeviceRegistrationUserData
{
    public string type { get; set; }

    public string id { get; set; }
}

public class DeviceRegistrationUser
{
    public DeviceRegistrationUserData data { get; set; }
    
}

public class DeviceRegistrationResponseRelationships
{
    public DeviceRegistrationResponsePartner partner { get; set; }

    public DeviceRegistrationUser user { get; set; }
}

public class Others
{
    public string osType { get; set; }

    /// <summary>
    /// Members typed object accept any JSON value, whether null, text or a number, without failing
    /// to parse.
    /// </summary>
    public object osver { get; set; }

    public object agver { get; set; }

    public object dlSource { get; set; }
}

public class DeviceRegistrationResponseAttributes
{
    public object model { get; set; }

    public bool locked { get; set; }

    public string name { get; set; }

    public string type { get; set; }

    public string alias { get; set; }

    /// <summary>
    /// Both date fields parse as DateTime. A missing key leaves DateTime's default value.
    /// </summary>
    public DateTime date_updated { get; set; }

    public string country { get; set; }

    public object brand { get; set; }

    public string hardware_id { get; set; }

    public object date_churned { get; set; }

    public object agent_language { get; set; }

    public object os_version { get; set; }

    public string state { get; set; }

    public string tracking_id { get; set; }

    public Others others { get; set; }

    public DateTime date_added { get; set; }

    public bool hidden { get; set; }

    public object agent_version { get; set; }

    public string os { get; set; }

    public string os_type { get; set; }

    public object download_source { get; set; }
}

/// <summary>
/// Property names in snake case match the JSON keys directly, with no attributes needed.
/// </summary>
public class DeviceRegistrationResponseData
{
    public DeviceRegistrationResponseRelationships relationships { get; set; }

    public DeviceRegistrationResponseAttributes attributes { get; set; }

    public string type { get; set; }

    public string id { get; set; }
}

public class DeviceRegistrationResponse
{
    public DeviceRegistrationResponseData data { get; set; }
}
}
