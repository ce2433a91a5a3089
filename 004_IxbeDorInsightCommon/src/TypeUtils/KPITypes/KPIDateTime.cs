/*
 * Value wrapper around a tick count that converts to and from DateTime and does arithmetic and
 * comparison directly on ticks. Subtraction returns the difference as a KPIDateTime, so points in
 * time and durations share one type. Equality, hashing and ordering all use the tick value alone.
 */
using System;

namespace IxbeDor.Insight.Common.TypeUtils.KPITypes
{
    [Serializable]
    public struct KPIDateTime: IComparable
    {
        private long _ticks;

        public KPIDateTime(DateTime dateTime)
        {
            _ticks = dateTime.Ticks;
        }

        public KPIDateTime(long ticks)
        {
            _ticks = ticks;
        }

        /// <summary>
        /// Zero ticks, which is also the default(KPIDateTime) value.
        /// </summary>
        public static readonly KPIDateTime Empty = new KPIDateTime(0);

        #region Operators

        public static KPIDateTime operator -(KPIDateTime a, KPIDateTime b)
        {
            return new KPIDateTime(a.Ticks - b.Ticks);
        }

        public static KPIDateTime operator +(KPIDateTime a, KPIDateTime b)
        {
            return new KPIDateTime(a.Ticks + b.Ticks);
        }

        /// <summary>
        /// Multiplication and division treat both sides as plain numbers. Dividing by a zero-tick
        /// value throws DivideByZeroException.
        /// </summary>
        public static KPIDateTime operator *(KPIDateTime a, KPIDateTime b)
        {
            return new KPIDateTime(a.Ticks * b.Ticks);
        }

        public static KPIDateTime operator /(KPIDateTime a, KPIDateTime b)
        {
            return new KPIDateTime(a.Ticks / b.Ticks);
        }
        
        /// <summary>
        /// Integer division truncates, so 10 ticks divided by 3 gives 3.
        /// </summary>
        public static KPIDateTime operator /(KPIDateTime a, long b)
        {
            return new KPIDateTime(a.Ticks / b);
        }

        public static bool operator >(KPIDateTime a, KPIDateTime b)
        {
            return a.Ticks > b.Ticks;
        }

        public static bool operator <(KPIDateTime a, KPIDateTime b)
        {
            return a.Ticks < b.Ticks;
        }

        public static bool operator ==(KPIDateTime a, KPIDateTime b)
        {
            return a.Ticks == b.Ticks;
        }

        public static bool operator !=(KPIDateTime a, KPIDateTime b)
        {
            return a.Ticks != b.Ticks;
        }

        public static explicit operator long(KPIDateTime a)
        {
            return a.Ticks;
        }

        /// <summary>
        /// The conversion to float keeps about 7 significant digits, so large tick counts lose
        /// precision.
        /// </summary>
        public static explicit operator float(KPIDateTime a)
        {
            return a.Ticks;
        }

        public static implicit operator KPIDateTime(DateTime a)
        {
            return new KPIDateTime(a);
        }

        /// <summary>
        /// new DateTime throws ArgumentOutOfRangeException for negative ticks, such as a negative
        /// difference from subtraction, or for ticks beyond DateTime.MaxValue.
        /// </summary>
        public static implicit operator DateTime(KPIDateTime a)
        {
            return new DateTime(a.Ticks);            
        }

        #endregion

        #region Properties

        public long Ticks
        {
            get { return _ticks; }
        }

        #endregion

        #region Overridden members

        public override string ToString()
        {
            return _ticks.ToString();
        }

        public override bool Equals(object obj)
        {
            // Only a boxed KPIDateTime can be equal; a boxed DateTime with the same ticks is not.
            if (obj == null ||  obj.GetType() != GetType() || _ticks.Equals(((KPIDateTime)obj).Ticks) == false)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return _ticks.GetHashCode();
        }

        #endregion

        public static explicit operator KPIDateTime(long a)
        {
            return new KPIDateTime(a);
        }

        public int CompareTo(KPIDateTime dest)
        {
            return Ticks.CompareTo(dest.Ticks);
        }

        /// <summary>
        /// Null or any other type returns 1, so it sorts before this value instead of throwing.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || obj.GetType() != typeof (KPIDateTime))
                return 1;

            return CompareTo((KPIDateTime) obj);
        }
    }
}
