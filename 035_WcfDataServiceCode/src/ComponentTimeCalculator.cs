/*
 * Computes the from/to DateTimeInterval that a chart component should cover, using its
 * TimeSettings and the client's current time. For DailyTo and HourlyTo, GetInterval first replaces
 * the client time with the metric's last data date. It then picks a branch by chart date type: a
 * trailing duration rounded at both ends by RoundBound, a calendar period located by
 * GetStartingPoint, or a fixed custom range. The firstDayOfWeek and financialYearStart values pass
 * through unchanged to TimeIntervalUtils for boundary calculations.
 */
using System;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code {
    public static class ComponentTimeCalculator {
        /// <summary>
        /// Settings and getLastDate are required; a null in either throws ArgumentNullException
        /// before any work is done.
        /// </summary>
        public static DateTimeInterval GetInterval(TimeSettings settings, DateTime clientTime, Func<ObjectId, DateTime?> getLastDate, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null) {
            if (settings == null) {
                throw new ArgumentNullException("settings");
            }

            if (getLastDate == null) {
                throw new ArgumentNullException("getLastDate");
            }

            // For the "To" types the range is anchored at the metric's last data date, not the
            // client clock. A metric with no date yields DateTimeInterval.Invalid(), and a date
            // that is not below InfinityTo leaves clientTime unchanged.
            if (settings.ChartDateType == EChartDateType.DailyTo || settings.ChartDateType == EChartDateType.HourlyTo) {
                var lastMetricDate = getLastDate(ObjectId.Metric(settings.Metric));
                if (!lastMetricDate.HasValue) {
                    return DateTimeInterval.Invalid();
                }

                if (lastMetricDate.Value < DateTimeInterval.InfinityTo) {
                    clientTime = lastMetricDate.Value;
                }
            }

            DateTime from, to;

            switch (settings.ChartDateType) {
                case EChartDateType.Duration:
                // For a trailing window, the end is the (possibly replaced) client time and the
                // start lies IntervalCount aligned intervals earlier. Each end is then rounded by
                // its own pair of round settings.
                case EChartDateType.DailyTo:
                    to = clientTime;
                    var ticksOffset = TimeIntervalUtils.GetAlignedIntervalTicks(settings.Duration.IntervalType, clientTime, -settings.Duration.IntervalCount);
                    from = clientTime.AddTicks(-ticksOffset);
                    if (settings.Duration != null) {
                        from = RoundBound(from, settings.RoundIntervalType, settings.RoundTimeIntervalType, firstDayOfWeek, financialYearStart);

                        to = RoundBound(to, settings.RoundEndPointIntervalType, settings.RoundEndPointTimeIntervalType, firstDayOfWeek, financialYearStart);
                    }

                    break;
                case EChartDateType.Interval:
                // For a calendar period, the start is the period containing clientTime. The end is
                // the period's full end, or clientTime itself when ToCurrentDate is set.
                case EChartDateType.HourlyTo:
                    var startDate = GetStartingPoint(clientTime, settings.ChartDateType, settings.Duration.IntervalType, 1, firstDayOfWeek, financialYearStart);
                    from = startDate;
                    var ticksInterval = TimeIntervalUtils.GetAlignedIntervalTicks(settings.Duration.IntervalType, startDate, 1);
                    to = settings.ToCurrentDate ? clientTime : startDate.AddTicks(ticksInterval);
                    // Previous moves the range one period back. With ToCurrentDate the same
                    // elapsed offset is kept: for a weekly period starting Monday 00:00 and a
                    // clientTime of Wednesday 10:00, the range runs from the prior Monday to the
                    // prior Wednesday 10:00. Otherwise the range ends at the current period's
                    // start.
                    if (settings.Previous) {
                        var dateBackup = from;
                        from = from.AddInterval(settings.Duration.IntervalType, -1);
                        to = settings.ToCurrentDate ? from.Add(clientTime - startDate) : dateBackup;
                    }

                    break;
                // Custom ranges are used exactly as stored, with no rounding.
                case EChartDateType.Custom:
                    from = settings.Interval.From;
                    to = settings.Interval.To;
                    break;
                default:
                    string format = string.Format("Unsupported ChartDateType: {0}.", settings.ChartDateType);
                    throw new InvalidOperationException(format);
            }

            return new DateTimeInterval(from, to);
        }

        /// <summary>
        /// Maps a round mode onto TimeIntervalUtils. DontRound keeps the date, Start and End snap
        /// to the boundary of a single interval of the given type, and any other mode throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime RoundBound(DateTime date, ERoundIntervalType roundType, ETimeInterval interval, DayOfWeek firstDayOfWeek, DateTime? financialYearStart) {
            switch (roundType) {
                case ERoundIntervalType.DontRound:
                    return date;
                case ERoundIntervalType.End:
                    return TimeIntervalUtils.GetPeriodEnd(date, interval, 1, firstDayOfWeek, financialYearStart);
                case ERoundIntervalType.Start:
                    return TimeIntervalUtils.GetPeriodStart(date, interval, 1, firstDayOfWeek, financialYearStart);
                default:
                    throw new ArgumentOutOfRangeException("roundType");
            }
        }

        /// <summary>
        /// Begins at the nearest period start for clientTime and steps back by an amount that
        /// depends on the chart type; DailyTo and Custom return clientTime unchanged.
        /// </summary>
        private static DateTime GetStartingPoint(DateTime clientTime, EChartDateType chartDataType, ETimeInterval intervalType, int intervalCount, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null) {
            DateTime date = TimeIntervalUtils.NearestStartTime(clientTime, intervalType, firstDayOfWeek, financialYearStart);
            switch (chartDataType) {
                case EChartDateType.Interval:
                case EChartDateType.HourlyTo:
                    // The count passed is 1 - intervalCount, which is zero for the call made from
                    // GetInterval.
                    var tickOffset = TimeIntervalUtils.GetAlignedIntervalTicks(intervalType, date, 1 - intervalCount);
                    return date.AddTicks(-tickOffset);
                case EChartDateType.Duration:
                    var ticksOffset = TimeIntervalUtils.GetAlignedIntervalTicks(intervalType, date, -intervalCount);
                    return date.AddTicks(-ticksOffset);
                case EChartDateType.DailyTo:
                case EChartDateType.Custom:
                    return clientTime;
                default:
                    throw new ArgumentOutOfRangeException("chartDataType");
            }
        }
    }
}
