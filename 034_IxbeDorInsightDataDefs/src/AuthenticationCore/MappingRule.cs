using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// How one user value (id, name, e-mail… by Key) is found at login: from a session property,
    /// or by a query (one text per database type) against the source SourceId.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MappingRule
    {
        private List<TypedQuery> _queries = new List<TypedQuery>();

        /// <summary>
        /// Name of the user value the rule gives.
        /// </summary>
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public EMappingRuleType RuleType { get; set; }

        [DataMember]
        public string SessionProperty { get; set; }

        /// <summary>
        /// Data source the queries run against.
        /// </summary>
        [DataMember]
        public Guid SourceId { get; set; }

        [DataMember]
        public List<TypedQuery> Queries
        {
            get { return _queries; }
            set { _queries = value ?? new List<TypedQuery>(); }
        }

        /// <summary>
        /// The rule gives nothing: no kind, no session property or no query text.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                switch (RuleType)
                {
                    case EMappingRuleType.SessionProperty:
                        return string.IsNullOrEmpty(SessionProperty);
                    case EMappingRuleType.Query:
                        return _queries.All(query => string.IsNullOrEmpty(query.Query));
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Adds the query text for a database type (null: any type).
        /// </summary>
        public void AddQuery(DBCore.EDatabaseType? databaseType, string query)
        {
            _queries.Add(new TypedQuery(databaseType, query));
        }
    }
}
