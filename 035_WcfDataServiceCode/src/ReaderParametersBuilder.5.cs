/*
 * Turns a DimensionFilter and request settings into reader inputs: a totals mode, a time interval,
 * string-keyed FilterValue lists per dimension and Guid-keyed parameter values. Dimensions count
 * as time dimensions when their id is "Global DateTime" or a key of TimeDrillDowns. Time dimension
 * values and conditions become DateTimeInterval objects combined by Intersect, while other
 * dimensions keep their raw ids inside FilterValue objects. Items with the Disabled filter type or
 * null Values are dropped from the dimension value and condition paths. The instance GetTimeFilter
 * fetches the stored interval from TimeDataProvider first and falls back to it when no time range
 * applies.
 */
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
using IxbeDor.Insight.DataProcessing.Queries;

namespace WcfDataService.Code
{
    internal sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// Totals and "others" rows are requested only when there is no paging or this is the first
        /// page; later pages get None. The two flags are OR-combined, so ShowOthers true with
        /// CalculateTotals false gives AndShowOthers alone.
        /// </summary>
        private static CalculateTotalsMode GetTotalsMode(DataRequestConfiguration request, PagingOption paging)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (paging == null || paging.IsFirst)
            {
                return (request.ShowOthers ? CalculateTotalsMode.AndShowOthers : CalculateTotalsMode.None)
                       | (request.CalculateTotals ? CalculateTotalsMode.AndEmptyRow : CalculateTotalsMode.None);
            }

