using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.TypeUtils
{
    /// <summary>
    /// A length of time counted in calendar intervals (e.g. 3 days, 1 month), so that adding it
    /// follows the calendar rather than a fixed number of ticks. Two durations are equal when their
    /// count and interval type are.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DateTimeDuration : IEquatable<DateTimeDuration>
    {
        public static DateTimeDuration Empty => new DateTimeDuration(0, ETimeInterval.Default);

        public DateTimeDuration()
        {
        }

        public DateTimeDuration(ETimeInterval intervalType) : this(1, intervalType)
        {
        }

        public DateTimeDuration(int intervalCount, ETimeInterval intervalType)
        {
            IntervalCount = intervalCount;
            IntervalType = intervalType;
        }

        public DateTimeDuration(DateTimeDuration value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            IntervalCount = value.IntervalCount;
            IntervalType = value.IntervalType;
        }

        [DataMember]
        public int IntervalCount { get; set; }

        [DataMember]
        public ETimeInterval IntervalType { get; set; }

        /// <summary>
        /// True when the duration counts no intervals (see IsNullOrEmpty).
        /// </summary>
        public bool IsEmpty => IntervalCount == 0 || IntervalType == ETimeInterval.Default;

        public DateTimeDuration Clone()
        {
            return new DateTimeDuration(this);
        }

        public static DateTimeDuration operator -(DateTimeDuration value)
        {
            return value == null ? null : new DateTimeDuration(-value.IntervalCount, value.IntervalType);
        }

        /// <summary>
        /// The same interval type with count intervals fewer (3 days - 1 is 2 days).
        /// </summary>
        public static DateTimeDuration operator -(DateTimeDuration value, int count)
        {
            return value == null ? null : new DateTimeDuration(value.IntervalCount - count, value.IntervalType);
        }

        /// <summary>
        /// The date moved forward by the duration along the calendar.
        /// </summary>
        public static DateTime operator +(DateTime date, DateTimeDuration duration)
        {
            if (duration == null)
                throw new ArgumentNullException(nameof(duration));

            return date.AddInterval(duration.IntervalType, duration.IntervalCount);
        }

        public static DateTime operator +(DateTimeDuration duration, DateTime date)
        {
            return date + duration;
        }

        /// <summary>
        /// The date moved back by the duration along the calendar.
        /// </summary>
        public static DateTime operator -(DateTime date, DateTimeDuration duration)
        {
            if (duration == null)
                throw new ArgumentNullException(nameof(duration));

            return date.AddInterval(duration.IntervalType, -duration.IntervalCount);
        }

        public static bool operator ==(DateTimeDuration left, DateTimeDuration right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(DateTimeDuration left, DateTimeDuration right)
        {
            return !(left == right);
        }

        public bool Equals(DateTimeDuration other)
        {
            return !ReferenceEquals(other, null) && IntervalCount == other.IntervalCount && IntervalType == other.IntervalType;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DateTimeDuration);
        }

        public override int GetHashCode()
        {
            return (IntervalCount * 397) ^ (int)IntervalType;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", IntervalCount, IntervalType);
        }
    }

    public static class DateTimeDurationExtensions
    {
        /// <summary>
        /// True for a missing duration and for one that counts no intervals.
        /// </summary>
        public static bool IsNullOrEmpty(this DateTimeDuration value)
        {
            return value == null || value.IsEmpty;
        }
    }
}
