using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Adapter;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// When an execution plan runs and which period each run loads. Stored in the plan as the
    /// &lt;Scheduling&gt; element: the settings as attributes, the period of an interval schedule as
    /// &lt;SchedulingInterval FromTicks ToTicks&gt; (the form the database updater writes).
    /// Two schedulings are equal when all their settings are.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Scheduling
    {
        private List<long> _times = new List<long>();

        /// <summary>
        /// Off, every IntervalValue IntervalType within SchedulingInterval, or at the Times of day.
        /// </summary>
        [DataMember, XmlAttribute]
        public SchedulingType SheduleType { get; set; }

        [DataMember, XmlAttribute]
        public ETimeInterval IntervalType { get; set; }

        [DataMember, XmlAttribute]
        public int IntervalValue { get; set; }

        /// <summary>
        /// An interval schedule runs from From (the first run) and, within a day, until To.
        /// </summary>
        [DataMember]
        public DateTimeInterval SchedulingInterval { get; set; }

        /// <summary>
        /// Times of day (ticks of a TimeSpan) of a schedule in time.
        /// </summary>
        [DataMember]
        public List<long> Times
        {
            get { return _times; }
            set { _times = value ?? new List<long>(); }
        }

        /// <summary>
        /// The period starts where the last load ended; otherwise ShiftToDateValue
        /// ShiftToDateType before its end.
        /// </summary>
        [DataMember, XmlAttribute]
        public bool UseFromDateAsUsual { get; set; } = true;

        [DataMember, XmlAttribute]
        public int ShiftToDateValue { get; set; }

        [DataMember, XmlAttribute]
        public ETimeInterval ShiftToDateType { get; set; }

        /// <summary>
        /// The period ends at the run time; otherwise as ToDateOption says (rounded down to
        /// RoundToDate, or open into the future).
        /// </summary>
        [DataMember, XmlAttribute]
        public bool UseToDateAsUsual { get; set; } = true;

        [DataMember, XmlAttribute]
        public EToDateOption ToDateOption { get; set; }

        [DataMember, XmlAttribute]
        public ETimeInterval RoundToDate { get; set; }

        /// <summary>
        /// A run that loads no row keeps the previous from date.
        /// </summary>
        [DataMember, XmlAttribute]
        public bool KeepDate { get; set; }

        /// <summary>
        /// What the next run's from date is taken from (the time of the last loaded event, or the
        /// previous batch's time).
        /// </summary>
        [DataMember, XmlAttribute]
        public FileProcessor.LastEventTime SaveLastEventTimeAsFrom { get; set; }

        [DataMember, XmlAttribute]
        public bool CancelExecutionIfAnyStepFails { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Scheduling;
            return other != null
                && SheduleType == other.SheduleType && IntervalType == other.IntervalType && IntervalValue == other.IntervalValue
                && Equals(SchedulingInterval?.FromTicks, other.SchedulingInterval?.FromTicks)
                && Equals(SchedulingInterval?.ToTicks, other.SchedulingInterval?.ToTicks)
                && Times.SequenceEqual(other.Times)
                && UseFromDateAsUsual == other.UseFromDateAsUsual && ShiftToDateValue == other.ShiftToDateValue && ShiftToDateType == other.ShiftToDateType
                && UseToDateAsUsual == other.UseToDateAsUsual && ToDateOption == other.ToDateOption && RoundToDate == other.RoundToDate
                && KeepDate == other.KeepDate && SaveLastEventTimeAsFrom == other.SaveLastEventTimeAsFrom
                && CancelExecutionIfAnyStepFails == other.CancelExecutionIfAnyStepFails;
        }

        public override int GetHashCode()
        {
            return ((int)SheduleType * 397) ^ ((int)IntervalType * 31) ^ IntervalValue;
        }
    }
}
