/*
 * Builds one combined query item for a set of metric result keys, choosing the builder by metric
 * kind, and remaps an existing item's results for derived metrics. CreateSingleQuery sends the
 * keys to the stored standard, on-demand standard, auto-metric or OLAP path. Each path takes its
 * leading key from the first element of keys and wraps the query and its per-key results in a
 * SingleQueryItem. The on-demand and auto-metric paths pass external process filter values to
 * their builder when there are any, otherwise ProcessResults, and return null when the builder
 * yields no query. Only the OLAP path can report paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// Reuses the query of an already built item and reorders its results to follow keys.
        /// Results are matched to child keys by position. Each key's metric id then resolves to the
        /// child key of the first operand carrying that id, and that child key selects the result.
        /// Every key's metric id must be among the operand item ids, and the resolved child key
        /// must have a result, or the lookup fails.
        /// </summary>
        private MetricReadersQueryBuilder.SingleQueryItem CreateDerivedSingleResult(IReadOnlyList<MetricResultKey> keys, 
            SingleQueryItem singleQueryItem, SingleQueryParametersBuilder.DerivedSingleQueryParameters derivedSingleQueryParameters)
        {
            if (singleQueryItem == null)
            {
                throw new ArgumentNullException(nameof(singleQueryItem));
            }
            if (derivedSingleQueryParameters == null)
            {
                throw new ArgumentNullException(nameof(derivedSingleQueryParameters));
            }

            // Zip stops at the shorter sequence, so child keys beyond the number of results get no
            // entry.
            var results = derivedSingleQueryParameters.ChildKeys
                .Zip(singleQueryItem.Results, Pair.Create)
                .ToDictionary();
            // Flattens the operands into (result key, item) pairs and groups them by item id; when
            // several operands share an id, only the first result key in enumeration order is
            // kept.
            var operandKeys = derivedSingleQueryParameters.DerivedOperands.Values
                .SelectMany(operands => operands)
                .SelectMany(pair => pair.Value, (pair, item) => new { pair, item })
                .GroupBy(a => a.item.Id, a => a.pair.Key)
                .Select((IGrouping<Guid, MetricResultKey> group) => Pair.Create(group.Key, group.First()))
                .ToDictionary();

            var keys2 = keys.Select(key => 
                {
                    var childKey = operandKeys[key.Metric.Id];
                    return results[childKey];
                })
                .ToReadOnlyList();

            // A derived item never reports paging.
            return new SingleQueryItem(singleQueryItem.Query, keys2, false);
        }

        private MetricReadersQueryBuilder.SingleQueryItem CreateSingleQuery(MetricKind metricKind, 
            IReadOnlyList<MetricResultKey> keys, IReadOnlyList<ColumnAggregation> series, 
            ExternalQueryFilters externalFilters = null)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // series is used only by the OLAP path, and externalFilters is ignored for stored
            // standard metrics.
            switch (metricKind)
            {
                case MetricKind.StandardSaved:
                    return this.CreateStandardStoredSingleQuery(keys);
                case MetricKind.StandardOnDemand:
                    return this.CreateStandardOnDemandSingleQuery(keys, externalFilters);
                case MetricKind.AutoMetric:
                    return this.CreateAutometricSingleQuery(keys, externalFilters);
                case MetricKind.Olap:
                    return this.CreateOlapSingleQuery(keys, series, externalFilters);
                default:
                    throw new ArgumentOutOfRangeException(nameof(metricKind), metricKind, string.Format("Single query is not defined for metric kind {0}.", metricKind));
            }
        }

        private MetricReadersQueryBuilder.SingleQueryItem CreateAutometricSingleQuery(IReadOnlyList<MetricResultKey> keys, 
            ExternalQueryFilters externalQueryFilters = null)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // First throws on an empty list; this first key is the one whose processes are
            // applied.
            var key = keys.First();
            // Non-empty external process filter values replace ProcessResults as the builder's
            // process input.
            var q = externalQueryFilters != null && externalQueryFilters.ProcessFilterValues.Any()
                ? new AutoMetricQueryBuilder(this.Project, externalQueryFilters.ProcessFilterValues)
                : new AutoMetricQueryBuilder(this.Project, ProcessResults);

            var optimized = q.GetOptimizedQuery(keys, this.Parameters, externalQueryFilters);

            // A null result means the builder produced no query, and the caller receives null
            // instead of an item.
            if (optimized != null)
            {
                // Processes are applied before wrapping, so the item carries the processed query.
                ApplyProcesses(key, optimized.Item1);
                return new SingleQueryItem(optimized.Item1, optimized.Item2, false);
            }
            return null;
        }

        private MetricReadersQueryBuilder.SingleQueryItem CreateStandardOnDemandSingleQuery(IReadOnlyList<MetricResultKey> keys, 
            ExternalQueryFilters externalQueryFilters = null)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            var key = keys.First();
            var q = externalQueryFilters != null && externalQueryFilters.ProcessFilterValues.Any()
                ? new StandardOnDemandMetricQueryBuilder(this.Project, externalQueryFilters.ProcessFilterValues)
                : new StandardOnDemandMetricQueryBuilder(this.Project, ProcessResults);

            // Same flow as the auto-metric path, with the builder's result split into the query
            // and its per-key results.
            var (query, results) = q.GetOptimizedQuery(keys, this.Parameters, externalQueryFilters);

            if (query != null)
            {
                ApplyProcesses(key, query);
                return new SingleQueryItem(query, results, false);
            }

            return null;
        }

        private MetricReadersQueryBuilder.SingleQueryItem CreateStandardStoredSingleQuery(IReadOnlyList<MetricResultKey> keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // The first key supplies the base query, the FROM source and the grouping mode; the
            // remaining keys only add columns to that same select.
            var key = keys.First();

            var standardMetric = key.Metric as StandardMetric;

            var queryResult = BuildResult(key);
            var query = queryResult.Query;

            // When the key has a pre-aggregated table, that table decides grouping; otherwise the
            // key itself does.
            var grouping = this.GetPreAggregatedTable(key)?.IsGroupingRequired ?? key.IsGroupingRequired();

            var from = query.Select.From;
            var select = query.Select;
            var weight = query.Weight;
            // If an SQL aggregation is found in the weight expression, using the metric's base
            // connection, it becomes the weight and keeps the original weight type.
            var aggregation = weight?.Expression == null
                ? null
                : SqlAggregationFinder.Find(weight.Expression, standardMetric?.DBMapping.GetBaseConnection()?.Connection);
            if (aggregation != null)
            {
                weight = TypedExpression.Typed<SqlFunction>(aggregation, weight.Type);
            }

            // Result order follows keys: the first key's result, then one result per additional
            // key.
            var queries = (new[] { query.Result }).ToList();

            foreach (var otherKey in keys.Skip(1))
            {
                var metadata = otherKey.ObjectMetadata;
                ITypedExpression<SqlColumn> value = from.CreateColumn(metadata.Value, null);
                ITypedExpression<SqlColumn> w = metadata.Weight != null ? from.CreateColumn(metadata.Weight, null) : null;

                var r = grouping ? otherKey.GroupResult(value, w, false) : new GroupingResult(value, w);

                // Each new column goes to position 0. With keys A, B, C the select lists C, then
                // B, then A's original columns, while queries stays A, B, C.
                select.Columns.Insert(0, r.Result.Expression);
                queries.Add(r.Result);

                // The weight keeps the first non-null value: the base weight if there is one,
                // otherwise the weight of the earliest additional key that has one.
                var t = weight;
                if (weight == null)
                    t = w;

                weight = t;
            }

            // The chosen weight is appended as the last column, after all value columns.
            if (weight != null)
            {
                select.AddColumn(weight.Expression);
            }

            return new SingleQueryItem(query, queries, false);
        }

        private MetricReadersQueryBuilder.SingleQueryItem CreateOlapSingleQuery(IReadOnlyList<MetricResultKey> keys, IReadOnlyList<ColumnAggregation> series, ExternalQueryFilters externalFilters)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            var olapQueryBuilder = new OlapQueryBuilder(this.Project, this.Parameters, canUseSubset: false);

            var (query, results) = olapQueryBuilder.GetOptimizedQuery(keys, series);

            // Paging comes from the first OlapMetricMultiResult: its external query is built with
            // the filters, and if the result is an OlapQuery its HasPaging flag is used; any null
            // step yields false.
            var hasPaging = (query.Queries.OfType<OlapMetricMultiResult>().FirstOrDefault()?.ExternalQuery.BuildQuery(externalFilters)?.Query as OlapQuery)?.HasPaging ?? false;

            return new SingleQueryItem(query, results, hasPaging);
        }
    }
}
