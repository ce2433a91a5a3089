using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DBCore;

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

        /// <summary>
        /// Whether the values the filter's queries return on several connections are merged (else the
        /// first connection that returns values gives them).
        /// </summary>
        [DataMember]
        public bool MergeValues { get; set; }

        /// <summary>
        /// The filter's query for a database and authentication type (null if none fits).
        /// </summary>
        public string FindQuery(EDatabaseType databaseType, EAuthenticationType authenticationType)
        {
            return AdminQuery.Find(Queries, databaseType, authenticationType);
        }

        /// <summary>
        /// Whether the filter has a query to run (its values then come from a connection).
        /// </summary>
        public bool HasQuery()
        {
            return Queries != null && Queries.Any(query => !String.IsNullOrEmpty(query.Query));
        }
    }
}
