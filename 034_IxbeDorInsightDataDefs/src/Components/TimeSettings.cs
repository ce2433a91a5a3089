/*
 * Holds the time-range settings of a component as a serializable data contract. The range is
 * either a relative duration or a fixed interval, plus options for rounding, the financial or
 * custom calendar, a metric, a record field and preloading. ChartDateType decides which of the two
 * ranges GetTimeIntervalType reads its granularity from. Equals and GetHashCode look at only six
 * members: duration, interval, record field, the to-current-date flag, metric id and chart date
 * type. Two instances that differ only in other settings, such as rounding, calendar or preload,
 * therefore count as equal and hash alike.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public class TimeSettings
    {
        #region Private fields
        /// <summary>
        /// With the default OnGoing, GetTimeIntervalType reads Duration rather than Interval until
        /// ChartDateType is changed.
        /// </summary>
        private EChartDateType _chartDateType = EChartDateType.OnGoing;
        /// <summary>
        /// Defaults to one unit of ETimeInterval.Default, so Duration is non-null on a freshly
        /// constructed instance. The field initializer runs per instance, so each object gets its
        /// own duration to mutate.
        /// </summary>
        private DateTimeDuration _duration = new DateTimeDuration(1, ETimeInterval.Default);
        private DateTimeInterval _interval = new DateTimeInterval();
        private DocumentReference<Metric> _metric;
        private bool _toCurrentDate;
        private string _recordFieldId;
        private bool _useCalendarYear;
        private bool _previous;
        private ETimeInterval _roundTimeIntervalType = ETimeInterval.Default;
        private ETimeInterval _roundEndPointTimeIntervalType = ETimeInterval.Default;
        private int _preloadDuration;
        private bool _customTimeSettings;
        private bool _ignoreTimeFilter;

        #endregion Private fields

        #region Public Constructors
        public TimeSettings()
        {
        }

        /// <summary>
        /// Only replaces the interval; ChartDateType stays OnGoing, so GetTimeIntervalType keeps
        /// returning the duration's type until ChartDateType is set to DateRange.
        /// </summary>
        public TimeSettings(long fromTicks, long toTicks)
        {
            _interval = new DateTimeInterval(fromTicks, toTicks);
        }

        public TimeSettings(DateTime from, DateTime to)
            : this(from.Ticks, to.Ticks)
        {
        }

        public TimeSettings(DateTime from, DateTime to, ETimeInterval intervalType)
            : this(from, to)
        {
            // Mutates the per-instance default duration created by the field initializer; the
            // duration's length stays 1.
            _duration.IntervalType = intervalType;
        }
        #endregion Public Constructors

        #region Public Properties

        [DisplayName("Custom time settings")]
        [DataMember]
        public bool CustomTimeSettings
        {
            get
            {
                return _customTimeSettings;
            }

            set
            {
                _customTimeSettings = value;
            }
        }

        [DataMember]
        [DisplayName("Preload duration")]
        public int PreloadDuration
        {
            get
            {
                return _preloadDuration;
            }

            set
            {
                _preloadDuration = value;
            }
        }

        [DisplayName("Duration type")]
        [DataMember]
        public EChartDateType ChartDateType
        {
            get
            {
                return _chartDateType;
            }

            set
            {
                _chartDateType = value;
            }
        }

        [DataMember]
        [DisplayName("Use calendar year")]
        public bool UseCalendarYear
        {
            get
            {
                return _useCalendarYear;
            }

            set
            {
                _useCalendarYear = value;
            }
        }

        /// <summary>
        /// Financial year start chosen for this component (a FinancialYearStart id); null: the
        /// user's default.
        /// </summary>
        [DataMember]
        [DisplayName("Financial year start")]
        public Guid? FinancialYearStartId { get; set; }

        /// <summary>
        /// Defaults to None; this enum-typed rounding setting is serialized alongside
        /// RoundTimeIntervalType, which holds an ETimeInterval instead.
        /// </summary>
        [DisplayName("Rounding start point interval type")]
        [DataMember]
        public ERoundIntervalType RoundIntervalType { get; set; } = ERoundIntervalType.None;

        [DisplayName("Rounding end point interval type")]
        [DataMember]
        public ERoundIntervalType RoundEndPointIntervalType { get; set; } = ERoundIntervalType.None;

        [DataMember]
        [DisplayName("Interval")]
        public DateTimeInterval Interval
        {
            get
            {
                return _interval;
            }

            set
            {
                _interval = value;
            }
        }

        [DataMember]
        [DisplayName("Duration")]
        public DateTimeDuration Duration
        {
            get
            {
                return _duration;
            }

            set
            {
                _duration = value;
            }
        }

        [DisplayName("Metric")]
        [DataMember]
        [CustomEditor(EPropertyGridEditorType.DocumentsField, "metric")]
        public DocumentReference<Metric> Metric
        {
            get
            {
                return _metric;
            }

            set
            {
                _metric = value;
            }
        }

        /// <summary>
        /// Used by Equals and GetHashCode, so metrics are compared by the id returned from
        /// Metric.Id() rather than by reference object.
        /// </summary>
        public Guid MetricId => Metric.Id();

        /// <summary>
        /// Custom calendar (admin calendar object) the component's time intervals follow; null for
        /// the ordinary calendar.
        /// </summary>
        [DataMember]
        public DocumentReference<IxbeDor.Insight.DataDefs.AuthenticationCore.CalendarObject> Calendar { get; set; }

        /// <summary>
        /// How records are matched to the time interval (by start, end or overlap).
        /// </summary>
        [DataMember]
        public EIntervalMatching IntervalMatching { get; set; }

        [DataMember]
        [DisplayName("To current time")]
        public bool ToCurrentDate
        {
            get { return _toCurrentDate; }
            set { _toCurrentDate = value; }
        }

        [DataMember]
        [DisplayName("Record field")]
        public string RecordFieldId
        {
            get
            {
                return _recordFieldId;
            }

            set
            {
                _recordFieldId = value;
            }
        }

        [DataMember]
        [DisplayName("Round start point time interval type")]
        public ETimeInterval RoundTimeIntervalType
        {
            get
            {
                return _roundTimeIntervalType;
            }

            set
            {
                _roundTimeIntervalType = value;
            }
        }

        [DataMember]
        [DisplayName("Round end point time interval type")]
        public ETimeInterval RoundEndPointTimeIntervalType
        {
            get
            {
                return _roundEndPointTimeIntervalType;
            }

            set
            {
                _roundEndPointTimeIntervalType = value;
            }
        }

        /// <summary>
        /// Serialized with the data contract but hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public bool Previous
        {
            get
            {
                return _previous;
            }

            set
            {
                _previous = value;
            }
        }

        /// <summary>
        /// Hidden from the property grid and skipped by XmlSerializer, yet still written by
        /// data-contract serialization.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [Browsable(false)]
        public bool IgnoreTimeFilter
        {
            get
            {
                return _ignoreTimeFilter;
            }

            set
            {
                _ignoreTimeFilter = value;
            }
        }

        #endregion Public Properties

        #region Public members
        /// <summary>
        /// Picks the granularity source by chart date type: the four relative types return
        /// Duration.IntervalType, and DateRange asks Interval.GetIntervalType(). Any ChartDateType
        /// value not listed in the switch falls through to the ArgumentOutOfRangeException.
        /// </summary>
        public ETimeInterval GetTimeIntervalType()
        {
            switch (ChartDateType)
            {
                case EChartDateType.OnGoing:
                case EChartDateType.LastToCurrentTime:
                case EChartDateType.LastToAvailableKpiDate:
                case EChartDateType.MetricOnGoing:
                    return Duration.IntervalType;

                case EChartDateType.DateRange:
                    return Interval.GetIntervalType();
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Null and same-reference checks come first, so comparing with null is false and comparing
        /// with itself is true without touching any field.
        /// </summary>
        public bool Equals(TimeSettings other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals tolerates null fields on either side; two null record field
            // ids compare equal.
            return Equals(other._duration, _duration)
                   && Equals(other._interval, _interval)
                   && Equals(other._recordFieldId, _recordFieldId)
                   && other._toCurrentDate.Equals(_toCurrentDate)
                   && other.MetricId.Equals(MetricId)
                   && Equals(other._chartDateType, _chartDateType);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a derived type never equals a
            // TimeSettings through this overload, which keeps equality symmetric.
            if (obj.GetType() != typeof(TimeSettings))
            {
                return false;
            }

            return Equals((TimeSettings)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 chain wrap on overflow instead of throwing when
            // the build uses checked arithmetic. The six members combined are the same ones Equals
            // compares, so equal instances produce equal hashes.
            unchecked
            {
                // A null duration, interval or record field id contributes 0. Each later step
                // folds in one member: with a duration hash d and an interval hash i, the result
                // becomes (d * 397) ^ i.
                int result = _duration != null ? _duration.GetHashCode() : 0;
                result = (result * 397) ^ (_interval != null ? _interval.GetHashCode() : 0);
                result = (result * 397) ^ (_recordFieldId != null ? _recordFieldId.GetHashCode() : 0);
                result = (result * 397) ^ _toCurrentDate.GetHashCode();
                result = (result * 397) ^ MetricId.GetHashCode();
                result = (result * 397) ^ _chartDateType.GetHashCode();
                return result;
            }
        }
        #endregion  Public members
    }
}
