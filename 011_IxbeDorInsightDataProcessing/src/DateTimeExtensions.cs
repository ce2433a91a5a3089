/*
 * Extension helpers for date and time values: absolute values of time spans, min, max and
 * truncation of DateTime, mapping between Frequency and ETimeInterval, conversion between the
 * DateTimeRange and DateTimePeriod structs and the DateTimeInterval and DateTimeDuration classes,
 * set operations on ranges, and calendar arithmetic. An open range bound is null on DateTimeRange
 * and an infinity sentinel on DateTimeInterval, and the conversions translate between the two.
 * Nullable overloads pass null through and otherwise call the non-nullable ones. Single-date
 * containment and the default overlap test treat a range's right bound as exclusive.
 */
using System;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing
{
    public static class DateTimeExtensions
    {
        #region Absolute Value Extensions

        public static TimeSpan Abs(this TimeSpan value)
        {
            // Negating TimeSpan.MinValue has no positive counterpart and throws OverflowException.
            return value >= TimeSpan.Zero ? value : -value;
        }

        public static TimeSpan? Abs(this TimeSpan? value)
        {
            return value.HasValue ? value.Value.Abs() : (TimeSpan?) null;
        }

        #endregion

        #region Date and Time Range Extensions

        public static DateTime Max(this DateTime left, DateTime right)
        {
            // On a tie the left argument is returned.
            return left >= right ? left : right;
        }

        public static DateTime? Max(this DateTime? left, DateTime? right)
        {
            // Unlike Envelop's needs elsewhere, a null on either side yields null rather than the
            // other value, so callers wanting an open bound to lose must substitute first, as
            // Intersect does.
            return left.HasValue && right.HasValue ? Max(left.Value, right.Value) : (DateTime?) null;
        }

        public static DateTime Min(this DateTime left, DateTime right)
        {
            return left <= right ? left : right;
        }

        public static DateTime? Min(this DateTime? left, DateTime? right)
        {
            return left.HasValue && right.HasValue ? Min(left.Value, right.Value) : (DateTime?) null;
        }

        public static DateTime Truncate(this DateTime dateTime, TimeSpan timeSpan)
        {
            // Rounds down to a whole multiple of timeSpan counted from DateTime.MinValue, e.g.
            // 10:47 with a 15 minute span loses 2 minutes and becomes 10:45; a zero span returns
            // the input unchanged because the modulo would divide by zero.
            return timeSpan == TimeSpan.Zero ? dateTime : dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }

        #endregion

        #region Frequency Extensions

        public static ETimeInterval ToTimeInterval(this Frequency value)
        {
            // Each Frequency maps to the one-unit ETimeInterval of the same unit; ToFrequency
            // below is the exact inverse, and any value outside these eight throws.
            switch (value)
            {
                case Frequency.Seconds:
                    return ETimeInterval.Second1;
                case Frequency.Minutes:
                    return ETimeInterval.Minute1;
                case Frequency.Hours:
                    return ETimeInterval.Hour1;
                case Frequency.Days:
                    return ETimeInterval.Day1;
                case Frequency.Weeks:
                    return ETimeInterval.Week1;
                case Frequency.Months:
                    return ETimeInterval.Month1;
                case Frequency.Quarters:
                    return ETimeInterval.Quarter1;
                case Frequency.Years:
                    return ETimeInterval.Year1;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);
            }
        }

        public static ETimeInterval? ToTimeInterval(this Frequency? value)
        {
            return value.HasValue ? value.Value.ToTimeInterval() : (ETimeInterval?) null;
        }

        public static Frequency ToFrequency(this ETimeInterval value)
        {
            // Only the one-unit intervals map back; any other ETimeInterval value falls to the
            // default branch and throws.
            switch (value)
            {
                case ETimeInterval.Second1:
                    return Frequency.Seconds;
                case ETimeInterval.Minute1:
                    return Frequency.Minutes;
                case ETimeInterval.Hour1:
                    return Frequency.Hours;
                case ETimeInterval.Day1:
                    return Frequency.Days;
                case ETimeInterval.Week1:
                    return Frequency.Weeks;
                case ETimeInterval.Month1:
                    return Frequency.Months;
                case ETimeInterval.Quarter1:
                    return Frequency.Quarters;
                case ETimeInterval.Year1:
                    return Frequency.Years;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);
            }
        }

        public static Frequency? ToFrequency(this ETimeInterval? value)
        {
            return value.HasValue ? value.Value.ToFrequency() : (Frequency?) null;
        }

        #endregion

        #region Type Conversion Extensions
        
        public static DateTimeInterval ToInterval(this DateTimeRange value)
        {
            // Null bounds become the interval's infinity sentinels, and ToRange turns those
            // sentinels back into null, so a round trip keeps open sides open.
            return new DateTimeInterval(value.Left ?? DateTimeInterval.InfinityFrom,
                value.Right ?? DateTimeInterval.InfinityTo);
        }

        public static DateTimeInterval ToInterval(this DateTimeRange? value)
        {
            return value?.ToInterval();
        }

        public static DateTimeRange ToRange(this DateTimeInterval value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return new DateTimeRange(value.From != DateTimeInterval.InfinityFrom ? value.From : (DateTime?) null,
                value.To != DateTimeInterval.InfinityTo ? value.To : (DateTime?) null);
        }

        public static DateTimeRange? ToNullableRange(this DateTimeInterval value)
        {
            return value != null ? value.ToRange() : (DateTimeRange?)null;
        }

        public static DateTimeDuration ToDuration(this DateTimePeriod value)
        {
            // The period's Length becomes the duration's interval count, with the unit taken from
            // the frequency mapping above.
            ETimeInterval intervalType = value.Frequency.ToTimeInterval();
            return new DateTimeDuration(value.Length, intervalType);
        }

        public static DateTimeDuration ToDuration(this DateTimePeriod? value)
        {
            return value?.ToDuration();
        }

        public static DateTimePeriod ToPeriod(this DateTimeDuration value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return new DateTimePeriod(value.IntervalType.ToFrequency(), value.IntervalCount);
        }

        public static DateTimePeriod? ToNullablePeriod(this DateTimeDuration value)
        {
            // A null or empty duration gives null instead of reaching ToPeriod, which would throw
            // on null.
            return value.IsNullOrEmpty() ? (DateTimePeriod?)null : value.ToPeriod();
        }

        #endregion

        #region Date and Time Range Operation Extensions

        public static DateTimeRange Intersect(this DateTimeRange first, DateTimeRange second)
        {
            // An infinite range leaves the other range as the intersection.
            if (first.IsInfinity)
                return second;
            if (second.IsInfinity)
                return first;

            // Max and Min on nullable values return null when either side is null, so an open
            // bound is first replaced by the other range's bound; the result is open on a side
            // only when both ranges are.
            DateTime? fromDate = Max(first.Left ?? second.Left, second.Left ?? first.Left);
            DateTime? toDate = Min(first.Right ?? second.Right, second.Right ?? first.Right);

            return new DateTimeRange(fromDate, toDate);
        }

        public static bool Intersects(this DateTimeRange first, DateTimeRange second, bool includeRight = false)
        {
            // Both bounds must be set for a side to rule out overlap, so an open bound never makes
            // the ranges disjoint. For [1,5) and [5,9), first.Right 5 <= second.Left 5 returns
            // false; with includeRight the test is 5 < 5, so the ranges count as touching and the
            // result is true.
            if (includeRight && first.Left != null && second.Right != null && first.Left > second.Right ||
                !includeRight && first.Left != null && second.Right != null && first.Left >= second.Right)
                return false;

            if (includeRight && first.Right != null && second.Left != null && first.Right < second.Left ||
                !includeRight && first.Right != null && second.Left != null && first.Right <= second.Left)
                return false;

            return true;
        }

        public static bool Includes(this DateTimeRange first, DateTimeRange second)
        {
            // An infinite second range fits only in an infinite first. On each side, an open first
            // bound covers anything, while a closed one needs a closed second bound within it, so
            // [2,8] includes [3,8] but not [3, open).
            return
                first.IsInfinity ||
                                !second.IsInfinity &&
                                (first.IsLeftInfinity || !second.IsLeftInfinity && first.Left.Value <= second.Left.Value) &&
                                (first.IsRightInfinity || !second.IsRightInfinity && first.Right.Value >= second.Right.Value);
        }

        public static bool Includes(this DateTimeRange range, DateTime date)
        {
            // The left bound is inclusive and the right exclusive: a date equal to Right is
            // outside.
            return (range.IsLeftInfinity || range.Left <= date) && (range.IsRightInfinity || date < range.Right);
        }

        public static DateTimeRange Envelop(this DateTimeRange first, DateTimeRange second)
        {
            // The nullable Min and Max return null when either side is null, so an open bound on
            // either range makes that side of the result open.
            DateTime? fromDate = Min(first.Left, second.Left);
            DateTime? toDate = Max(first.Right, second.Right);

            return new DateTimeRange(fromDate, toDate);
        }

        public static DateTimeRange Union(this DateTimeRange first, DateTimeRange second)
        {
            // An infinite range absorbs the other, and an empty range contributes nothing.
            if (first.IsInfinity)
                return first;

            if (second.IsInfinity)
                return second;

            if (first.IsEmpty)
                return second;

            if (second.IsEmpty)
                return first;

            // For disjoint ranges the result also covers the gap between them, e.g. [1,3) and
            // [5,7) give [1,7).
            return first.Envelop(second);
        }

        public static DateTime Add(this DateTime value, Frequency frequency, int length = 1)
        {
            // A zero length returns before the frequency is examined, so an unknown frequency does
            // not throw in that case.
            if (length == 0)
                return value;
            switch (frequency)
            {
                case Frequency.Seconds:
                    return value.AddSeconds(length);
                case Frequency.Minutes:
                    return value.AddMinutes(length);
                case Frequency.Hours:
                    return value.AddHours(length);
                case Frequency.Days:
                    return value.AddDays(length);
                case Frequency.Weeks:
                    // Weeks become seven days and quarters three months; AddMonths and AddYears
                    // clamp to the last day of a shorter month, so Jan 31 plus one month lands on
                    // Feb 28 or 29. Negative lengths move backward.
                    return value.AddDays(7 * length);
                case Frequency.Months:
                    return value.AddMonths(length);
                case Frequency.Quarters:
                    return value.AddMonths(3 * length);
                case Frequency.Years:
                    return value.AddYears(length);
                default:
                    throw new ArgumentOutOfRangeException(nameof(frequency), frequency, null);
            }
        }

        public static DateTime Add(this DateTime value, DateTimePeriod period)
        {
            return value.Add(period.Frequency, period.Length);
        }

        public static DateTimeRange Add(this DateTimeRange value, Frequency frequency, int length = 1)
        {
            // Each bound shifts by the same amount; a null bound stays null, so an open side stays
            // open.
            DateTime? left = value.Left?.Add(frequency, length);
            DateTime? right = value.Right?.Add(frequency, length);
            return new DateTimeRange(left, right);
        }

        public static DateTimeRange Add(this DateTimeRange value, DateTimePeriod period)
        {
            return value.Add(period.Frequency, period.Length);
        }

        public static bool IsNullOrEmpty(this DateTimeRange? value)
        {
            // A null value counts as empty.
            return value?.IsEmpty ?? true;
        }

        public static bool IsNullOrEmpty(this DateTimePeriod? value)
        {
            return value?.IsEmpty ?? true;
        }

        #endregion
    }
}
