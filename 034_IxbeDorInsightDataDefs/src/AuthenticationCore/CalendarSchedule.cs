using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Weekly working time of a calendar: one interval per weekday, null for a day off. From/To
    /// bound a temporary schedule; the main schedule leaves them unused.
    /// </summary>
    [DataContract]
    [Serializable]
    public class CalendarSchedule
    {
        [DataMember]
        public Dictionary<DayOfWeek, TimeInterval> DayOfWeekIntervals { get; set; } = new Dictionary<DayOfWeek, TimeInterval>();

        [DataMember]
        public DateTime From { get; set; }

        [DataMember]
        public DateTime To { get; set; }
    }
}
