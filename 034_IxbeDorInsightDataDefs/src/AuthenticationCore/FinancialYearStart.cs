using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The month (1-12) the financial year starts in for one calendar.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FinancialYearStart
    {
        [DataMember]
        public Guid CalendarId { get; set; }

        [DataMember]
        public int Month { get; set; }
    }
}
