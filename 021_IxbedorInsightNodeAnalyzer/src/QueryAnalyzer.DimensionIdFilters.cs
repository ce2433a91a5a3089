/*
 * Collects every dimension filter that applies to a query as a single flat sequence of
 * dimension-key and filter-value pairs. The sources are the explicit dimension-id filters, filters
 * taken from the query objects through MatchParameters, per-series filters, process container
 * filters and user filters linked to dimensions. Each source keeps only dimensions found in the
 * supplied metadata collection. The argument checks run at once, but the LINQ sources are deferred
 * until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Analyzer
{
    internal static partial class QueryAnalyzer
    {
        static IEnumerable<KeyValuePair<string, FilterValue>> GetDimensionIdFilters(IQueryParameters parameters, DimensionMetadataCollection dimensions)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            if (dimensions == null)
                throw new ArgumentNullException("dimensions");

            // Each id filter entry holds several values, so it is flattened into one pair per
            // value; ids missing from the metadata are dropped.
            var dimensionFilters =
                from item in parameters.DimensionIdFilters
                where dimensions.Contains(item.Key)
                from filter in item.Value
                select Pair.Create(item.Key, filter);

            var instanceObjectFilters = MatchParameters(
                parameters,
                query => query.DrillDownFilter.MakeFilterValue(),
                null,
                EmptyFiltersSequence);

            var queryInstanceObjectFilters = MatchParameters(
                parameters,
                query =>
                    from item in query.FinalFilters
                    where item.Key.IsDimension
                    select new { item, dimension = dimensions.GetItemOrDefault(item.Key.DimensionId) } into d
                    where d.dimension != null && d.dimension.Translation == null
                    from filter in d.item.Value
                    select Pair.Create(d.item.Key.DimensionId, filter),
                (ProcessReaderParameters query) =>
                    from item in query.DimensionValueFilters
                    select new { item, dimension = dimensions.GetItemOrDefault(item.Key) } into d
                    where d.dimension != null && d.dimension.Translation == null
                    from filter in d.item.Value
                    select Pair.Create(d.item.Key, filter),
                EmptyFiltersSequence);

            var queriesFilters =
                from series in parameters.Serieses
                from item in series.Filters
                where item.Key.IsDimension
                select new { series, item } into d
                select new { d, dimensionId = d.item.Key.DimensionId } into d
                where dimensions.Contains(d.dimensionId)
                from filter in d.d.item.Value
                select Pair.Create(d.dimensionId, filter);

            var namedDimensionFilters = MatchParameters(
                parameters,
                null,
                query => GetProcessContainerFilters(query, dimensions),
                EmptyFiltersSequence);

            IEnumerable<KeyValuePair<string, FilterValue>> relatedDimensionFilters;
            // The dictionaries are built only when user filters exist. ToDictionary throws on a
            // repeated Id or a repeated Name, even if that filter would never match a dimension.
            if (parameters.UserFilters.Any())
            {
                var ids = parameters.UserFilters.ToDictionary(item => item.Key.Id, item => item.Value);
                var names = parameters.UserFilters.ToDictionary(item => item.Key.Name, item => item.Value);

                relatedDimensionFilters =
                    from dimension in dimensions
                    where dimension.Filter != null && (ids.ContainsKey(dimension.Filter.Id) || names.ContainsKey(dimension.Filter.Name))
                    select new { dimension, values = ids.GetValueOrDefault(dimension.Filter.Id) ?? names.GetValueOrDefault(dimension.Filter.Name) } into d
                    select new { d, filter = FilterValue.In(d.values) } into d
                    select Pair.Create(d.d.dimension.Key, d.filter);
            }
            else
            {
                relatedDimensionFilters = EmptyFiltersSequence;
            }

            // Concat keeps source order and does not remove duplicates, so one dimension can
            // appear several times.
            return dimensionFilters
                .Concat(instanceObjectFilters)
                .Concat(queryInstanceObjectFilters)
                .Concat(queriesFilters)
                .Concat(namedDimensionFilters)
                .Concat(relatedDimensionFilters);
        }
    }
}
