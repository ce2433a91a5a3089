using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// When the financial year starts: a start month per calendar (YearsStarts, the default one under
    /// DefaultFinanicalYearStartId), or per user from the admin queries run on QuerySourceId.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FinancialYear", IsSingleton = true)]
    public class FinancialYear : InsightObject
    {
        /// <summary>
        /// The month the financial year starts in when nothing else is set (January).
        /// </summary>
        public const int DefaultFinancialYearStart = 1;

        /// <summary>
        /// The key under which a user's start month read by query stands beside the calendars' ones.
        /// </summary>
        public static readonly Guid FinancialYearStartQueryId = new Guid("{6C2B1D0E-3F4A-4E7B-9C1D-2A5F8E0B7C43}");

        [DataMember]
        public Guid QuerySourceId { get; set; }

        [DataMember]
        public List<AdminQuery> Queries { get; set; } = new List<AdminQuery>();

        [DataMember]
        public List<FinancialYearStart> YearsStarts { get; set; } = new List<FinancialYearStart>();

        [DataMember]
        public Guid DefaultFinanicalYearStartId { get; set; }

        /// <summary>
        /// Whether the start month is read per user by the admin queries.
        /// </summary>
        public bool FinancialYearIsDefinedByQuery
        {
            get { return Queries != null && Queries.Any(query => !string.IsNullOrWhiteSpace(query?.Query)); }
        }

        /// <summary>
        /// The query that reads a user's start month for a database and authentication type.
        /// </summary>
        public string GetFinancialYearQuery(EDatabaseType databaseType, EAuthenticationType authenticationType)
        {
            return AdminQuery.Find(Queries, databaseType, authenticationType);
        }
    }
}
