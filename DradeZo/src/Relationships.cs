/*
 * Maps a relationships JSON object that links an app, a user and an activation code. Each of these
 * wraps a data object with a type and an id. DataContract names set the JSON keys.
 */
using System;
using System.Runtime.Serialization;

namespace DradeZo
{
    [DataContract]
    public class Relationships
    {
        [DataMember(Name = "app")]
        public App App { get; set; }
        [DataMember(Name = "user")]
        public User User { get; set; }
        /// <summary>
        /// The key activation-code contains a hyphen, which the DataMember Name expresses while the
        /// C# name cannot.
        /// </summary>
        [DataMember(Name = "activation-code")]
        public ActivationCode ActivationCode { get; set; }
    }

    [DataContract]
    public class App
    {
        [DataMember(Name = "data")]
        public DataType DataType { get; set; }
    }

    /// <summary>
    /// App, User and ActivationCode all share this type as their type-and-id holder.
    /// </summary>
    [DataContract]
    public class DataType
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract]
    public class User
    {
        [DataMember(Name = "data")]
        public DataType DataType { get; set; }
    }

    [DataContract]
    public class ActivationCode
    {
        [DataMember(Name = "data")]
        public DataType DataType { get; set; }
    }

}
