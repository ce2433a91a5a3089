using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A driver (filter) group shared by all projects; a local group applies only to the view it
    /// is used in.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "GlobalDriverGroup")]
    public class GlobalDriverGroup : InsightObject, IDriverGroup
    {
        [DataMember]
        public bool IsLocal { get; set; }
    }
}
