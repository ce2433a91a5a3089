using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A date whose working time differs from the schedule: closed, or open for TimeInterval.
    /// </summary>
    [DataContract]
    [Serializable]
    public class CalendarException
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public bool Closed { get; set; }

        [DataMember]
        public TimeInterval TimeInterval { get; set; }
    }
}
