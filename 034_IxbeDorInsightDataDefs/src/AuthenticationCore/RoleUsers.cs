using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The users (by id) a role is given to; saving it updates the users' roles.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "RoleUsers")]
    public class RoleUsers : InsightObject
    {
        private List<Guid> _userIds = new List<Guid>();

        [DataMember]
        public Guid RoleId { get; set; }

        [DataMember]
        public List<Guid> UserIds
        {
            get { return _userIds; }
            set { _userIds = value ?? new List<Guid>(); }
        }
    }
}
