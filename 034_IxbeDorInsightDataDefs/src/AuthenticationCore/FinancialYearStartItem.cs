using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The month a calendar's financial year starts with (FinancialYear.YearsStarts).
    /// </summary>
    [DataContract]
    [Serializable]
    public class FinancialYearStartItem
    {
        [DataMember]
        public Guid CalendarId { get; set; }

        /// <summary>
        /// 1 (January) to 12.
        /// </summary>
        [DataMember]
        public int Month { get; set; } = FinancialYear.DefaultFinancialYearStart;
    }
}
