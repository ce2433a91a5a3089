using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Step that runs an SQL query on a data source; with FailedIfNull an empty result counts as
    /// a failure, reported with NotificationType.
    /// </summary>
    [DataContract]
    [Serializable]
    public class QueryExecutionStep : ExecutionStep
    {
        [DataMember, XmlAttribute]
        public Guid ConnectionId { get; set; }

        [DataMember, XmlAttribute]
        public string ConnectionName { get; set; }

        [DataMember]
        public string Query { get; set; }

        [DataMember, XmlAttribute]
        public bool FailedIfNull { get; set; }

        [DataMember, XmlAttribute]
        public ENotificationType NotificationType { get; set; }
    }
}
