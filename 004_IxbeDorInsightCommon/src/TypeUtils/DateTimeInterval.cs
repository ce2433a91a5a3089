/*
 * Time interval stored as two tick counts, where 1900-01-01 and 3000-01-01 act as open ends: any
 * From at or before the first, or To at or after the second, counts as infinite. Equality and
 * hashing treat all invalid intervals (From >= To) as one value, and treat infinite ends as equal
 * whatever their exact date. The text form is "from|to"; ToString writes it and Parse reads it,
 * falling back to Infinity on bad input. Arithmetic with DateTimeDuration and the intersection
 * operators delegate to AddInterval, Intersect and Intersects.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.TypeUtils;
using Newtonsoft.Json;

namespace IxbeDor.Insight.Common.TypeUtils
{
    [Serializable]
    [DataContract]
    [DebuggerDisplay("{" + nameof(DebuggerDisplay) + "}")]
    public sealed class DateTimeInterval : IEquatable<DateTimeInterval>, IFormattable
    {
        /// <summary>
        /// Set once in the static constructor; the private setters keep them fixed for callers.
        /// </summary>
        public static DateTime InfinityFrom { get; private set; }
        public static DateTime InfinityTo { get; private set; }
        private const int InvalidHashCode = 0;
        private const int InfinityHashCode = 17;
        private const char IntervalSeparator = '|';
        static DateTimeInterval()
        {
            InfinityFrom = new DateTime(1900, 1, 1);
            InfinityTo = new DateTime(3000, 1, 1);
        }

        #region Constructors
        public DateTimeInterval()
            : this(InfinityFrom, InfinityTo)
        { }

        public DateTimeInterval(DateTime from, DateTime to)
            : this(from.Ticks, to.Ticks)
        { }

        public DateTimeInterval(long from, long to)
        {
            FromTicks = from;
            ToTicks = to;
        }
        #endregion

        #region Properties && fields
        /// <summary>
        /// The tick counts are the serialized form for XML and data contracts, while JSON skips
        /// them and writes From and To instead.
        /// </summary>
        [XmlAttribute("FromTicks")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [JsonIgnore]
        [DataMember]
        public long FromTicks { get; set; }

        [XmlAttribute("ToTicks")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [JsonIgnore]
        [DataMember]
        public long ToTicks { get; set; }

        public bool IsInvalid
        {
            // Empty and reversed intervals are both invalid; for example, From = To.
            [DebuggerStepThrough]
            get => From >= To;
        }

        public bool IsFromInfinity
        {
            [DebuggerStepThrough]
            get => From <= InfinityFrom;
        }

        public bool IsToInfinity
        {
            [DebuggerStepThrough]
            get => To >= InfinityTo;
        }

        public bool IsInfinity
        {
            [DebuggerStepThrough]
            get => this.IsFromInfinity
                && this.IsToInfinity;
        }

        public bool IsAnyInfinity
        {
            [DebuggerStepThrough]
            get => this.IsFromInfinity || this.IsToInfinity;
        }

        /// <summary>
        /// True for a valid interval that is not open on both ends, so a half-open interval still
        /// counts as actual.
        /// </summary>
        public bool IsActual
        {
            [DebuggerStepThrough]
            get => !this.IsInvalid
                && !this.IsInfinity;
        }

        [DebuggerStepThrough]
        public bool IsDifferentYears(int firstMonth)
        {

            // Works on ordered ends, so a reversed interval gives the same answer.
            var earlierDate = (From < To) ? From : To;
            var laterDate = (From < To) ? To : From;

            // Treats the year boundary as the start of firstMonth. With firstMonth 4, November
            // 2020 to February 2021 gives dif 1, 11 < 4 false and 2 >= 4 false, so false; March to
            // May 2020 gives dif 0, 3 < 4 and 5 >= 4, so true.
            var dif = laterDate.Year - earlierDate.Year;
            if (dif > 1) return true;
            if (dif == 1)
                return earlierDate.Month < firstMonth || laterDate.Month >= firstMonth;
            return earlierDate.Month < firstMonth && laterDate.Month >= firstMonth;
        }

        public bool DifferentMonths
        {
            [DebuggerStepThrough]
            get => To.Month != From.Month ||
                To.Year != From.Year;
        }

        public bool DifferentWeeks(DayOfWeek firstDayOfWeek)
        {
            // Maps each end to the start of its week through NearestStartTime with the given first
            // day, then compares the two results.
            var fromWeekStart = TimeIntervalUtils.NearestStartTime(From, ETimeInterval.Week1, firstDayOfWeek);
            var toWeekStart = TimeIntervalUtils.NearestStartTime(To, ETimeInterval.Week1, firstDayOfWeek);

            return fromWeekStart != toWeekStart;
        }

        public bool DifferentDays
        {
            // Built on DifferentMonths so that, for example, 5 January and 5 February count as
            // different days even though Day matches.
            [DebuggerStepThrough]
            get => this.DifferentMonths
                || (To.Day != From.Day);
        }

        public bool DifferentHours
        {
            [DebuggerStepThrough]
            get => this.DifferentDays
                    || (To.Hour != From.Hour);
        }

        public bool DifferentMinutes
        {
            [DebuggerStepThrough]
            get => this.DifferentHours
                    || (To.Minute != From.Minute);
        }

        #endregion

        #region Creation
        public static DateTimeInterval Invalid()
        {
            // From equals To at the lower bound, so IsInvalid holds; GetHashCode checks invalid
            // first, so this hashes to 0 even though the interval is also from-infinite.
            return new DateTimeInterval(InfinityFrom, InfinityFrom);
        }

        public static DateTimeInterval Infinity()
        {
            return new DateTimeInterval();
        }

        public static DateTimeInterval Create(
            DateTime? from,
            DateTime? to)
        {
            // A null end becomes the matching infinite bound; for example, Create(null, d) is open
            // on the left.
            return new DateTimeInterval(
                from ?? InfinityFrom,
                to ?? InfinityTo);
        }

        public static DateTimeInterval Create(DateTime from, bool fromSpecified, DateTime to, bool toSpecified)
        {
            return new DateTimeInterval(
                fromSpecified ? from : InfinityFrom,
                toSpecified ? to : InfinityTo
            );
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return ToString(null, formatProvider);
        }

        [XmlIgnore]
        [JsonProperty]
        public DateTime From
        {
            [DebuggerStepThrough]
            get => new DateTime(FromTicks);
            set => FromTicks = value.Ticks;
        }

        [XmlIgnore]
        [JsonProperty]
        public DateTime To
        {
            [DebuggerStepThrough]
            get => new DateTime(ToTicks);
            set => ToTicks = value.Ticks;
        }

        public TimeSpan Duration
        {
            [DebuggerStepThrough]
            get => To - From;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebuggerDisplay
        {
            [DebuggerStepThrough]
            get
            {
                // Picks "Invalid: " when applicable, otherwise the infinite label, otherwise
                // nothing.
                var invalid = (this.IsInvalid ? "Invalid: " : null)
                                ?? (this.IsInfinity ? "Infinity: " : null);
                return invalid + ToString();
            }
        }

        public static DateTimeInterval Parse(string value, IFormatProvider formatProvider = null)
        {
            var fmtProvider = formatProvider ?? CultureInfo.InvariantCulture;

            if (!String.IsNullOrEmpty(value))
            {
                // Expects exactly one '|' separator, for example "01/01/2020 00:00:00|02/01/2020
                // 00:00:00" in invariant culture. Null, empty, extra parts or an unparseable side
                // all fall through to Infinity.
                var range = value.Split(IntervalSeparator);
                if (range != null && range.Length == 2)
                {
                    if (DateTime.TryParse(range[0], fmtProvider, DateTimeStyles.None, out DateTime from)
                        && DateTime.TryParse(range[1], fmtProvider, DateTimeStyles.None, out DateTime to)
                        )
                    {
                        return new DateTimeInterval(from, to);
                    }
                }
            }

            return Infinity();
        }

        public DateTimeInterval Clone()
        {
            return new DateTimeInterval(From, To);
        }

        public DateTimeInterval Change(DateTime from, DateTime to)
        {
            return new DateTimeInterval(from, to);
        }

        /// <summary>
        /// True when the moment lies in the interval: From included, To excluded.
        /// </summary>
        public bool Contains(DateTime value)
        {
            // Half-open on the ticks, so intervals [a, b) and [b, c) never share a moment.
            return FromTicks <= value.Ticks && value.Ticks < ToTicks;
        }

        #endregion

        #region Overrides of Objects

        private static int RotateRight(int value, int places)
        {
            // Masks the count to 0..31 like an int shift; a count of zero returns the value
            // unchanged.
            if ((places = places & 0x1f) == 0)
            {
                return value;
            }

            // An arithmetic right shift of Int32.MinValue fills the top places bits with ones,
            // marking where the wrapped low bits land; for value 3 and places 1 the result is
            // 0x80000001.
            var changebits = Int32.MinValue >> (places - 1);
            return ((value >> places) & ~(changebits)) | ((value << (32 - places)) & changebits);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DateTimeInterval);
        }

        public override int GetHashCode()
        {
            if (this.IsInvalid)
            {
                return InvalidHashCode;
            }

            if (this.IsInfinity)
            {
                return InfinityHashCode;
            }

            // An infinite end hashes as the constant 17, so two intervals that Equals treats as
            // equal because both are open on that side also hash alike.
            int hashFrom = (this.IsFromInfinity)
                ? InfinityHashCode
                : this.From.GetHashCode();

            int hashTo = (this.IsToInfinity)
                ? InfinityHashCode
                : this.To.GetHashCode();

            return hashFrom ^ RotateRight(hashTo, 1);
        }

        public override string ToString()
        {
            return ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region IEquatable<DateTimeInterval> Members

        public bool Equals(DateTimeInterval other)
        {
            // The == operator routes through static object.Equals, which compares references and
            // nulls first, so this check does not recurse.
            if (other == (DateTimeInterval)null)
            {
                return false;
            }

            // All invalid intervals compare equal to each other, whatever their ticks.
            if (other.IsInvalid)
            {
                return this.IsInvalid;
            }

            if (other.IsInfinity)
            {
                return this.IsInfinity;
            }

            // For a left-open other, only the To ends must match; for example, (1800-01-01, X)
            // equals (1900-01-01, X).
            if (other.IsFromInfinity)
            {
                return this.IsFromInfinity
                       && other.To == this.To;
            }

            if (other.IsToInfinity)
            {
                return this.IsToInfinity
                       && other.From == this.From;
            }

            return !this.IsFromInfinity
                && !this.IsToInfinity
                && other.From == this.From
                && other.To == this.To;
        }
        #endregion

        #region IFormattable Members

        public string ToString(string format, IFormatProvider formatProvider = null)
        {
            // A null format gives the general DateTime pattern, for example "01/01/2020 00:00:00"
            // with the invariant culture, which Parse reads back.
            var culture = formatProvider ?? CultureInfo.InvariantCulture;

            return String.Concat(
                From.ToString(format, culture),
                IntervalSeparator,
                To.ToString(format, culture)
            );
        }

        #endregion

        #region Operators
        public static bool operator ==(DateTimeInterval left, DateTimeInterval right)
        {
            // Static object.Equals handles nulls first, so null == null is true and a null on one
            // side is false, before Equals(object) is called.
            return Equals(left, right);
        }

        public static bool operator !=(DateTimeInterval left, DateTimeInterval right)
        {
            return !(left == right);
        }

        public static DateTimeInterval operator *(DateTimeInterval left, DateTimeInterval right)
        {
            return left.Intersect(right);
        }

        public static bool operator ^(DateTimeInterval left, DateTimeInterval right)
        {
            return left.Intersects(right);

        }

        public static DateTimeInterval operator +(DateTimeInterval value, DateTimeDuration duration)
        {
            // A null interval or duration leaves the value unchanged instead of throwing.
            if (value == (DateTimeInterval)null
                || duration == (DateTimeDuration)null)
            {
                return value;
            }

            return value.AddInterval(duration);
        }

        public static DateTimeInterval operator +(DateTimeDuration duration, DateTimeInterval value)
        {
            return value + duration;
        }

        public static DateTimeInterval operator -(DateTimeInterval value, DateTimeDuration duration)
        {
            // Subtraction negates the duration with DateTimeDuration's unary minus and reuses
            // addition.
            return value + (-duration);
        }

        public static DateTimeInterval operator -(DateTimeDuration duration, DateTimeInterval value)
        {
            return value - duration;
        }
        #endregion
    }
}
