/*
 * Computes the from/to interval a component's time settings describe, relative to a client time.
 * GetInterval checks its inputs and, for metric-based chart types, first moves the anchor time to
 * the metric's last available date. It then chooses a window by ChartDateType: ongoing windows
 * count back from the anchor, through a custom working calendar when one applies to minute-to-day
 * intervals. Last-period windows start at an aligned period start from GetStartingPoint, and
 * DateRange uses the stored interval. Ongoing windows are then rounded at each end by RoundBound,
 * with each bound limited by the other.
 */
using System;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code
{
    public static class ComponentTimeCalculator
    {
        public static DateTimeInterval GetInterval(TimeSettings settings, DateTime clientTime, Func<ObjectId, DateTime?> getLastDate, CalendarOptions calendar = default(CalendarOptions), CustomCalendar customCalendar = null)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            if (getLastDate == null)
            {
                throw new ArgumentNullException(nameof(getLastDate));
            }

            // Both metric-based chart types anchor on the metric's last date instead of the client
            // time.
            if (settings.ChartDateType == EChartDateType.MetricOnGoing || settings.ChartDateType == EChartDateType.LastToAvailableKpiDate)
            {
                var date = getLastDate(ObjectId.Metric(settings.Metric));
                // A metric with no last date has nothing to show, so an invalid interval is
                // returned rather than a window.
                if (date == null)
                {
                    return DateTimeInterval.Invalid();
                }
                
                // A last date at or beyond InfinityTo is ignored, so the client time stays the
                // anchor.
                if (date.Value < DateTimeInterval.InfinityTo)
                {
                    clientTime = date.Value;
                }
            }
            var duration = settings.Duration;

            DateTime from;
            DateTime to;

            switch (settings.ChartDateType)
            {
                case EChartDateType.OnGoing:
                case EChartDateType.MetricOnGoing:
                    {
                        // The custom calendar is used only when one is given and the interval type
                        // lies in the Minute1..Day1 range.
                        if (CanApplyCustomCalendar(customCalendar, duration.IntervalType))
                        {
                            var value = ApplyCustomCalendar(clientTime, customCalendar, duration);
                            from = value.From;
                            to = value.To;
                        }
                        else
                        {
                            to = clientTime;

                            // The count is negated, so the aligned offset spans IntervalCount
                            // units back from the anchor, and subtracting it gives the start.
                            var offset = TimeIntervalUtils.GetAlignedIntervalTicks(duration.IntervalType, clientTime, -duration.IntervalCount);
                            from = clientTime.AddTicks(-offset);
                        }                       

                        // From is rounded first with to as its upper limit, then to is rounded
                        // with the new from as its lower limit, so neither bound can pass the
                        // other. A null limit compares false, so it does not clamp.
                        from = RoundBound(from, settings.RoundIntervalType, settings.RoundTimeIntervalType, calendar, null, to);
                        to = RoundBound(to, settings.RoundEndPointIntervalType, settings.RoundEndPointTimeIntervalType, calendar, from);
                    }
                    break;
                case EChartDateType.LastToCurrentTime:
                case EChartDateType.LastToAvailableKpiDate:
                    {
                        // With a count of 1, GetStartingPoint steps back 1 - 1 = 0 aligned units
                        // from the period start that contains the anchor.
                        var startingPoint = GetStartingPoint(clientTime, settings.ChartDateType, duration.IntervalType, 1, calendar, customCalendar);

                        from = startingPoint;
                        var tmp = TimeIntervalUtils.GetAlignedIntervalTicks(duration.IntervalType, startingPoint, 1);
                        // To is either the anchor itself or the end of one aligned interval after
                        // the start.
                        to = settings.ToCurrentDate ? clientTime : startingPoint.AddTicks(tmp);
                        

                        // Previous shifts the window back one interval. For example, with a daily
                        // interval, a start of today 00:00 and an anchor of 10:00, ToCurrentDate
                        // gives yesterday 00:00 to yesterday 10:00. Otherwise the window ends at
                        // today's 00:00.
                        if (settings.Previous)
                        {
                            var previousTo = from;
                            from = from.AddInterval(duration.IntervalType, -1);

                            to = settings.ToCurrentDate ? from.Add(clientTime - startingPoint) : previousTo;                            
                        }
                    }
                    break;
                case EChartDateType.DateRange:
                    // Equal bounds are accepted; only a reversed range throws.
                    if (settings.Interval.From > settings.Interval.To)
                    {
                        throw new InvalidOperationException($"Invalid interval from > to. '{settings.Interval.From}' > '{settings.Interval.To}'.");
                    }
                    from = settings.Interval.From;
                    to = settings.Interval.To;
                    break;
                default:
                    throw new InvalidOperationException($"Unsupported ChartDateType: {settings.ChartDateType}.");
            }

            return new DateTimeInterval(from, to);
        }

        /// <summary>
        /// Walks the calendar's working ranges back from the end of the last one until
        /// IntervalCount working units are collected. It then trims any overshoot off the earliest
        /// range. For example, with hourly units, a count of 5 and ranges 15:00–18:00 (3) and
        /// 08:00–12:00 (4), the count reaches 7. From becomes 08:00 + 2h = 10:00, which covers
        /// 10–12 plus 15–18, or 5 working hours.
        /// </summary>
        private static DateTimeInterval ApplyCustomCalendar(DateTime end, CustomCalendar customCalendar, DateTimeDuration duration)
        {
            if (customCalendar == null)
            {
                throw new ArgumentNullException(nameof(customCalendar));
            }
            if (duration == null)
            {
                throw new ArgumentNullException(nameof(duration));
            }

            var calculation = new CustomCalendarCalculation(start: null, end: end, calendars: new[] { customCalendar });
            // An empty sequence gives a default range whose Right is null, so it throws the same
            // way as an open-ended range.
            var lastRange = calculation.GetLastWorkingRanges(customCalendar.Name, end).FirstOrDefault();
            if (lastRange.Right == null)
            {
                throw new InvalidOperationException($"Working range ends with infinity.");
            }
            var to = lastRange.Right.Value;

            var frequency = duration.IntervalType.ToFrequency();
            DateTimeRange? lastAddedRange = null;
            var count = 0;
            Func<DateTimeRange, int> getIntervalUnitsCount;
            switch (frequency)
            {
                case Frequency.Days:
                    // For days, a range that starts on the same day of the year as the previously
                    // counted range adds 0, so a day split into several ranges counts once.
                    // Otherwise the range counts its whole days plus one.
                    getIntervalUnitsCount = range =>
                    {
                        var left = range.Left?.DayOfYear;
                        var curRangeLeft = lastAddedRange?.Left?.DayOfYear;
                        if (left == curRangeLeft)
                        {
                            return 0;
                        }
                        return (int)(Range(range)).TotalDays + 1;
                    };
                    break;
                case Frequency.Hours:
                    // The cast truncates, so a 90-minute range counts as 1 hour.
                    getIntervalUnitsCount = range => (int)Range(range).TotalHours;
                    break;
                case Frequency.Minutes:
                    getIntervalUnitsCount = range => (int)Range(range).TotalMinutes;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(frequency), frequency, "Unexpected value of interval frequency.");
            }

            // The walk starts from the end of the last working range, not from the raw end time.
            foreach (var range in calculation.GetLastWorkingRanges(customCalendar.Name, to))
            {
                count += getIntervalUnitsCount(range);
                lastAddedRange = range;
                if (count >= duration.IntervalCount)
                {
                    break;
                }
            }

            DateTime from;
            // If the count never reaches IntervalCount, from is the start of the earliest range
            // reached. If nothing was visited, lastAddedRange is null and reading .Value throws.
            if (count <= duration.IntervalCount)
            {
                from = lastAddedRange.Value.Left.Value;
            }
            else
            {
                from = lastAddedRange.Value.Left.Value.AddInterval(duration.IntervalType, count - duration.IntervalCount);
            }

            return new DateTimeInterval(from, to);
        }

        /// <summary>
        /// Lifted subtraction gives null when either end is open, and that null is treated as a
        /// zero-length range.
        /// </summary>
        private static TimeSpan Range(DateTimeRange range)
        {
            return (range.Right - range.Left) ?? TimeSpan.Zero;
        }

        /// <summary>
        /// Snaps a date to the start (Left) or end (Right) of its interval period. The result is
        /// clamped to the optional bound on that side, and a missing bound leaves it unclamped.
        /// </summary>
        private static DateTime RoundBound(DateTime date, ERoundIntervalType roundType, ETimeInterval interval, CalendarOptions calendar, DateTime? leftBound = null, DateTime? rightBound = null)
        {
            switch (roundType)
            {
                case ERoundIntervalType.None:
                    return date;
                case ERoundIntervalType.Right:
                    {
                        var roundedTo = TimeIntervalUtils.GetPeriodEnd(date, interval, 1, calendar.FirstDayOfWeek, calendar.YearStart);
                        return roundedTo > rightBound ? rightBound.Value : roundedTo;
                    }
                case ERoundIntervalType.Left:
                    {
                        var roundedFrom = TimeIntervalUtils.GetPeriodStart(date, interval, 1, calendar.FirstDayOfWeek, calendar.YearStart);
                        return roundedFrom < leftBound ? leftBound.Value : roundedFrom;
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(roundType), roundType, $"Unexpected value of {nameof(roundType)}.");
            }
        }

        /// <summary>
        /// Finds the period start that contains the client time. For LastToAvailableKpiDate with an
        /// applicable custom calendar, it moves to the end of the first working range at that
        /// start. It then steps back a number of aligned units that depends on the chart type.
        /// MetricOnGoing and DateRange return the raw client time without snapping.
        /// </summary>
        private static DateTime GetStartingPoint(DateTime clientTime, EChartDateType chartDataType, ETimeInterval intervalType, int intervalCount,
            CalendarOptions calendar, CustomCalendar customCalendar = null)
        {
            var time = clientTime.NearestStartTime(intervalType, calendar.FirstDayOfWeek, calendar.YearStart);
            if (chartDataType == EChartDateType.LastToAvailableKpiDate)
            {
                if (CanApplyCustomCalendar(customCalendar, intervalType))
                {
                    time = new CustomCalendarCalculation(start: null, end: time, calendars: new[] { customCalendar })
                        .GetLastWorkingRanges(customCalendar.Name, time)
                        .First()
                        .Right.Value;
                }
            }

            switch (chartDataType)
            {
                case EChartDateType.LastToCurrentTime:
                case EChartDateType.LastToAvailableKpiDate:
                    // LastTo types keep the current period, so they step back intervalCount - 1
                    // units; OnGoing steps back the full count.
                    var offset = TimeIntervalUtils.GetAlignedIntervalTicks(intervalType, time, 1 - intervalCount);
                    return time.AddTicks(-offset);
                case EChartDateType.OnGoing:
                    var offsetCurrent = TimeIntervalUtils.GetAlignedIntervalTicks(intervalType, time, -intervalCount);
                    return time.AddTicks(-offsetCurrent);
                case EChartDateType.MetricOnGoing:
                case EChartDateType.DateRange:
                    return clientTime;
                default:
                    throw new ArgumentOutOfRangeException(nameof(chartDataType), chartDataType, $"Unexpected value of {nameof(chartDataType)}.");
            }
        }

        private static bool CanApplyCustomCalendar(CustomCalendar calendar, ETimeInterval intervalType)
        {
            // This relies on the enum order, so every value between Minute1 and Day1 counts as a
            // minute-to-day interval.
            return calendar != null && intervalType >= ETimeInterval.Minute1 && intervalType <= ETimeInterval.Day1;
        }
    }
}
