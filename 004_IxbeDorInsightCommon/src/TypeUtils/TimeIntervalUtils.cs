/*
 * Provides calendar arithmetic on DateTime values keyed by ETimeInterval: snapping a date back to
 * the start of its second, minute, hour, day, week, month, quarter or year, moving dates by whole
 * intervals, measuring interval lengths in ticks, and counting or classifying the intervals
 * between two dates. NearestStartTime is the alignment entry point; GetPeriodStart and
 * GetPeriodEnd pair its result with GetAlignedIntervalTicks, while IntervalEnd and every
 * AddInterval overload go through MoveTimeInterval. Week alignment takes a caller-chosen first
 * day, and year and quarter alignment can follow a financial year start. The only shared state is
 * FrequencyValues, filled once by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.Common.TypeUtils
{
    public static class TimeIntervalUtils
    {
        /// <summary>
        /// Fills FrequencyValues once, ordered from the shortest interval to the longest;
        /// AsReadOnly wraps the list so callers cannot add or remove entries.
        /// </summary>
        static TimeIntervalUtils()
        {
            var values = new List<ETimeInterval>
            {
                ETimeInterval.Second1, ETimeInterval.Minute1, ETimeInterval.Hour1, ETimeInterval.Day1, 
                ETimeInterval.Week1, ETimeInterval.Month1, ETimeInterval.Quarter1, ETimeInterval.Year1
            };

            FrequencyValues = values.AsReadOnly();
        }

        /// <summary>
        /// Fixed-length step: the seconds become ticks through TicksPerSecond in long arithmetic,
        /// so no calendar rules apply.
        /// </summary>
        private static DateTime GetPeriodEndByPeriodStart(DateTime periodStartTime, long intervalInSeconds)
        {
            var intervalLength = new TimeSpan(intervalInSeconds * TimeSpan.TicksPerSecond);
            return periodStartTime.Add(intervalLength);
        }

        /// <summary>
        /// Second to Day are converted to seconds and added as fixed lengths, while Month, Quarter
        /// and Year use AddMonths so month lengths are respected and the day is clamped (31 Jan
        /// plus one month gives the last day of February). Any other value, including Default,
        /// throws NotImplementedException.
        /// </summary>
        public static DateTime GetPeriodEndByPeriodStart(this DateTime periodStartTime, ETimeInterval interval, int intervalsCount)
        {
            switch (interval)
            {
                case ETimeInterval.Second1:
                    return GetPeriodEndByPeriodStart(periodStartTime, (long)intervalsCount);
                case ETimeInterval.Minute1:
                    return GetPeriodEndByPeriodStart(periodStartTime, intervalsCount * 60L);
                case ETimeInterval.Hour1:
                    return GetPeriodEndByPeriodStart(periodStartTime, intervalsCount * 3600L);
                case ETimeInterval.Day1:
                    return GetPeriodEndByPeriodStart(periodStartTime, intervalsCount * 24L * 3600L);
                case ETimeInterval.Month1:
                    return periodStartTime.AddMonths(intervalsCount);
                case ETimeInterval.Quarter1:
                    return periodStartTime.AddMonths(intervalsCount * 3);
                case ETimeInterval.Year1:
                    return periodStartTime.AddMonths(intervalsCount * 12);
                case ETimeInterval.Week1:
                    return periodStartTime.AddDays(intervalsCount * 7);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the start of a window of intervalsCount intervals that ends with the interval
        /// containing date. Example: Month1, count 3, 15 May 2024 aligns to 1 May,
        /// GetAlignedIntervalTicks gives the 61 days back to 1 Mar, so the result is 1 Mar. A count
        /// of 1 returns the aligned start itself.
        /// </summary>
        public static DateTime GetPeriodStart(this DateTime date, ETimeInterval interval, int intervalsCount, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null)
        {
            var start = NearestStartTime(date, interval, firstDayOfWeek, financialYearStart);
            return start.AddTicks(-GetAlignedIntervalTicks(interval, start, 1 - intervalsCount));
        }

        /// <summary>
        /// Returns the exclusive end of intervalsCount intervals counted forward from the aligned
        /// start. Example: Week1, count 2, Monday first, Wednesday 15 May 2024 aligns to Monday 13
        /// May and ends on 27 May. Because the tick length is absolute, a negative count still
        /// moves forward.
        /// </summary>
        public static DateTime GetPeriodEnd(this DateTime date, ETimeInterval interval, int intervalsCount, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null)
        {
            var start = NearestStartTime(date, interval, firstDayOfWeek, financialYearStart);
            return start.AddTicks(GetAlignedIntervalTicks(interval, start, intervalsCount));
        }

        public static DateTime IntervalStart(this DateTime date, ETimeInterval interval, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null)
        {
            return NearestStartTime(date, interval, firstDayOfWeek, financialYearStart);
        }

        /// <summary>
        /// The end is the start of the following interval, so it is exclusive; for values
        /// NearestStartTime does not handle, the start is the minute and MoveTimeInterval adds five
        /// minutes.
        /// </summary>
        public static DateTime IntervalEnd(this DateTime date, ETimeInterval interval, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null)
        {
            var start = IntervalStart(date, interval, firstDayOfWeek, financialYearStart);
            return start.AddInterval(interval, 1);
        }

        /// <summary>
        /// financialYearStart affects only Year1 and Quarter1 and firstDayOfWeek only Week1;
        /// Default and any unlisted value fall back to the minute start.
        /// </summary>
        public static DateTime NearestStartTime(this DateTime date, ETimeInterval interval, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null)
        {
            switch (interval)
            {
                case ETimeInterval.Year1:
                    return YearStart(date, financialYearStart);
                case ETimeInterval.Quarter1:
                    return QuarterStart(date, financialYearStart);
                case ETimeInterval.Month1:
                    return MonthStart(date);
                case ETimeInterval.Week1:
                    return WeekStart(date, firstDayOfWeek);
                case ETimeInterval.Day1:
                    return DayStart(date);
                case ETimeInterval.Hour1:
                    return HourStart(date);
                case ETimeInterval.Minute1:
                    return MinuteStart(date);
                case ETimeInterval.Second1:
                    return SecondsStart(date, 1);
                default:
                    return MinuteStart(date);
            }
        }

        /// <summary>
        /// Returns aligned interval, measured in ticks of given type
        /// </summary>
        public static long GetAlignedIntervalTicks(ETimeInterval interval, DateTime startTime, int intervalCount)
        {
            DateTime nextTick;

            // Year, Quarter and Month lengths are measured from startTime because they vary (one
            // month from 1 Feb 2024 is 29 days, from 1 Mar it is 31); the rest are fixed. Math.Abs
            // makes every result non-negative, so callers choose the direction. Default and
            // unknown values give five minutes whatever the count.
            switch (interval)
            {
                case ETimeInterval.Year1:
                    nextTick = startTime.AddYears(intervalCount);
                    return Math.Abs(nextTick.Ticks - startTime.Ticks);
                case ETimeInterval.Quarter1:
                    nextTick = startTime.AddMonths(3 * intervalCount);
                    return Math.Abs(nextTick.Ticks - startTime.Ticks);
                case ETimeInterval.Month1:
                    nextTick = startTime.AddMonths(intervalCount);
                    return Math.Abs(nextTick.Ticks - startTime.Ticks);
                case ETimeInterval.Week1:
                    return Math.Abs(TimeSpan.FromDays(7 * intervalCount).Ticks);
                case ETimeInterval.Day1:
                    return Math.Abs(TimeSpan.FromDays(intervalCount).Ticks);
                case ETimeInterval.Hour1:
                    return Math.Abs(TimeSpan.FromHours(intervalCount).Ticks);
                case ETimeInterval.Minute1:
                    return Math.Abs(TimeSpan.FromMinutes(intervalCount).Ticks);
                case ETimeInterval.Second1:
                    return Math.Abs(TimeSpan.FromSeconds(intervalCount).Ticks);
                case ETimeInterval.Default:
                    return Math.Abs(TimeSpan.FromMinutes(5).Ticks);
                default:
                    return Math.Abs(TimeSpan.FromMinutes(5).Ticks);
            }
        }

        /// <summary>
        /// Floors the second to a multiple of secondsInterval, which must be positive: with 15,
        /// second 47 becomes 45. With 1 it only drops the fraction of a second.
        /// </summary>
        private static DateTime SecondsStart(DateTime date, int secondsInterval)
        {
            var result = (int)date.Second / secondsInterval;
            return MinuteStart(date).AddSeconds(result * secondsInterval);
        }

        /// <summary>
        /// Building a new DateTime drops minutes, seconds and fractions, and the result has
        /// DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime HourStart(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
        }

        /// <summary>
        /// Floors the hour to a multiple of hours: with 6, hour 14 gives 14/6 = 2, so 12:00.
        /// </summary>
        private static DateTime HourStart(DateTime date, int hours)
        {
            var result = (int)date.Hour / hours;
            return new DateTime(date.Year, date.Month, date.Day, result * hours, 0, 0);
        }

        private static DateTime MinuteStart(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
        }

        /// <summary>
        /// Floors the minute to a multiple of minutes: with 15, minute 37 becomes 30.
        /// </summary>
        private static DateTime MinuteStart(DateTime date, int minutes)
        {
            var result = (int)date.Minute / minutes;
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, result * minutes, 0);
        }

        /// <summary>
        /// Unlike the constructor-based helpers here, Date keeps the original Kind.
        /// </summary>
        public static DateTime DayStart(DateTime date)
        {
            return date.Date;
        }

        private static DateTime WeekStart(DateTime date, DayOfWeek firstDayOfWeek)
        {
            // Counts the days since the last firstDayOfWeek; adding 7 keeps the value non-negative
            // before the modulo. Monday first and a Sunday: (7 + 0 - 1) % 7 = 6, so it moves back
            // six days.
            var result = (7 + date.DayOfWeek - firstDayOfWeek) % 7;
            return date.Date.AddDays(-result);
        }

        public static DateTime MonthStart(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime QuarterStart(DateTime date, DateTime? yearStart = null)
        {
            var fsdt = yearStart ?? new DateTime(date.Year, 1, 1);
            // intoq is the month, 1 to 3, in which quarters begin within each three-month block;
            // only the month of yearStart matters. An April start gives 1 (quarters in Jan, Apr,
            // Jul, Oct), a February start gives 2 (Feb, May, Aug, Nov).
            var intoq = (fsdt.Month - 1) % 3 + 1;
            // Offsets the month from intoq modulo 12, floors it to a multiple of three and adds
            // intoq back, so mon is always 1 to 12. With intoq 2 and January: (1 - 2 + 12) % 12 =
            // 11, floored to 9, plus 2 gives November.
            var mon = ((((date.Month - intoq) + 12) % 12) / 3) * 3 + intoq;
            // A quarter start more than two months past the date's month lies in the previous
            // year, as with January giving November of the year before.
            var yr = mon - date.Month > 2 ? date.Year - 1 : date.Year;
            return new DateTime(yr, mon, 1);
        }

        public static DateTime YearStart(DateTime date, DateTime? yearStart = null)
        {
            // Without a financial start the year begins on 1 January; the year of the default
            // value is never used.
            var fysd = yearStart ?? new DateTime(2000, 01, 01);
            // Picks the latest occurrence of the start's month and day on or before date: with a 6
            // April start, 10 March 2024 gives 6 April 2023. The time of day is dropped.
            var yr = (fysd.Month > date.Month) || ((fysd.Month == date.Month) && fysd.Day > date.Day) ? date.Year - 1 : date.Year;
            return new DateTime(yr, fysd.Month, fysd.Day);
        }

        public static ETimeInterval GetIntervalType(this DateTimeInterval interval)
        {
            if (interval == null) throw new ArgumentNullException("interval");

            return GetIntervalType(interval.From, interval.To);
        }

        /// <summary>
        /// Tests from the longest interval to the shortest and returns the first that fits whole
        /// between from and to: 1 Jan to 15 Feb fails the three-month test but passes the one-month
        /// test, so Month1.
        /// </summary>
        public static ETimeInterval GetIntervalType(DateTime from, DateTime to)
        {
            if (from.AddYears(1) <= to)
            {
                return ETimeInterval.Year1;
            }

            if (from.AddMonths(3) <= to)
            {
                return ETimeInterval.Quarter1;
            }

            if (from.AddMonths(1) <= to)
            {
                return ETimeInterval.Month1;
            }

            if (from.AddDays(7) <= to)
            {
                return ETimeInterval.Week1;
            }

            if (from.AddDays(1) <= to)
            {
                return ETimeInterval.Day1;
            }

            if (from.AddHours(1) <= to)
            {
                return ETimeInterval.Hour1;
            }

            if (from.AddMinutes(1) <= to)
            {
                return ETimeInterval.Minute1;
            }

            if (from.AddSeconds(1) <= to)
            {
                return ETimeInterval.Second1;
            }

            // Spans shorter than one second, including zero and negative ones, end up here.
            return ETimeInterval.Year1;
        }

        public static long GetIntervalCount(DateTimeInterval interval, ETimeInterval intervalType, bool roundToLeft = false)
        {
            if (interval == null) throw new ArgumentNullException("interval");

            return GetIntervalCount(interval.From, interval.To, intervalType, roundToLeft);
        }

        public static long GetIntervalCount(DateTime from, DateTime to, ETimeInterval intervalType, bool roundToLeft = false)
        {
            // A reversed range counts as zero intervals in both rounding modes.
            if (from > to)
            {
                return 0;
            }

            var diff = to - from;

            // Counts calendar months: months within the boundary year, plus twelve for each full
            // year between, plus one for a partial last month unless rounding left. 10 Jan to 20
            // Mar 2024 gives 2 + 0 + 1 = 3; 15 Nov 2023 to 15 Feb 2025 gives 3 + 12 + 0 = 15.
            Func<long> calcMonths = () =>
                                        {
                                            var yearsEqual = to.Year == from.Year;
                                            var thisYearsMonths = yearsEqual ? to.Month - from.Month : 12 - from.Month + to.Month;
                                            var yearsMonths = ((to.Year - from.Year > 1) ? to.Year - from.Year - 1 : 0) * 12;
                                            var lastMonth = from.Day < to.Day && !roundToLeft ? 1 : 0;
                                            var resultMonths = thisYearsMonths + yearsMonths + lastMonth;

                                            // Comparing against the shorter month length lets a
                                            // month-end date count as complete: 31 Jan to 29 Feb
                                            // 2024 gives minDays 29, so the single month is kept,
                                            // while 10 Jan to 5 Mar drops from 2 to 1.
                                            if (resultMonths >= 1 && roundToLeft)
                                            {
                                                // remove incomplete month
                                                var minDays = Math.Min(DateTime.DaysInMonth(@from.Year, @from.Month), DateTime.DaysInMonth(to.Year, to.Month));
                                                // The last month is dropped only when to has not yet
                                                // reached the day of month of from.
                                                return to.Day < minDays && to.Day < @from.Day ? resultMonths - 1 : resultMonths;
                                            }

                                            return resultMonths;

                                        };
            // Rounding left floors the quotient; otherwise it is ceiled with a minimum of 1, so 90
            // minutes is 1 or 2 hours and equal dates give 0 or 1.
            Func<double, int, long> calcCount = (val, denum) =>
            {
                if (roundToLeft)
                {
                    return (long)Math.Floor(val / denum);
                }

                long result = (long)Math.Ceiling(val / denum);
                return result <= 0 ? 1 : result;
            };

            switch (intervalType)
            {
                case ETimeInterval.Second1:
                    return calcCount(diff.TotalSeconds, 1);
                case ETimeInterval.Minute1:
                    return calcCount(diff.TotalMinutes, 1);
                case ETimeInterval.Hour1:
                    return calcCount(diff.TotalHours, 1);
                case ETimeInterval.Day1:
                    return calcCount(diff.TotalDays, 1);
                case ETimeInterval.Week1:
                    return calcCount(diff.TotalDays, 7);
                case ETimeInterval.Month1:
                    // Month counts skip calcCount, so without rounding left equal dates still give
                    // 0 months here.
                    return calcMonths();
                case ETimeInterval.Quarter1:
                    // Quarters and years divide the month count, which has already had roundToLeft
                    // applied: 14 months gives 5 quarters, or 4 when rounding left.
                    return calcCount(calcMonths(), 3);
                case ETimeInterval.Year1:
                    return calcCount(calcMonths(), 12);
                default:
                    // Unknown intervals are counted in five-minute steps, matching the five-minute
                    // fallback used elsewhere.
                    return calcCount(diff.TotalMinutes, 5);
            }
        }

        /// <summary>
        /// Only the static constructor assigns this.
        /// </summary>
        public static ReadOnlyCollection<ETimeInterval> FrequencyValues { get; private set; }

        public static bool IsWeekend(DateTime dateTime)
        {
            // Saturday and Sunday are fixed here, whatever first day of week other methods are
            // given.
            return dateTime.DayOfWeek == DayOfWeek.Saturday || dateTime.DayOfWeek == DayOfWeek.Sunday;
        }

        public static DateTime AddDateTimeDuration(this DateTime originalTime, DateTimeDuration duration)
        {
            // Because GetAlignedIntervalTicks returns an absolute length, a negative duration
            // count still moves forward, unlike AddInterval; the new DateTime from raw ticks has
            // Kind Unspecified.
            return new DateTime(originalTime.Ticks + GetAlignedIntervalTicks(duration.IntervalType, originalTime, duration.IntervalCount));
        }

        /// <summary>
        /// span is in ticks. Only the Hours, Minutes, Seconds and Milliseconds parts are printed,
        /// and zero hours or minutes are omitted: 1h 2m 3.045s, or 0.250s below a second, with the
        /// culture's currency decimal separator.
        /// </summary>
        public static string TimeRepresentation(long span)
        {
            var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;

            var ts = new TimeSpan(span);

            var h = ts.Hours;
            var m = ts.Minutes;
            var s = ts.Seconds;
            var ms = ts.Milliseconds;

            var sb = new StringBuilder();
            if (h > 0)
            {
                sb.Append(h + "h ");
            }
            if (m > 0)
            {
                sb.Append(m + "m ");
            }
            if (s > 0)
            {
                sb.Append(s + decimalSeparator);
            }
            else
            {
                sb.Append("0" + decimalSeparator);
            }

            // Padding to three digits keeps the fraction correct: 45 ms prints as 045, not 45.
            sb.Append(ms.ToString().PadLeft(3, '0') + "s");

            return sb.ToString();
        }

        /// <summary>
        /// Ignores culture and financial settings: weeks start on Monday ((int)DayOfWeek + 6) % 7
        /// moves Sunday back six days) and quarters on Jan, Apr, Jul and Oct (August gives 7/3*3+1
        /// = 7). Second1, Default and others return the value unchanged.
        /// </summary>
        public static DateTime RoundTo(this DateTime eD, ETimeInterval intervalType)
        {
            switch (intervalType)
            {
                case ETimeInterval.Minute1:
                    return new DateTime(eD.Year, eD.Month, eD.Day, eD.Hour, eD.Minute, 0);
                case ETimeInterval.Hour1:
                    return new DateTime(eD.Year, eD.Month, eD.Day, eD.Hour, 0, 0);
                case ETimeInterval.Day1:
                    return new DateTime(eD.Year, eD.Month, eD.Day, 0, 0, 0);
                case ETimeInterval.Week1:
                    return new DateTime(eD.Year, eD.Month, eD.Day, 0, 0, 0).AddDays(-(((int)eD.DayOfWeek + 6) % 7));
                case ETimeInterval.Month1:
                    return new DateTime(eD.Year, eD.Month, 1, 0, 0, 0);
                case ETimeInterval.Quarter1:
                    return new DateTime(eD.Year, (eD.Month - 1) / 3 * 3 + 1, 1, 0, 0, 0);
                case ETimeInterval.Year1:
                    return new DateTime(eD.Year, 1, 1, 0, 0, 0);
                default:
                    return eD;
            }
        }

        public static long ToJavaScriptMilliseconds(this DateTime dateTime)
        {
            var javaScriptEpoch = new DateTime(1970, 1, 1).Ticks;
            // Ticks since 1 January 1970 divided by 10,000 ticks per millisecond; Kind is not
            // consulted, and integer division truncates toward zero.
            return (dateTime.Ticks - javaScriptEpoch) / 10000;
        }

        public static DateTime MoveTimeInterval(this ETimeInterval interval, int intervalCount, DateTime startTime, bool forward = false)
        {
            // Moves backward unless forward is set; intervalCount's own sign then flips the
            // direction again.
            var multiplier = -1;

            if (forward)
            {
                multiplier = 1;
            }

            switch (interval)
            {
                case ETimeInterval.Year1:
                    return startTime.AddYears(multiplier * intervalCount);
                case ETimeInterval.Quarter1:
                    return startTime.AddMonths(multiplier * 3 * intervalCount);
                case ETimeInterval.Month1:
                    return startTime.AddMonths(multiplier * intervalCount);
                case ETimeInterval.Week1:
                    return startTime.AddDays(multiplier * 7 * intervalCount);
                case ETimeInterval.Day1:
                    return startTime.AddDays(multiplier * intervalCount);
                case ETimeInterval.Hour1:
                    return startTime.AddHours(multiplier * intervalCount);
                case ETimeInterval.Minute1:
                    return startTime.AddMinutes(multiplier * intervalCount);
                case ETimeInterval.Second1:
                    return startTime.AddSeconds(multiplier * intervalCount);
                default:
                    // Unknown intervals always move five minutes and ignore intervalCount.
                    return startTime.AddMinutes(multiplier * 5);
            }
        }

        /// <summary>
        /// Moves the date by a number of calendar intervals; a negative count moves it back.
        /// </summary>
        public static DateTime AddInterval(this DateTime date, ETimeInterval interval, int intervalCount = 1)
        {
            // Forcing forward makes the count's sign alone decide the direction.
            return MoveTimeInterval(interval, intervalCount, date, true);
        }

        /// <summary>
        /// Moves the date by the duration's intervals; a negative count moves it back.
        /// </summary>
        public static DateTime AddInterval(this DateTime date, DateTimeDuration duration)
        {
            if (duration == null)
                throw new ArgumentNullException(nameof(duration));

            return date.AddInterval(duration.IntervalType, duration.IntervalCount);
        }

        /// <summary>
        /// Shifts both ends of the interval by the duration.
        /// </summary>
        public static DateTimeInterval AddInterval(this DateTimeInterval value, DateTimeDuration duration)
        {
            // Each end is moved on its own, so calendar shifts can change the length: 15–31 Jan
            // 2024 plus one month becomes 15–29 Feb, two days shorter.
            return new DateTimeInterval(value.From.AddInterval(duration.IntervalType, duration.IntervalCount),
                value.To.AddInterval(duration.IntervalType, duration.IntervalCount));
        }

        /// <summary>
        /// Shifts both ends of the interval by a number of calendar intervals.
        /// </summary>
        public static DateTimeInterval AddInterval(this DateTimeInterval value, ETimeInterval interval, int intervalCount)
        {
            return new DateTimeInterval(value.From.AddInterval(interval, intervalCount), value.To.AddInterval(interval, intervalCount));
        }

        public static DateTime Truncate(this DateTime dateTime, TimeSpan timeSpan)
        {
            // A zero span would make the modulo below divide by zero, so the value is returned as
            // is.
            if (timeSpan == TimeSpan.Zero)
            {
                return dateTime;
            }

            // Floors to a multiple of timeSpan counted from tick 0, which is midnight, so spans
            // that divide a day align to clock times: with 15 minutes, 10:37:20 becomes 10:30:00.
            // AddTicks keeps the Kind.
            return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }
    }
}
