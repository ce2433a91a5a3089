using System;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Time-of-day.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public readonly struct TimeOfDay : IEquatable<TimeOfDay>, IComparable<TimeOfDay>, IComparable
    {
        /// <summary>
        /// Shared by TryParse and ToString, so ToString output always parses back: hour 9, minute 5
        /// is written as "09:05" and read back as 9 and 5. Changing it changes both the text format
        /// and which existing strings parse.
        /// </summary>
        private const char Separator = ':';

        /// <summary>
        /// Hour
        /// </summary>
        [DataMember(Name = nameof(Hour), EmitDefaultValue = false)]
        [JsonProperty(PropertyName = nameof(Hour))]
        private readonly int hour;

        /// <summary>
        /// Minute
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty(PropertyName = nameof(Minute))]
        private readonly int minute;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOfDay"/> structure with the specified hour, and minute.
        /// </summary>
        /// <param name="hour">The hour (0-23).</param>
        /// <param name="minute">The minute (0-59).</param>
        public TimeOfDay(int hour, int minute = 0)
        {
            // The hour range stops at 23, so an end-of-day value such as "24:00" cannot be built.
            // default(TimeOfDay) is 00:00 and passes both checks.
            if (hour < 0 || hour > 23)
            {
                throw new ArgumentOutOfRangeException(nameof(hour), hour, "hour < 0 || hour > 23");
            }

            // Minute must stay below 60. Value also relies on it staying under 64, so that it fits
            // in six bits.
            if (minute < 0 || minute > 59)
            {
                throw new ArgumentOutOfRangeException(nameof(minute), minute, "minute < 0 || minute > 59");
            }

            // Fields are assigned only after both checks pass. Data contract deserialization
            // writes the fields without calling this constructor, so the checks do not run there.
            // Because EmitDefaultValue is false, a zero hour or minute is left out of data
            // contract output and read back as zero.
            this.hour = hour;
            this.minute = minute;
        }

        /// <summary>
        /// Gets a hour.
        /// </summary>
        public int Hour => hour;

        /// <summary>
        /// Gets a minute.
        /// </summary>
        public int Minute => minute;

        /// <summary>
        /// Packs the hour above the six low bits that hold the minute. 59 fits in six bits (maximum
        /// 63), so the two never overlap and the values order by hour, then minute. Example: 13:45
        /// gives 13 * 64 + 45 = 877. The largest value, 23:59, gives 1531, so GetHashCode is
        /// distinct for every time of day.
        /// </summary>
        private int Value => ((Hour << 6) | Minute);

        /// <summary>
        /// Converts the string to its time-of-day equivalent.
        /// </summary>
        /// <param name="value">A string to convert.</param>
        /// <param name="provider">An object that supplies culture-specific formatting information about the string to convert.</param>
        /// <returns>A time-of-day equivalent of string (<paramref name="value" />).</returns>
        public static TimeOfDay Parse(string value, IFormatProvider provider = null)
        {
            // Any text that TryParse rejects, including null or empty input, surfaces here as a
            // FormatException with no message.
            if (!TryParse(value, provider, out TimeOfDay result))
            {
                throw new FormatException();
            }

            return result;
        }

        /// <summary>
        /// Converts the string to its time-of-day equivalent. A return value indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="value">A string to convert.</param>
        /// <param name="result">When this method returns, contains the time-of-day equivalent of <paramref name="value" />, if <paramref name="value" /> has been successfully parsed.</param>
        /// <returns><see langword="true"/> if <paramref name="value" /> has been successfully parsed; otherwise, <see langword="false"/>.</returns>
        public static bool TryParse(string value, out TimeOfDay result) => TryParse(value, null, out result);

        /// <summary>
        /// Converts the string to its time-of-day equivalent. A return value indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="value">A string to convert.</param>
        /// <param name="provider">An object that supplies culture-specific formatting information about the string to convert.</param>
        /// <param name="result">When this method returns, contains the time-of-day equivalent of <paramref name="value" />, if <paramref name="value" /> has been successfully parsed.</param>
        /// <returns><see langword="true"/> if <paramref name="value" /> has been successfully parsed; otherwise, <see langword="false"/>.</returns>
        public static bool TryParse(string value, IFormatProvider provider, out TimeOfDay result)
        {
            // Null and empty input return false rather than throwing.
            if (!string.IsNullOrEmpty(value))
            {
                // Exactly one separator is allowed, so "12:30:00" splits into three parts and is
                // rejected. NumberStyles.Integer accepts surrounding white space and a leading
                // sign, so " 9 : 05 " parses as 09:05. A null provider means the current culture's
                // number format.
                string[] parts = value.Split(Separator);
                if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.Integer, provider, out int hour) && int.TryParse(parts[1], NumberStyles.Integer, provider, out int minute)
                    && hour >= 0 && hour <= 23 && minute >= 0 && minute <= 59)
                {
                    result = new TimeOfDay(hour, minute);
                    return true;
                }
            }

            // On failure the result is 00:00, the same value that "00:00" parses to, so only the
            // return value tells the two apart.
            result = default;
            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" />, is equal to the current <see cref="TimeOfDay" />.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with the current <see cref="TimeOfDay" />.</param>
        /// <returns>
        ///   <see langword="true" /> if the specified <see cref="Object" /> is equal to the current <see cref="TimeOfDay" />; otherwise, <see langword="false"/>.
        /// </returns>
        public override bool Equals(object obj) => obj is TimeOfDay other && Equals(other);

        /// <summary>
        /// Returns a hash code value for this instance.
        /// </summary>
        /// <returns>
        /// A hash code value for this instance.
        /// </returns>
        public override int GetHashCode() => Value;

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() => Hour.ToString("00") + Separator + Minute.ToString("00");

        /// <summary>
        /// Adds the component of time-of-day (<paramref name="time"/>) to an instance of type <see cref="DateTime"/> (<paramref name="dateTime"/>).
        /// </summary>
        /// <param name="dateTime">The <see cref="DateTime"/>.</param>
        /// <param name="time">The <see cref="TimeOfDay"/>.</param>
        /// <returns>The result.</returns>
        public static DateTime Add(DateTime dateTime, TimeOfDay time) => dateTime.AddMinutes((time.Hour * 60) + time.Minute);

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///   <see langword="true" /> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <see langword="false"/>.
        /// </returns>
        public bool Equals(TimeOfDay other) => (other.Hour == Hour) && (other.Minute == Minute);

        /// <summary>
        /// Implemented explicitly so that the typed CompareTo is preferred. Null or any other type
        /// throws ArgumentException instead of sorting.
        /// </summary>
        int IComparable.CompareTo(object obj) => obj is TimeOfDay other ? CompareTo(other) : throw new ArgumentException("Argument is not the same type as this instance.", nameof(obj));

        /// <summary>Compares the current object with another object of the same type.</summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This object is less than the <paramref name="other" /> parameter.Zero This object is equal to <paramref name="other" />. Greater than zero This object is greater than <paramref name="other" />.</returns>
        public int CompareTo(TimeOfDay other) => Value.CompareTo(other.Value);

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The identical indicator.</returns>
        public static bool operator ==(TimeOfDay left, TimeOfDay right) => left.Equals(right);

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The different indicator.</returns>
        public static bool operator !=(TimeOfDay left, TimeOfDay right) => !(left == right);

        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of operator.</returns>
        public static bool operator <(TimeOfDay left, TimeOfDay right) => left.CompareTo(right) < 0;

        /// <summary>
        /// Implements the operator &gt;.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of operator.</returns>
        public static bool operator >(TimeOfDay left, TimeOfDay right) => left.CompareTo(right) > 0;

        /// <summary>
        /// Implements the operator &lt;=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of operator.</returns>
        public static bool operator <=(TimeOfDay left, TimeOfDay right) => !(left > right);

        /// <summary>
        /// Implements the operator &gt;=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of operator.</returns>
        public static bool operator >=(TimeOfDay left, TimeOfDay right) => !(left < right);

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of operator.</returns>
        public static DateTime operator +(TimeOfDay left, DateTime right) => Add(right, left);

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of operator.</returns>
        public static DateTime operator +(DateTime left, TimeOfDay right) => Add(left, right);
    }
}
