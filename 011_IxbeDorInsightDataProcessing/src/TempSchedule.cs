using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Associates a <see cref="Schedule "/> with a <see cref="DateTimeRange"/> thereby
    /// providing day/time information for a given range.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class TempSchedule
    {
        /// <summary>
        /// Two instances are equal when their date ranges are equal and their schedules are equal
        /// under Schedule's own comparer.
        /// </summary>
        static TempSchedule()
        {
            EqualityComparer = new ComparerBuilder<TempSchedule>()
                .AddEquality(item => item.DateRange)
                .AddEquality(item => item.Schedule, Schedule.EqualityComparer)
                .ToEqualityComparer();
        }

        /// <summary>
        /// The parameterless constructor still creates a schedule, so Schedule is never null after
        /// construction.
        /// </summary>
        public TempSchedule()
        {
            Schedule = new Schedule();
        }

        /// <summary>
        /// Both arguments are optional: a default range, and a schedule built from the given
        /// day-to-time pairs, which may be null.
        /// </summary>
        public TempSchedule(DateTimeRange range = default(DateTimeRange), IEnumerable<KeyValuePair<DayOfWeek, TimeRange?>> schedule = null)
        {
            DateRange = range;
            Schedule = new Schedule(schedule);
        }

        public static EqualityComparer<TempSchedule> EqualityComparer { get; private set; }

        [DataMember]
        [JsonProperty]
        public DateTimeRange DateRange { get; set; }

        [DataMember]
        [JsonProperty]
        public Schedule Schedule { get; private set; }

        /// <summary>
        /// Returns a detached clone of the item.
        /// </summary>
        public TempSchedule Clone()
        {
            // A new Schedule is built from the current one, so changes to the clone's schedule do
            // not reach this instance.
            return new TempSchedule(DateRange, Schedule);
        }

        /// <summary>
        /// Returns a detached clone of the item with a new date range
        /// </summary>
        public TempSchedule Clone(DateTimeRange range)
        {
            return new TempSchedule(range, Schedule);
        }
    }
}
