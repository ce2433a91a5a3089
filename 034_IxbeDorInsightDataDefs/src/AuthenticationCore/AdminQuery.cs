using System;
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
    }
}
