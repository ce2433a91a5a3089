using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code
{
    /// <summary>
    /// Filter, time, paging and naming helpers the reader parameters are built with (the request's
    /// common filters turned into the readers' id, value, custom and parameter filters).
    /// </summary>
    internal sealed partial class ReaderParametersBuilder
    {
        private const string GlobalDateTimeDimensionId = "Global DateTime";

        /// <summary>
        /// Totals rows are only asked for without paging or on the first page, so later pages
        /// never repeat the "others" or the totals row.
        /// </summary>
        private static CalculateTotalsMode GetTotalsMode(DataRequestConfiguration request, PagingOptions paging)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (paging.IsEmpty || paging.IsFirst)
            {
                return (request.ShowOthers ? CalculateTotalsMode.Others : CalculateTotalsMode.None)
                       | (request.CalculateTotals ? CalculateTotalsMode.Totals : CalculateTotalsMode.None);
            }

            return CalculateTotalsMode.None;
        }

        /// <summary>
        /// A paged request needs the count of all rows (for the pager); an unpaged one does not.
        /// </summary>
        private static CalculateRowCountMode GetCalculateRowCountMode(DataRequestConfiguration request, bool metricReaders)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return request.StartResultIndex.HasValue ? CalculateRowCountMode.Inplace : CalculateRowCountMode.None;
        }

        private static PagingOptions GetPagingOptions(int? startIndex, int pageSize)
        {
            return startIndex.HasValue ? new PagingOptions(startIndex.Value, pageSize) : new PagingOptions();
        }

        /// <summary>
        /// The request's title, or the component id when it has none; localized when the user has a
        /// locale.
        /// </summary>
        private string GetComponentName(IDataProcessingRequest request, bool localize, LogWriter log)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var name = !string.IsNullOrEmpty(request.RequestTitle)
                ? request.RequestTitle
                : request.ComponentId?.ToString() ?? string.Empty;
            return localize ? Localize(name) : name;
        }

        private string Localize(string value)
        {
            var translations = Project.LocalizationTables.GetTranslationMap(SessionDocuments.Session.User);
            return IxbeDor.Insight.DataDefs.Project.LocalizationTables.Translate(value, translations);
        }

        /// <summary>
        /// Records drilled from a metric component are limited to the records of its (first used)
        /// metric; null for any other request.
        /// </summary>
        private static ObjectId? GetMetricIdForDrillDownToRecord(DataRequestConfiguration request)
        {
            var parent = request?.ParentMetricComponentDefinition;
            if (parent == null)
            {
                return null;
            }

            var series = parent.Series.OfType<MetricSeries>().FirstOrDefault(item => item.InUse && item.Metric != null);
            return series == null ? (ObjectId?)null : ObjectId.Metric(series.Metric);
        }

        /// <summary>
        /// One time filter condition as an interval with an exclusive end. Like, Less, LessOrEqual,
        /// Greater and GreaterOrEqual take one value, Between and Range two.
        /// </summary>
        private static DateTimeInterval GetTimeInterval(DimensionFilterValues filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            Action<int> assertCount = count =>
            {
                if (filter.Values.Count != count)
                {
                    throw new InvalidOperationException(string.Format(
                        "Unexpected count of filter values. Exists: {0}, expected: {1}, filter type: {2}.",
                        filter.Values.Count, count, filter.FilterType));
                }
            };

            Func<string, DateTime> parse = value =>
            {
                var dateTime = ValueParser.ParseDateTime(value, Constants.DefaultCulture);
                if (dateTime == null)
                {
                    throw new FormatException(string.Format("Specified value is not a valid datetime: \"{0}\".", value));
                }

                return dateTime.Value;
            };

            var ids = filter.GetIds().ToList();
            switch (filter.FilterType)
            {
                case EFilterType.Like:
                    assertCount(1);
                    var date = parse(ids[0]);
                    return new DateTimeInterval(date, date.AddSeconds(1));
                case EFilterType.Less:
                    assertCount(1);
                    return new DateTimeInterval(DateTimeInterval.InfinityFrom, parse(ids[0]));
                case EFilterType.LessOrEqual:
                    assertCount(1);
                    return new DateTimeInterval(DateTimeInterval.InfinityFrom, parse(ids[0]).AddSeconds(1));
                case EFilterType.Greater:
                    assertCount(1);
                    return new DateTimeInterval(parse(ids[0]).AddSeconds(1), DateTimeInterval.InfinityTo);
                case EFilterType.GreaterOrEqual:
                    assertCount(1);
                    return new DateTimeInterval(parse(ids[0]), DateTimeInterval.InfinityTo);
                case EFilterType.Between:
                    assertCount(2);
                    return new DateTimeInterval(parse(ids[0]), parse(ids[1]).AddSeconds(1));
                case EFilterType.Range:
                    assertCount(2);
                    return new DateTimeInterval(parse(ids[0]), parse(ids[1]));
            }

            throw new NotSupportedException(string.Format("Specified filter does not supported: \"{0}\".", filter.FilterType));
        }

        private static bool IsTimeDimension(string dimensionId)
        {
            return dimensionId == GlobalDateTimeDimensionId || (dimensionId != null && TimeDrillDowns.ContainsKey(dimensionId));
        }

        private static IEnumerable<DimensionFilterValues> GetTimeDimensionFilterConditions(IEnumerable<DimensionFilterValues> source)
        {
            if (source == null)
            {
                return Enumerable.Empty<DimensionFilterValues>();
            }

            return source.Where(item => item.FilterType != EFilterType.None && item.Values != null && IsTimeDimension(item.DimensionId));
        }

        /// <summary>
        /// The component's own interval (its time settings, in the custom calendar if any), narrowed
        /// by the request's time filters when applyTimeFilter is set.
        /// </summary>
        private DateTimeInterval GetTimeFilter(DimensionFilter filter, TimeSettings settings, bool applyTimeFilter, bool applyTimeConditions, CustomCalendar calendar)
        {
            var store = ComponentTimeCalculatorCached.Instance.GetInterval(SessionDocuments, Project, settings, calendar, Log);
            if (!applyTimeFilter || filter == null)
            {
                return store;
            }

            return GetTimeFilter(filter, store, applyTimeConditions);
        }

        /// <summary>
        /// The intersection of the filter's time values (and, with applyTimeConditions, its time
        /// conditions); existing when the filter has none.
        /// </summary>
        public static DateTimeInterval GetTimeFilter(DimensionFilter filter, DateTimeInterval existing = null, bool applyTimeConditions = true)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            var ranges = filter.DimensionValues
                .Where(item => item.FilterType != EFilterType.None && item.Values != null && IsTimeDimension(item.DimensionId))
                .Select(item => item.GetTimeAggregation())
                .ToList();

            if (applyTimeConditions)
            {
                ranges.AddRange(GetTimeDimensionFilterConditions(filter.DimensionConditions).Select(GetTimeInterval));
            }

            return ranges.Any() ? ranges.Aggregate((first, second) => first.Intersect(second)) : existing;
        }

        /// <summary>
        /// Dimension values (not time) by dimension id; with applyTimeConditions the time
        /// conditions are added as one Range filter under timeKey.
        /// </summary>
        private static ReadOnlyDictionary<string, IList<FilterValue>> GetDimensionIdFilters(DimensionFilter filter, string timeKey = null, bool applyTimeConditions = false)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (applyTimeConditions && string.IsNullOrEmpty(timeKey))
            {
                throw new ArgumentNullException(nameof(timeKey));
            }

            var map = GroupFilterValues(filter.DimensionValues);

            if (applyTimeConditions)
            {
                var conditions = GetTimeDimensionFilterConditions(filter.DimensionConditions).Select(GetTimeInterval).ToList();
                if (conditions.Any())
                {
                    var aggregated = conditions.Aggregate((first, second) => first.Intersect(second));
                    map.Add(timeKey, new List<FilterValue> { FilterValue.Range(aggregated.From, aggregated.To) });
                }
            }

            return new ReadOnlyDictionary<string, IList<FilterValue>>(map);
        }

        /// <summary>
        /// Dimension conditions (not time) by dimension id: filters applied to the result values.
        /// </summary>
        private static ReadOnlyDictionary<string, IList<FilterValue>> GetDimensionValueFilters(DimensionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            return new ReadOnlyDictionary<string, IList<FilterValue>>(GroupFilterValues(filter.DimensionConditions));
        }

        private static Dictionary<string, IList<FilterValue>> GroupFilterValues(IEnumerable<DimensionFilterValues> values)
        {
            return values
                .Where(item => item.FilterType != EFilterType.None && item.Values != null && !IsTimeDimension(item.DimensionId))
                .GroupBy(item => item.DimensionId, item => new FilterValue(item.FilterType, item.GetIds()))
                .ToDictionary(group => group.Key, group => (IList<FilterValue>)group.ToList());
        }

        /// <summary>
        /// Values of the request's parameters by parameter id: the first value of each, as a number
        /// when it reads as one, else as given.
        /// </summary>
        private static ReadOnlyDictionary<Guid, object> GetParameterValues(DimensionFilter filter, Project project)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            var values = new Dictionary<Guid, object>();
            foreach (var item in filter.ParameterValues.Where(item => item.Values != null && item.Values.Any()))
            {
                if (!Guid.TryParse(item.DimensionId, out Guid id))
                {
                    continue;
                }

                var first = item.Values.First().Id;
                var number = ValueParser.ParseDouble(first, Constants.DefaultCulture);
                values[id] = number.HasValue ? (object)number.Value : first;
            }

            return new ReadOnlyDictionary<Guid, object>(values);
        }

        /// <summary>
        /// Filters on custom drill-downs (of the project, or of the process) from the filter's
        /// dimension values.
        /// </summary>
        private static ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> GetCustomDrillDownIdFilters(Project project, DimensionFilter filter, ObjectId? processId = null)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            return GetDrillDownFilters(project, filter.DimensionValues, true, processId);
        }

        /// <summary>
        /// Filters on custom drill-downs from the filter's dimension conditions (applied to the
        /// result values).
        /// </summary>
        private static ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> GetCustomDrillDownValueFilters(Project project, DimensionFilter filter, ObjectId? processId = null)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            return GetDrillDownFilters(project, filter.DimensionConditions, true, processId);
        }
    }
}
