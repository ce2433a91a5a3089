/*
 * Describes one dimension chosen for clustering. It holds the data series the dimension reads,
 * identified by SeriesId, whether the dimension counts toward cluster power, and which time-grid
 * breakdowns (hours, date, day of week, week of year) are switched on.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.ClusterAnalysis
{
    [DataContract]
    public class ClusterDimensionDefinition
    {
        private Guid _seriesId;
        private bool _isPowerCalculatedByThisDimension;
        private bool _useTimeGridInformation;
        private bool _timeGridHours;
        private bool _timeGridDate;
        private bool _timeGridDayOfWeek;
        private bool _timeGridWeekOfYear;

        [DataMember]
        public Guid SeriesId
        {
            get { return _seriesId; }
            set { _seriesId = value; }
        }
        
        [DataMember()]
        public bool IsPowerCalculatedByThisDimension
        {
            get { return _isPowerCalculatedByThisDimension; }
            set { _isPowerCalculatedByThisDimension = value; }
        }
        
        /// <summary>
        /// UseTimeGridInformation is stored separately from the four grid flags. Nothing in this
        /// class ties them together, so a grid flag can be true while this flag is false.
        /// </summary>
        [DataMember]
        public bool UseTimeGridInformation
        {
            get { return _useTimeGridInformation; }
            set { _useTimeGridInformation = value; }
        }

        [DataMember]
        public  bool TimeGridHours
        {
            get { return _timeGridHours; }
            set { _timeGridHours = value; }
        }

        [DataMember]
        public bool TimeGridDate
        {
            get { return _timeGridDate; }
            set { _timeGridDate = value; }
        }

        [DataMember]
        public bool TimeGridDayOfWeek
        {
            get { return _timeGridDayOfWeek; }
            set { _timeGridDayOfWeek = value; }
        }

        [DataMember]
        public bool TimeGridWeekOfYear
        {
            get { return _timeGridWeekOfYear; }
            set { _timeGridWeekOfYear = value; }
        }
    }
}
