using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A manifest of pre-aggregations on the nodes: the node plans (NodeObjectPlan) whose
    /// ParentId is this object; only an active manifest is used.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MapAggregation")]
    public class MapAggregation : InsightObject
    {
        [DataMember]
        public bool IsActive { get; set; }
    }
}
