/*
 * Represents an immutable span made of a Frequency unit and a signed count, and serializes it
 * under the names "Frequency" and "Length" for both DataContract and Json.NET. Equality compares
 * both parts. The operators shift DateTime values by a period; every subtraction is done by adding
 * the negated period, and nullable dates pass null through unchanged. Adding an integer changes
 * only the count and keeps the frequency.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// The struct is readonly, so every arithmetic operator below builds a new value rather than
    /// changing an existing one.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [Serializable]
    [DebuggerDisplay("{ToString(), nq}")]
    public readonly struct DateTimePeriod : IEquatable<DateTimePeriod>
    {
        [SuppressMessage("ReSharper", "PrivateFieldCanBeConvertedToLocalVariable")]
        [DataMember(Name = "Frequency"), JsonProperty(PropertyName = "Frequency")]
        private readonly Frequency frequency;

        [DataMember(Name = "Length"), JsonProperty(PropertyName = "Length")]
        private readonly int length;

        /// <summary>
        /// The length defaults to 1 and has no range check, so zero and negative counts are
        /// accepted as given.
        /// </summary>
        public DateTimePeriod(Frequency frequency, int length = 1)
            : this()
        {
            this.frequency = frequency;
            this.length = length;
        }

        public Frequency Frequency => this.frequency;

        public int Length => this.length;

        /// <summary>
        /// A default(DateTimePeriod) has Length 0, so it reports empty whatever its Frequency
        /// holds.
        /// </summary>
        public bool IsEmpty => this.Length == 0;

        public override bool Equals(object obj)
        {
            return obj is DateTimePeriod period && this.Equals(period);
        }

        public override int GetHashCode()
        {
            return this.Length | ((int) this.Frequency >> 29);
        }

        public override string ToString()
        {
            return this.Length + " " + this.Frequency;
        }

        /// <summary>
        /// Both parts must match, so periods that differ only in unit are unequal, as are periods
        /// that differ only in count.
        /// </summary>
        public bool Equals(DateTimePeriod other)
        {
            return (other.Frequency == this.Frequency) && (other.Length == this.Length);
        }

        public static bool operator ==(DateTimePeriod left, DateTimePeriod right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DateTimePeriod left, DateTimePeriod right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Negation flips the sign of the count and keeps the unit; for example, a count of 3
        /// becomes -3. All the date subtraction operators rely on this.
        /// </summary>
        public static DateTimePeriod operator -(DateTimePeriod value)
        {
            return new DateTimePeriod(value.Frequency, -value.Length);
        }

        /// <summary>
        /// Passes the work to the DateTime Add overload that takes a period; each of the other date
        /// operators ends up here.
        /// </summary>
        public static DateTime operator +(DateTime value, DateTimePeriod period)
        {
            return value.Add(period);
        }

        public static DateTime operator +(DateTimePeriod period, DateTime date)
        {
            return date + period;
        }

        public static DateTime operator -(DateTime date, DateTimePeriod period)
        {
            return date + (-period);
        }

        public static DateTime operator -(DateTimePeriod period, DateTime date)
        {
            return date - period;
        }

        /// <summary>
        /// A null date stays null; any other date is shifted exactly as in the non-nullable
        /// operator.
        /// </summary>
        public static DateTime? operator +(DateTime? value, DateTimePeriod period)
        {
            if (value == null)
                return null;
            return value.Value + period;
        }

        public static DateTime? operator +(DateTimePeriod period, DateTime? date)
        {
            return date + period;
        }

        public static DateTime? operator -(DateTime? date, DateTimePeriod period)
        {
            return date + (-period);
        }

        public static DateTime? operator -(DateTimePeriod period, DateTime? date)
        {
            return date - period;
        }

        /// <summary>
        /// Adding zero returns the same value. Otherwise only the count changes: a period of count
        /// 3 minus 5 becomes period + (-5), which gives count -2.
        /// </summary>
        public static DateTimePeriod operator +(DateTimePeriod period, int length)
        {
            if (length == 0)
                return period;
            return new DateTimePeriod(period.Frequency, period.Length + length);
        }

        public static DateTimePeriod operator +(int length, DateTimePeriod period)
        {
            return period + length;
        }

        public static DateTimePeriod operator -(DateTimePeriod period, int length)
        {
            return period + (-length);
        }

        public static DateTimePeriod operator -(int length, DateTimePeriod period)
        {
            return period - length;
        }

        /// <summary>
        /// A null or zero amount leaves the period as it is. Because negating a null int? gives
        /// null, subtracting null also returns the period unchanged.
        /// </summary>
        public static DateTimePeriod operator +(DateTimePeriod period, int? length)
        {
            if ((length != null) && (length != 0))
                return new DateTimePeriod(period.Frequency, period.Length + length.Value);
            return period;
        }

        public static DateTimePeriod operator +(int? length, DateTimePeriod period)
        {
            return period + length;
        }

        public static DateTimePeriod operator -(DateTimePeriod period, int? length)
        {
            return period + (-length);
        }

        public static DateTimePeriod operator -(int? length, DateTimePeriod period)
        {
            return period - length;
        }
    }
}