            return CalculateTotalsMode.None;
        }

        private static DateTimeInterval GetTimeInterval([NotNull] DimensionFilterValues filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Throws before the switch indexes into the id list, comparing filter.Values.Count
            // against the count each filter type needs: one for single-bound types, two for
            // Between and Range.
            Action<int> assertCount = count =>
                {
                    if (filter.Values.Count != count)
                    {
                        var message = string.Format(
                            "Unexpected count of filter values. Exists: {0}, expected: {1}, filter type: {2}.",
                            filter.Values.Count, count, filter.FilterType);
                        throw new InvalidOperationException(message);
                    }
                };

            // Parsing uses Constants.DefaultCulture, and a null parse result becomes a
            // FormatException quoting the value rather than a default date.
            Func<string, DateTime> parse = value =>
                {
                    var dateTime = IxbeDor.Insight.DataProcessing.ValueParser.ParseDateTime(value, Constants.DefaultCulture);
                    if (dateTime == null)
                    {
                        var message = string.Format("Specified value is not a valid datetime: \"{0}\".", value);
                        throw new FormatException(message);
                    }

                    return dateTime.Value;
                };

            var ids = filter.GetIds().ToList();

            switch (filter.FilterType)
            {
                // Like matches a single second: a value of 10:00:00 yields 10:00:00 to 10:00:01.
                case EFilterType.Like:
                    assertCount(1);
                    var date = parse(ids[0]);
                    return new DateTimeInterval(date, date.AddSeconds(1));
                case EFilterType.Less:
                    assertCount(1);
                    return new DateTimeInterval(DateTimeInterval.InfinityFrom, parse(ids[0]));
                // The added second is the only difference from Less, so the named second itself is
                // also covered.
                case EFilterType.LessOrEquals:
                    assertCount(1);
                    return new DateTimeInterval(DateTimeInterval.InfinityFrom, parse(ids[0]).AddSeconds(1));
                // Greater starts one second after the value, so 10:00:00 gives a lower bound of
                // 10:00:01 and an open upper end.
                case EFilterType.Greater:
                    assertCount(1);
                    var value = parse(ids[0]);
                    return new DateTimeInterval(value.AddSeconds(1), DateTimeInterval.InfinityTo);
                case EFilterType.GreaterOrEquals:
                    assertCount(1);
                    return new DateTimeInterval(parse(ids[0]), DateTimeInterval.InfinityTo);
                // Between extends its upper bound by one second like LessOrEquals, while Range
                // below uses both parsed values unchanged.
                case EFilterType.Between:
                    assertCount(2);
                    return new DateTimeInterval(parse(ids[0]), parse(ids[1]).AddSeconds(1));                    
                case EFilterType.Range:
                    assertCount(2);
                    return new DateTimeInterval(parse(ids[0]), parse(ids[1]));
            }

            // Any other filter type, Disabled included, ends here with NotSupportedException.
            var message2 = string.Format("Specified filter does not supported: \"{0}\".", filter.FilterType);
            throw new NotSupportedException(message2);
        }

        private static bool IsTimeDimension(string dimensionId)
        {
            return dimensionId == "Global DateTime" || TimeDrillDowns.ContainsKey(dimensionId);
        }

        [NotNull]
        private static IEnumerable<DimensionFilterValues> GetTimeDimensionFilterConditions(IEnumerable<DimensionFilterValues> source)
        {
            if (source == null)
            {
                return Enumerable.Empty<DimensionFilterValues>();
            }

            // The filter is lazy, so each caller's Select re-runs it and GetTimeInterval on every
            // enumeration.
            return source.Where(
                item => item.FilterType != EFilterType.Disabled
                        && item.Values != null
                        && IsTimeDimension(item.DimensionId));
        }

        [NotNull]
        private DateTimeInterval GetTimeFilter(
            [NotNull] DimensionFilter filter, TimeSettings settings, bool applyTimeFilter, bool applyTimeConditions)
        {
            // When applyTimeFilter is false the provider's interval is returned as is; otherwise
            // it becomes the fallback for the static overload.
            var store = this.TimeDataProvider.GetTimeInterval(this.SessionDocuments, this.Project, settings);
            if (!applyTimeFilter)
            {
                return store;
            }

            return GetTimeFilter(filter, store, applyTimeConditions);
        }

        [NotNull]
        public static DateTimeInterval GetTimeFilter(
            [NotNull] DimensionFilter filter,
            [CanBeNull] DateTimeInterval existing = null,
            bool applyTimeConditions = true)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var capacity = filter.DimensionValues.Count + (applyTimeConditions ? 0 : filter.DimensionConditions.Count);
            var ranges = new List<DateTimeInterval>(capacity);
            // Like the conditions, dimension values with the Disabled filter type are skipped here.
            var values = filter.DimensionValues.Where(item => item.FilterType != EFilterType.Disabled && item.Values != null && IsTimeDimension(item.DimensionId))
                               .Select(item => item.GetTimeAggregation());
            // Each enabled time dimension value contributes the interval from its own
            // GetTimeAggregation.
            ranges.AddRange(values);

            if (applyTimeConditions)
            {
                var conditions = GetTimeDimensionFilterConditions(filter.DimensionConditions).Select(item => GetTimeInterval(item));
                ranges.AddRange(conditions);
            }

            // Value ranges and, when requested, condition ranges are merged by Intersect; with no
            // time ranges at all the caller's existing interval, possibly null, is returned.
            if (ranges.Any())
            {
                return ranges.Intersect();
            }

            return existing;
        }

        [NotNull]
        private static ReadOnlyDictionary<string, IList<FilterValue>> GetDimensionIdFilters(
            [NotNull] DimensionFilter filter,
            string timeKey = null,
            bool applyTimeConditions = false)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // With applyTimeConditions set, a timeKey is required because the merged time
            // conditions are stored under it.
            if (applyTimeConditions && string.IsNullOrEmpty(timeKey))
            {
                throw new ArgumentNullException("timeKey");
            }

            var map = MultiDictionary.Create<string, FilterValue>();

            // Only non-time dimension values are kept, and each item becomes one FilterValue; two
            // enabled items for the same DimensionId end up as one key holding two FilterValues.
            var values =
                filter.DimensionValues.Where(item => item.FilterType != EFilterType.Disabled && item.Values != null && !IsTimeDimension(item.DimensionId))
                      .Select(item => new { item, value = new FilterValue(item.FilterType, item.GetIds()) })
                      .GroupBy(a => a.item.DimensionId, a => a.value);

            foreach (var item in values)
            {
                map.Add(item.Key, item.ToList());
            }

            // Time conditions are merged into a single FilterValue.Range from the intersection's
            // From and To, added only when at least one enabled time condition exists.
            if (applyTimeConditions)
            {
                var conditions = GetTimeDimensionFilterConditions(filter.DimensionConditions).Select(item => GetTimeInterval(item));
                var list = conditions.ToList();
                if (list.Any())
                {
                    var aggregated = list.Intersect();
                    var value = FilterValue.Range(aggregated.From, aggregated.To);
                    map.Add(timeKey, value);
                }
            }

            return map.AsReadOnly();
        }

        [NotNull]
        private static ReadOnlyDictionary<Guid, double> GetParameterValues([NotNull] DimensionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Each parameter takes only its first value, parsed as a double; items with no values
            // or an unparseable first id are skipped. DimensionId is read as a Guid, so a non-Guid
            // id throws FormatException and a repeated id makes ToDictionary throw.
            var values = filter.ParameterValues.Where(item => item.Values != null && item.Values.Any())
                               .Select(item => new { item, first = item.Values.First() })
                               .Select(a => new { a, value = ValueParser.ParseDouble(a.first.Id) })
                               .Where(a => a.value.HasValue)
                               .Select(a => new { Id = new Guid(a.a.item.DimensionId), Value = a.value.Value });

            return values.ToDictionary(item => item.Id, item => item.Value).AsReadOnly();
        }

        [NotNull]
        private static ReadOnlyDictionary<string, IList<FilterValue>> GetDimensionValueFilters([NotNull] DimensionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Only non-time dimension conditions are mapped here, grouped by DimensionId into one
            // list per dimension; time conditions go through GetTimeFilter or
            // GetDimensionIdFilters instead.
            var values =
                filter.DimensionConditions.Where(item => item.FilterType != EFilterType.Disabled && item.Values != null && !IsTimeDimension(item.DimensionId))
                      .Select(item => new { item, value = new FilterValue(item.FilterType, item.GetIds()) })
                      .GroupBy(a => a.item.DimensionId, a => a.value);

            return values.ToDictionary(item => item.Key, item => (IList<FilterValue>)item.ToList()).AsReadOnly();
        }
    }
}
