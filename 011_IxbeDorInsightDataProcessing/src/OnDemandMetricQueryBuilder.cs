using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxbeDor.Insight.DataProcessing
{
    internal static class OnDemandMetricQueryBuilder
    {
        public static bool CanApplyJoinFilter(IDBMappingDocument metric, ConnectionInformation deploy)
        {
            bool HasPercentile(IDBMappingDocument document)
            {
                if (document is StandardMetric metric1)
                    return metric1.IsPercentile();

                return document is AutoMetric autoMetric && autoMetric.IsPercentile();
            }

            if (metric is null)
                throw new ArgumentNullException(nameof(metric));

            var connection = metric.GetOnDemandConnection(deploy);
            // Join filters need either an internal metric or a connection that allows a single
            // query; MySQL connections are also refused when the metric is a percentile metric.
            return (metric.IsInternal(deploy) || QueryExtensions.CanMakeSingleQuery(connection, deploy)) &&
                   (connection.DatabaseType != EDatabaseType.MySql5 || !HasPercentile(metric));
        }

        internal static IEnumerable<KeyValuePair<string, FilterValue>> GetExternalFilters(MetricResultKey key, ReaderParameters parameters)
        {
            if (key is null)
                throw new ArgumentNullException(nameof(key));

            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            // Each filter entry holds several values, so entries are flattened to one pair per
            // value; only dimensions present in the key are kept.
            var commonFilters = parameters.CommonFilters.Where(item => key.Dimensions.Contains(item.Key)).SelectMany(item => item.Value, (item, value) => Pair.Create(item.Key, value));
            var userFilters = GetUserFilters(key, parameters).Where(item => key.Dimensions.Contains(item.Key));
            // Only pivot filters on dimensions are used, and they are keyed by the dimension id so
            // they match the common and user filters.
            var pivotFilters = key.Filters.Where(item => item.Key.IsDimension && key.Dimensions.Contains(item.Key.DimensionId)).SelectMany(item => item.Value, (item, filter) => Pair.Create(item.Key.DimensionId, filter));
            // The same dimension may appear in several sources; duplicates are kept here and
            // merged by GetFilterValues.
            return commonFilters.Concat(userFilters).Concat(pivotFilters);
        }

        internal static IEnumerable<string> GetExternalFiltersKeys(MetricResultKey key, ReaderParameters parameters)
        {
            // The dimensions the external filters are on, each named once.
            return GetExternalFilters(key, parameters).Select(item => item.Key).Distinct();
        }

        internal static bool CanByUsedInCustomQuery<T>(IEnumerable<T> filters, Func<T, FilterValue> selector)
        {
            if (filters == null)
                throw new ArgumentNullException(nameof(filters));

            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // An empty sequence gives true, because All holds for no items.
            return filters.Select(selector).All(item => item.FilterType == Common.TypeUtils.EFilterType.WhereIn || item.FilterType == Common.TypeUtils.EFilterType.Equal);
        }

        internal static IDictionary<string, IList<object>> GetFilterValues(IEnumerable<KeyValuePair<string, FilterValue>> filters)
        {
            if (filters == null)
                throw new ArgumentNullException(nameof(filters));

            // Values of all filters on one dimension are merged into one list; two filters on
            // dimension "x" with values [1,2] and [3] give "x" -> [1,2,3].
            return filters.GroupBy(filter => filter.Key, filter => filter.Value)
                          .Select(group => group)
                          .ToDictionary(g => g.Key, g => (IList<object>)g.SelectMany(item => item.Values).ToList());
        }

        private static IReadOnlyDictionary<string, FilterValue> GetUserFilters(MetricResultKey key, ReaderParameters parameters)
        {
            if (key is null)
                throw new ArgumentNullException(nameof(key));

            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            //In some cases dimension end destination field in table A, mapped to column X
            //(SELECT id as X... etc) and dimension source is table B, mapped to same column X
            //(SELECT lead_id as X...). A and B have many-to-one relationship.
            //In this case if we add filter to the source dimension we might accidently filter out records from dimension A
            // <=> user filter would be applied on join of A and B tables.

            //Returned filters are reduced to exclude filter on field which is directly mapped to the field of a parent.

            if(!(key.Metric is IDBMappingDocument metric) ||
                metric.DBMapping.RootSources.Count > 1 ||
                metric.DBMapping.RootSources[0].MappingSources(false).Any(item => item.JoiningType != SqlJoinType.Inner))
                return key.GetUserFilters(parameters);

            // User filters are read here only for a single root source whose mapping sources all
            // use the default joining type; other metrics skip the reduction above.
            var userFilters = key.GetUserFilters(parameters);
            if(!userFilters.Any()) //no filters - no need to proceed
                return userFilters;


            //get all dimensions for all records
            var getDimensions = ((Func<RecordDocument, DimensionMetadataCollection>)(item => item.Dimensions())).Memoize();

            // A user filter is dropped only when the metric dimension and the dimension it links
            // to in its source record share the same filter reference (reference equality), so the
            // filter would be applied through the join.
            var exclude = metric.Dimensions()
                                .Where(dimension => dimension.Filter != null && userFilters.ContainsKey(dimension.Key))
                                .Select(dimension => new {dimension, link = metric.FindLink(dimension.Key)})
                                .Select(a => new {a, source = metric.FindMappingSource(a.link.Path)})
                                .Select(a => new {a, record= a.source.SourceDocument.Document as RecordDocument})
                                .Where(a => a.record != null)
                                .Select(a => new {a, recordDimensions = getDimensions( a.record)})
                                .Select(a => new {a, recordDimension = a.recordDimensions[a.a.a.a.link.Source] })
                                .Where(a => a.recordDimension.Filter == a.a.a.a.a.dimension.Filter)
                                .Select(a => a.a.a.a.a.dimension.Key)
                                .ToHashSet();


            // The result is a new dictionary, so the filters returned by the key are left as they
            // are.
            return userFilters.Where(item=>!exclude.Contains(item.Key)).ToDictionary();
        }
    }
}
