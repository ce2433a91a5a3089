/*
 * A calendar stored as an InsightObject. It holds a weekly main schedule, temporary schedules
 * bounded by their From and To dates, dated exceptions, and the time it was last changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [DataContract]
    [Serializable]
    public class CalendarObject : InsightObject
    {
        /// <summary>
        /// Starts with no weekday intervals, and the lists start empty.
        /// </summary>
        [DataMember]
        public CalendarSchedule MainSchedule { get; set; } = new CalendarSchedule();

        [DataMember]
        public List<CalendarSchedule> TempSchedules { get; set; } = new List<CalendarSchedule>();

        [DataMember]
        public List<CalendarException> Exceptions { get; set; } = new List<CalendarException>();

        [DataMember]
        public DateTime LastModificationDate { get; set; }
    }
}
