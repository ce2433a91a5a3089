using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A user who has logged in (a named user of the licence), with his tenant, last login and
    /// whether he was rejected.
    /// </summary>
    [DataContract]
    [Serializable]
    public class NamedUserInfo
    {
        public NamedUserInfo()
        {
        }

        public NamedUserInfo(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public DateTime LastLoginTime { get; set; }

        [DataMember]
        public bool IsRejected { get; set; }
    }
}
