/*
 * Builds the external query for a standard on-demand metric, choosing among three outcomes. If the
 * metric has a custom SQL template matching the active filters and drill-downs, the template's
 * parameters are filled in and run as a direct query with fixed column positions. Otherwise an
 * EmptyData metric yields a query with no SQL. In every other case a SELECT is generated from the
 * project model. IsDirectQuery and BuildQuery apply the same template lookup so that they agree.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Linq;

#nullable enable

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Wraps one metric result key together with the project that the generated query is built
    /// against.
    /// </summary>
    internal sealed class StandardExternalQuerySource : ExternalQuerySource
    {
        public StandardExternalQuerySource(MetricResultKey key, Project project, ReaderParameters parameters)
            : base(key, parameters)
        {
            // The base constructor runs before these checks, so a key of the wrong kind is
            // rejected only after the base has accepted it.
            if (key.Kind != MetricKind.StandardOnDemand)
            {
                throw new ArgumentException("key.Kind != MetricKind.StandardOnDemand", nameof(key));
            }
            if (project is null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            this.Project = project;
        }

        private Project Project { get; }

        public override bool IsDirectQuery(ExternalQueryFilters? filters = null)
        {
            var metric = (StandardMetric)Key.Metric;
            // An EmptyData metric counts as direct even when no custom template matches.
            // This agrees with BuildQuery, which returns a query with no SQL in that case.
            if (metric.OptimizedQueryStrategy == DataDefs.EngineStorageSchema.ExternalData.ExternalKPI.ECalculationMethod.EmptyData)
            {
                return true;
            }

            var optimizedQueryTemplate = GetOptimizedQueryTemplate(filters);
            return !string.IsNullOrEmpty(optimizedQueryTemplate);
        }

        public override ExternalQuery BuildQuery(ExternalQueryFilters? filters = null)
        {
            var effFilters = EffectiveFilters(filters);
            var metric = (StandardMetric)Key.Metric;
            var externalConnection = metric.GetOnDemandConnection(Parameters);

            // metric has some custom SQL query, execute it
            var sqlQuery = BuildOptimizedQuery(externalConnection, filters);
            if (sqlQuery is not null)
            {
                var valueIndex = new ExpressionIndex(SqlExtensions.Null, Key.ObjectMetadata.Value.Type, 0);
                var weightIndex = Key.ObjectMetadata.Weight != null ? new ExpressionIndex(SqlExtensions.Null, Key.ObjectMetadata.Weight.Type, 1) : null;

                // Drill-down columns follow the value column and the optional weight column. With
                // a weight, shift is 2, so the first drill-down reads column 2. Without one, it
                // reads column 1.
                var shift = 1 + (weightIndex != null ? 1 : 0);

                // calculate drill downs in correct order
                var ordered = OnDemandMetricQueryBuilder<StandardMetric>.GetDrillDownsOrder((StandardMetric)Key.Metric, Key.DrillDowns);
                // Indexes follow the order from GetDrillDownsOrder, not the key's own drill-down
                // order, because the custom query returns its columns in that order.
                var drillDowns = DrillDownCollections.ToDrillDownDictionary(Enumerable.Range(0, Key.DrillDowns.Count)
                    .Select(idx => new { idx, item = ordered[idx] })
                    .Select(a => new { a, type = DrillDownTypes.GetMetadataType(a.item.Key, Key.ObjectMetadata.Dimensions) })
                    .Select(a => Pair.Create(a.a.item, new ExpressionIndex(SqlExtensions.Null, a.type, a.a.idx + shift))), 0);

                return new ExternalQuery(sqlQuery, externalConnection, valueIndex, weightIndex, null, drillDowns, null, null, true);
            }

            // Checked only after the custom query, so a matching custom query wins over
            // EmptyData.
            if (metric.OptimizedQueryStrategy == DataDefs.EngineStorageSchema.ExternalData.ExternalKPI.ECalculationMethod.EmptyData)
            {
                return new ExternalQuery(null, externalConnection, (System.Collections.Generic.IEnumerable<ExpressionIndex>)null, null, null, null, null, null, true);
            }

            // This is the generic path. It receives the effective filters, whereas the
            // custom-query path above receives the filters exactly as passed in.
            var builder = new StandardOnDemandMetricQueryBuilder(Project, effFilters.ProcessFilterValues);
            var sqlSelect = builder.GetQuery(Key, Parameters, effFilters);
            return ExternalQuery.From(sqlSelect, externalConnection, Parameters.ConnectionInformation, true);
        }

        private string? GetOptimizedQueryTemplate(ExternalQueryFilters? externalQueryFilters = null)
        {
            var metric = (StandardMetric)Key.Metric;
            var useDirectQueryParameters = this.Parameters;
            var drillDowns = Key.DrillDowns;

            var filters = OnDemandMetricQueryBuilder.GetExternalFilters(Key, useDirectQueryParameters).ToList();

            // Because && binds tighter than ||, the template lookup gives up in three cases: when
            // process filters must be applied, when drill-down filter values are present and the
            // key excludes them, or when any external filter value cannot be used in a custom
            // query.
            if (externalQueryFilters != null && externalQueryFilters.ShouldApplyProcessFilters(Key.ObjectMetadata.Dimensions, Key.Dimensions)
                || (externalQueryFilters?.DrillDownFilterValues != null && Key.DrillDownFilterUsage == DrillDownFilterUsage.Exclude)
                || !OnDemandMetricQueryBuilder.CanByUsedInCustomQuery(filters, item => item.Value))
            {
                return null;
            }

            // The template is chosen by the set of dimensions that carry a filter, not by the
            // filter values themselves.
            var activeDimensionKeys = filters.Select(item => item.Key);

            if (externalQueryFilters.ShouldApplyDrillDownFilter(Key.DrillDownFilterUsage))
            {
                // An applied drill-down filter counts as one more active dimension, so only
                // templates that declare that dimension can match.
                activeDimensionKeys = activeDimensionKeys.Append(externalQueryFilters.DrillDownFilterValues.DimensionKey);
            }

            // Returns null or empty when no template fits. IsDirectQuery and BuildOptimizedQuery
            // both treat either result as "no custom query".
            return metric.FindCustomQuery(drillDowns, activeDimensionKeys);
        }

        private SqlDirectQuery? BuildOptimizedQuery(ConnectionInformation externalConnection, ExternalQueryFilters? externalQueryFilters = null)
        {
            if (externalConnection is null) { throw new ArgumentNullException(nameof(externalConnection)); }

            var optimized = GetOptimizedQueryTemplate(externalQueryFilters);
            if (string.IsNullOrEmpty(optimized))
            {
                return null;
            }

            // The filter list is rebuilt here rather than reused from the lookup because the
            // drill-down filter must now be added with its value, not just its key.
            var activeFilters = OnDemandMetricQueryBuilder.GetExternalFilters(Key, Parameters);

            if (externalQueryFilters != null && externalQueryFilters.ShouldApplyDrillDownFilter(Key.DrillDownFilterUsage))
            {
                var drillDownFilter = externalQueryFilters.DrillDownFilterValues;
                var filterValue = drillDownFilter.ToFilterValue();

                activeFilters = activeFilters.Append(Pair.Create(drillDownFilter.DimensionKey, filterValue));
            }

            var filterValues = OnDemandMetricQueryBuilder.GetFilterValues(activeFilters);

            var queryBuilder = new StandardOnDemandMetricQueryBuilder(Project, externalQueryFilters?.ProcessFilterValues);
            // Substitutes the filter values and the reader parameters into the template text,
            // which produces the final SQL to send over the external connection.
            var parsedQuery = queryBuilder.ReplaceQueryParameters(optimized, Key, this.Parameters, filterValues);

            return new SqlDirectQuery(parsedQuery, externalConnection);
        }        
    }
}
