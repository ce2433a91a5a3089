using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A user filter: the admin queries that return, per user, the values he may see, read
    /// from the source connection.
    /// </summary>
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "Filter")]
    [DataContract]
    [Serializable]
    public class Filter : InsightObject
    {
        public Filter()
        {
        }

        public Filter(Guid id, string name, Guid sourceId)
        {
            Id = id;
            Name = name;
            SourceId = sourceId;
        }

        /// <summary>
        /// Connection the queries run on.
        /// </summary>
        [DataMember]
        public Guid SourceId { get; set; }

        [DataMember]
        public List<AdminQuery> Queries { get; set; } = new List<AdminQuery>();
    }
}
