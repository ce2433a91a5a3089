using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// A document a step runs (a record whose events are loaded, a metric that is calculated),
    /// by id and name; for a record also the data source its events are read from (empty: the
    /// record's own).
    /// </summary>
    [DataContract]
    [Serializable]
    public class ExecutionStepItem
    {
        public ExecutionStepItem()
        {
        }

        public ExecutionStepItem(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember, XmlAttribute]
        public Guid Id { get; set; }

        [DataMember, XmlAttribute]
        public string Name { get; set; }

        [DataMember, XmlAttribute]
        public Guid ConnectionId { get; set; }

        [DataMember, XmlAttribute]
        public string ConnectionName { get; set; }
    }
}
