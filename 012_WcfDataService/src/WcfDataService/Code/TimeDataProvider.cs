/*
 * Builds ComponentData results that describe time periods for a component. These come in three
 * forms: one computed time window, one row per named period, or a paged list of sub-intervals that
 * split a filtered window at a drill-down frequency. The three data methods each get their base
 * window from the shared ComponentTimeCalculatorCached instance. The drill-down path then runs
 * GetInterval, narrows the result with the request's common filters, splits it with
 * GetTimeIntervals and labels each piece with the formatter from GetFormatTimeIntervalFunc. The
 * class has no fields, so calls share no state through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore.SqlLayer;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
    internal sealed class TimeDataProvider
    {
        public ComponentData GetTimeWindowData(SessionDocuments sessionDocuments, Project project, BaseDataDefinition dataDefinition)
        {
            if (sessionDocuments == null)
            {
                throw new ArgumentNullException("sessionDocuments");
            }

            if (dataDefinition == null)
            {
                throw new ArgumentNullException("dataDefinition");
            }

            var timeSettings = dataDefinition.TimeSettings;
            var interval = ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, project,
                timeSettings, null, null);

            var componentData = new ComponentData
            {
                Durations = new List<DateTimeInterval> { interval },
            };

            // LastAvailableDate is filled only when the chart uses the data's own dates. It is
            // looked up for the settings' metric and the session user; otherwise it keeps
            // ComponentData's default.
            if (timeSettings.ChartDateType == EChartDateType.DataDateTime)
            {
                componentData.LastAvailableDate = ComponentTimeCalculatorCached.Instance.GetLastAvailableDate(timeSettings.Metric.ObjectId(),
                    sessionDocuments.Session.User, project, null);
            }

            return componentData;
        }

        public ComponentData GetPeriodDriverData(SessionDocuments sessionDocuments, Project project, List<PeriodItem> periodItems, bool useCalendarYear)
        {
            if (periodItems == null)
            {
                throw new ArgumentNullException("periodItems");
            }

            var componentData = new ComponentData();

            foreach (var periodItem in periodItems)
            {
                var settings = periodItem.TimeSettings;
                // The caller's calendar-year flag overrides each item's own flag before its
                // interval is computed.
                settings.UseCalendarYear = useCalendarYear;

                var interval = ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, project, settings, null, null);

                var cell = new CellData
                {
                    RawResult = interval,
                    Value = periodItem.Name,
                    Id = interval.ToString()
                };

                var row = new RowData();
                row.ScopeCells.Add(cell);
                componentData.DataRows.Add(row);
            }

            // A total row is created only when ComponentData does not already supply one.
            if (componentData.TotalRow == null)
            {
                componentData.TotalRow = new RowData();
            }

            // The total cell holds an unbounded interval rather than any combination of the listed
            // periods.
            var cell1 = new CellData { RawResult = DateTimeInterval.Infinity() };
            componentData.TotalRow.Cells.Add(cell1);

            return componentData;
        }

        /// <summary>
        /// Cuts timeInterval into contiguous pieces, each starting where the previous one ended and
        /// ending at the next period boundary for frequencyType. If From is not before To, the list
        /// is empty. The loop ends only because GetPeriodEnd moves start forward.
        /// </summary>
        private static List<DateTimeInterval> GetTimeIntervals(DateTimeInterval timeInterval, IxbeDor.Insight.Common.TypeUtils.ETimeInterval frequencyType, bool useCalendarYear, SessionDocuments sessionDocuments)
        {
            if (timeInterval == null)
            {
                throw new ArgumentNullException("timeInterval");
            }

            if (sessionDocuments == null)
            {
                throw new ArgumentNullException("sessionDocuments");
            }

            DateTime? financialStart;

            if (useCalendarYear)
            {
                financialStart = null;
            }
            else
            {
                // For financial years, the boundary passed on is the first day of the
                // DefaultFinancialYearStart month. A month outside 1 to 12 makes this DateTime
                // constructor throw.
                financialStart = new DateTime(2000, sessionDocuments.DefaultFinancialYearStart, 1);
            }

            var result = new List<DateTimeInterval>();
            var start = timeInterval.From;

            while (start < timeInterval.To)
            {
                var wkStart = start;
                start = start.GetPeriodEnd(frequencyType, 1, sessionDocuments.DateTimeFormat.FirstDayOfWeek, financialStart);

                // Clipping the last piece makes the pieces end exactly at To instead of
                // overshooting it.
                if (start > timeInterval.To)
                {
                    start = timeInterval.To;
                }

                var di = new DateTimeInterval(wkStart, start);

                result.Add(di);
            }

            return result;
        }

        internal ComponentData GetTimeDriverData(SessionDocuments sessionDocuments, Project project, DataRequestConfiguration request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var baseDataDefinition = request.ComponentDefinition;

            // Only the first time drill-down that has a chart dimension is used. Without one, the
            // result has no rows, no total and no TotalAmount.
            var drillDown = (from item in baseDataDefinition.DrillDowns.OfType<TimeDrillDown>()
                             where !string.IsNullOrEmpty(item.ChartDimensionId)
                             select item).FirstOrDefault();

            if (drillDown == null)
            {
                return new ComponentData();
            }

            var result = new ComponentData();

            var interval = ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, project, baseDataDefinition.TimeSettings, null, null);
            var timeFilter = ReaderParametersBuilder.GetTimeFilter(request.CommonFilters, interval, true);

            var intervals = GetTimeIntervals(timeFilter, drillDown.Frequency, baseDataDefinition.TimeSettings.UseCalendarYear, sessionDocuments);

            // Reversing before paging puts the latest intervals on the first page when the sort is
            // descending.
            if (drillDown.SortParameter.Direction == IxbeDor.Insight.DBCore.SQLLayer.EOrderByDirection.Descending)
            {
                intervals.Reverse();
            }

            // TotalAmount counts every interval, not just the returned page.
            result.TotalAmount = intervals.Count;
            // Example: PageSize 10 and StartResultIndex 2 give fromIndex 20 and toIndex 30, so
            // rows 20 to 29 are returned, or fewer if the list is shorter. With no
            // StartResultIndex, all intervals are returned.
            var fromIndex = request.StartResultIndex != null ? request.PageSize * request.StartResultIndex.Value : 0;
            var toIndex = request.StartResultIndex != null ? fromIndex + request.PageSize : intervals.Count;

            var func = GetFormatTimeIntervalFunc(sessionDocuments, timeFilter, baseDataDefinition.TimeSettings.GetTimeIntervalType(), baseDataDefinition.DateTimeFormat,
                baseDataDefinition.TimeSettings.UseCalendarYear);

            for (var i = fromIndex; i < intervals.Count && i < toIndex; i++)
            {
                var t = intervals[i];

                var intervalCell = new CellData { Id = t.ToString(), Value = func(t, drillDown.Frequency), RawResult = t };

                var intervalRow = new RowData();
                intervalRow.ScopeCells.Add(intervalCell);
                result.DataRows.Add(intervalRow);
            }

            // The total cell carries the filtered window that was split, not the unfiltered one.
            var totalCell = new CellData { RawResult = timeFilter };

            if (result.TotalRow == null)
            {
                result.TotalRow = new RowData();
            }

            result.TotalRow.Cells.Add(totalCell);

            // LastAvailableDate is the end of the unfiltered window, even when the filters
            // narrowed the split range.
            result.LastAvailableDate = interval.To;

            return result;
        }

        /// <summary>
        /// The returned closure captures the session and the overall duration context. Each call
        /// formats only interval.From, so the interval's end does not affect the label.
        /// </summary>
        public Func<DateTimeInterval, IxbeDor.Insight.Common.TypeUtils.ETimeInterval, string> GetFormatTimeIntervalFunc(SessionDocuments sessionDocuments, DateTimeInterval duration,
            IxbeDor.Insight.Common.TypeUtils.ETimeInterval durationType, EDateTimeFormatType dateTimeFormat, bool useCalendarYear)
        {
            if (sessionDocuments == null)
            {
                throw new ArgumentNullException("sessionDocuments");
            }

            return (interval, intervalType) =>
                DateTimeFormatAssistant.FormatDateTime(sessionDocuments.DateTimeFormat, new DateTimeArgument(durationType, intervalType, duration, interval.From,
                    dateTimeFormat, useCalendarYear, sessionDocuments.DefaultFinancialYearStart, ""));
        }
    }
}
