using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// One connection of a Connection object together with its own id.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ConnectionContainerWithId
    {
        public ConnectionContainerWithId()
        {
        }

        public ConnectionContainerWithId(Guid id, ConnectionInformation connection)
        {
            Id = id;
            Connection = connection;
        }

        [DataMember]
        public ConnectionInformation Connection { get; set; }

        [DataMember]
        public Guid Id { get; set; }
    }
}
