using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The administration's financial year settings (one document, category "FinancialYear", made
    /// by 008's update from the old "FinancialYearStart" filter): the start month of each calendar,
    /// the default one, and optionally a query on an admin connection that reads a user's start.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FinancialYear")]
    public class FinancialYear : InsightObject
    {
        /// <summary>
        /// The start month when nothing else is set: January (the calendar year).
        /// </summary>
        public const int DefaultFinancialYearStart = 1;

        /// <summary>
        /// Key of the start read by the query (a user's FinancialYearStartFromQuery) among the
        /// calendars' starts: the id of the document 008 creates.
        /// </summary>
        public static readonly Guid FinancialYearStartQueryId = new Guid("{9947ce92-637e-4504-9899-6a005dbf48ab}");

        private List<FinancialYearStartItem> _yearsStarts = new List<FinancialYearStartItem>();
        private List<AdminQuery> _queries = new List<AdminQuery>();

        public FinancialYear()
        {
        }

        /// <summary>
        /// The start month of each calendar.
        /// </summary>
        [DataMember]
        public List<FinancialYearStartItem> YearsStarts
        {
            get { return _yearsStarts; }
            set { _yearsStarts = value ?? new List<FinancialYearStartItem>(); }
        }

        /// <summary>
        /// The calendar whose start is the default one (Guid.Empty: none, DefaultFinancialYearStart).
        /// </summary>
        [DataMember]
        public Guid DefaultFinanicalYearStartId { get; set; }

        /// <summary>
        /// A user's start month is read by Queries on the connection QuerySourceId.
        /// </summary>
        [DataMember]
        public bool FinancialYearIsDefinedByQuery { get; set; }

        [DataMember]
        public Guid QuerySourceId { get; set; }

        [DataMember]
        public List<AdminQuery> Queries
        {
            get { return _queries; }
            set { _queries = value ?? new List<AdminQuery>(); }
        }
    }
}
