using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A calculation node: its host and port and what it offers (processors, memory).
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "NodeObject")]
    public class NodeObject : InsightObject
    {
        /// <summary>
        /// Names of the object types describing nodes and what runs on them.
        /// </summary>
        public static readonly List<string> NodeObjectTypes = new List<string>
        {
            "NodeObject", "NodeObjectPlan", "NodeOptimizationPlan", "MapAggregation"
        };

        [DataMember]
        public string Host { get; set; }

        /// <summary>
        /// Port of the node's service; the default port is used when UseDefaultPort is set or no
        /// port is given.
        /// </summary>
        [DataMember]
        public int? Port { get; set; }

        [DataMember]
        public bool UseDefaultPort { get; set; } = true;

        [DataMember]
        public bool Disable { get; set; }

        [DataMember]
        public int? ProcessorCount { get; set; }

        /// <summary>
        /// Memory available on the node, in bytes.
        /// </summary>
        [DataMember]
        public long? AvailableMemory { get; set; }
    }
}
