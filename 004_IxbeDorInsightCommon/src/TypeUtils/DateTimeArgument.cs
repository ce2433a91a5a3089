/*
 * Immutable bundle of date/time formatting inputs: a value, duration and frequency kinds, an
 * interval, a format type, a calendar-year flag, a first month and a format name.
 */
using System;

namespace IxbeDor.Insight.Common.TypeUtils
{
    public class DateTimeArgument
    {
        #region Fields
        public readonly ETimeInterval DurationType;
        public readonly ETimeInterval FrequencyType;
        public readonly DateTimeInterval Interval;
        public readonly DateTime DateTime;
        public readonly EDateTimeFormatType DateTimeFormatType;
        public readonly bool UseCalendarYear;
        public readonly int FirstMonth;

        public readonly String FormatName = String.Empty;
        #endregion

        #region Constructors
        public DateTimeArgument(ETimeInterval durationType, ETimeInterval frequencyType, DateTimeInterval interval,
                                DateTime dateTime, EDateTimeFormatType dateTimeFormatType, bool useCalendarYear, int firstMonth,
                                String formatName = "")
        {
            DurationType = durationType;
            FrequencyType = frequencyType;
            // A bounded interval is narrowed by passing minus half a second to AddTo; an infinite
            // one is kept as is.
            Interval = TypeUtilsExtensions.IsInfinity(interval) ? interval : TypeUtilsExtensions.AddTo(interval, -TimeSpan.FromSeconds(0.5));
            DateTime = dateTime;
            DateTimeFormatType = dateTimeFormatType;
            UseCalendarYear = useCalendarYear;
            FirstMonth = firstMonth;
            FormatName = formatName;
        }

        /// <summary>
        /// Shorthand for a single value: default kinds, an infinite interval (which the main
        /// constructor leaves untouched), Long format, calendar year starting at month 1, and
        /// format name "Full".
        /// </summary>
        public DateTimeArgument(DateTime dateTime, String formatName = "Full")
            : this(ETimeInterval.Default, ETimeInterval.Default, DateTimeInterval.Infinity(), dateTime,
            EDateTimeFormatType.Long, true, 1, formatName)
        {
        }
        #endregion
    }
}
