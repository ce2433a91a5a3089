using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// What a node keeps of a project document: the period (From–To) at a frequency, the
    /// dimension values it is limited to, its time fields and how deep it is indexed. ParentId is
    /// the manifest (MapAggregation) it belongs to.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "NodeObjectPlan")]
    public class NodeObjectPlan : InsightObject
    {
        private List<Guid> _nodes = new List<Guid>();

        /// <summary>
        /// Ids of the nodes (NodeObject) the plan runs on.
        /// </summary>
        [DataMember]
        public List<Guid> Nodes
        {
            get { return _nodes; }
            set { _nodes = value ?? new List<Guid>(); }
        }

        [DataMember]
        public ProjectDocumentReference DocumentReference { get; set; }

        [DataMember]
        public DateTime? From { get; set; }

        [DataMember]
        public DateTime? To { get; set; }

        [DataMember]
        public ETimeInterval Frequency { get; set; }

        [DataMember]
        public int? IndexingDepth { get; set; }

        [DataMember]
        public DimensionFilterValues[] DimensionItems { get; set; } = new DimensionFilterValues[0];

        [DataMember]
        public string[] TimeFields { get; set; } = new string[0];

        [DataMember]
        public bool Disable { get; set; }
    }
}
