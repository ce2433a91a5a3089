using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// One query of a filter or role, for one database type and authentication type (null
    /// for any).
    /// </summary>
    [DataContract]
    [Serializable]
    public class AdminQuery
    {
        public AdminQuery()
        {
        }

        public AdminQuery(EDatabaseType? databaseType, EAuthenticationType? authenticationType, string query)
        {
            DatabaseType = databaseType;
            AuthenticationType = authenticationType;
            Query = query;
        }

        [XmlIgnore, IgnoreDataMember]
        public EDatabaseType? DatabaseType { get; set; }

        /// <summary>
        /// Stored form of DatabaseType: the enum member's name, null for any database.
        /// </summary>
        [DataMember]
        public string DatabaseTypeName
        {
            get { return DatabaseType?.ToString(); }
            set { DatabaseType = string.IsNullOrEmpty(value) ? (EDatabaseType?)null : (EDatabaseType)Enum.Parse(typeof(EDatabaseType), value); }
        }

        [DataMember]
        public string Query { get; set; }

        [DataMember]
        public EAuthenticationType? AuthenticationType { get; set; }

        /// <summary>
        /// The query written for a database and authentication type: an exact match first, then one
        /// that leaves the authentication type open, then one that leaves the database type open,
        /// then one that leaves both open (null if none).
        /// </summary>
        internal static string Find(IEnumerable<AdminQuery> queries, EDatabaseType databaseType, EAuthenticationType authenticationType)
        {
            var candidates = (queries ?? Enumerable.Empty<AdminQuery>()).Where(item => item != null).ToList();
            var query = candidates.FirstOrDefault(item => item.DatabaseType == databaseType && item.AuthenticationType == authenticationType)
                ?? candidates.FirstOrDefault(item => item.DatabaseType == databaseType && item.AuthenticationType == null)
                ?? candidates.FirstOrDefault(item => item.DatabaseType == null && item.AuthenticationType == authenticationType)
                ?? candidates.FirstOrDefault(item => item.DatabaseType == null && item.AuthenticationType == null);
            return query?.Query;
        }
    }
}
