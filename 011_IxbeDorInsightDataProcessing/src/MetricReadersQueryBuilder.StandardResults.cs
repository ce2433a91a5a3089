/*
 * Resolves the drill-down columns, caches metric results and builds queries for the metric reader.
 * GetResult returns a cached result or calls BuildResult. BuildResult first checks the key for
 * percentile-rank, moving-average, extended-history and overlapped-summary wrappers. Otherwise it
 * tries an additive build and then a builder chosen by the metric kind. A drill-down is looked up
 * among the original drill-downs first. If it is not there, a temporary drill-down is reused or
 * created, and a new one is registered in AllDrillDowns with the next index in DrillDownIndexes. A
 * saved standard metric is built as a SQL select over either the table from GetPreAggregatedTable
 * or the metadata table, and then gets grouping, filters and processes applied.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore.SqlLayer;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
	{
        private ColumnTimeDrillDown GetDrillDown(ETimeInterval frequency)
        {
            return GetDrillDown(new DrillDownKey(frequency), key => new ColumnTimeDrillDown(key));
        }

        private ProcessDrillDownColumn GetProcessDrillDown(DrillDownKey key)
        {
            return GetDrillDown<ProcessDrillDownColumn>(key, ProcessDrillDownColumn.Factory);
        }

        /// <summary>
        /// The original drill-downs take priority. When GetItemOrDefault finds no original of type
        /// T it yields null, and the lookup falls through to the temporary set, which may create
        /// the drill-down with the given factory.
        /// </summary>
        private T GetDrillDown<T>(DrillDownKey key, Func<DrillDownKey, T> factory) where T : ColumnDrillDown
        {
            if (key == default(DrillDownKey))
                throw new ArgumentOutOfRangeException(nameof(key), key, $"{nameof(key)} == default");

            var result = OriginalDrillDowns.GetItemOrDefault(key, default(T));

            if (result == null)
                result = GetTemporaryDrillDown<T>(key, factory);

            return result;
        }

        private ColumnTimeDrillDown GetTemporaryDrillDown(ETimeInterval frequency)
        {
            // Unlike GetDrillDown, this goes straight to the temporary set, so it throws when the
            // date-time key for this frequency is one of the original drill-downs.
            return GetTemporaryDrillDown(DrillDownKey.DateTime(frequency), key => new ColumnTimeDrillDown(key));
        }

        private T GetTemporaryDrillDown<T>(DrillDownKey key, Func<DrillDownKey, T> factory) where T : ColumnDrillDown
        {
            if (key == default(DrillDownKey))
                throw new ArgumentOutOfRangeException(nameof(key), key, $"{nameof(key)} == default");

            // A temporary drill-down must never shadow an original one with the same key, because
            // GetDrillDown would then return the original while temporary code used a different
            // instance.
            if (OriginalDrillDowns.Contains(key))
                throw new ArgumentOutOfRangeException(nameof(key), key, $"{nameof(OriginalDrillDowns)}.Contains({nameof(key)})");

            // Reusing an existing temporary drill-down keeps each key mapped to one instance,
            // however many times it is requested.
            if (!AllDrillDowns.TryGetItem(key, out T result))
            {
                result = factory(key);
                AddTemporaryDrillDown(result);
            }

            return result;
        }

        private void AddTemporaryDrillDown(ColumnDrillDown value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            AllDrillDowns.Add(value);
            // The index is the dictionary count before the insert, so temporary drill-downs get
            // consecutive indexes; for example, with three entries already present the new one
            // gets index 3.
            DrillDownIndexes.Add(value, DrillDownIndexes.Count);
        }

        /// <summary>
        /// Adapts OrderByDrillDownSelector so that key/value pairs can be ordered by their
        /// drill-down key.
        /// </summary>
        private int OrderByDrillDownPair<TDrillDown, TValue>(KeyValuePair<TDrillDown, TValue> pair)
            where TDrillDown : ColumnDrillDown
        {
            return OrderByDrillDownSelector(pair.Key);
        }

        private string Translate(string value)
        {
            // A missing translation becomes an empty string, so callers never get null.
            return DataDefs.Project.LocalizationTables.Translate(value, TranslationMap) ?? string.Empty;
        }

        private AutoMetric GetAutoMetric(ObjectId objectId, string fieldId, AggregationType aggregationType)
        {
            // The tuple key caches one AutoMetric for each object, field and aggregation
            // combination, so repeated requests reuse the metric that was already created.
            var key = (objectId, fieldId, aggregationType);

            return AutoMetrics.GetOrAdd(key, item => AutoMetric.Create(new AutoMetricReference()
            {
                Id       = item.objectId.Id,
                Name     = item.objectId.Name,
                Document = Project.Records[item.objectId],

                FieldId     = item.fieldId,
                Aggregation = item.aggregationType,
            }, Project.SolutionConfiguration));
        }

        private MetricResult GetResult(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // Memoizes results: a key is built at most once through this method, and the built
            // result is stored in Results.
            if (!Results.TryGetItem(key, out var result))
            {
                result = BuildResult(key);
                Results.Add(result);
            }

            return result;
        }

        [SuppressMessage("Microsoft.Style", "IDE0031:Use null propagation", MessageId = "Key")]
        private MetricResult FindResult(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // Unlike GetResult, this only looks in the cache and returns null instead of building
            // the result.
            return Results.GetItemOrDefault(key, @default: null);
        }

		private MetricResult BuildResult(MetricResultKey key)
		{
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // The checks run in a fixed order, so a key that is both a percentile rank and a
            // moving average takes the percentile path. Each wrapper is handled before the plain
            // metric kind.
            if (key.IsPercentileRank) 
            {
				var result = BuildPercentileRank(key);

				return CreateMetricResult(key, result);
            }

            if (key.ApplyMovingAverage)
            {
                var result = BuildMovingAverage(key);

                return CreateMetricResult(key, result);
            }

            if (key.IsHistoryExtended())
            {
                var result = BuildExtendedHistory(key);

                return CreateMetricResult(key, result);
            }

            // Derived metrics skip the overlapped-summary path and continue to the additive and
            // kind-based builders.
            if (key.IsSummaryTypeOverlappedFinal() && (key.Kind != MetricKind.Derived))
            {
                var result = BuildSummaryTypeOverlapped(key);

                return CreateMetricResult(key, result);
            }

            // TryBuildAdditiveResult returns null when it does not apply, and control then falls
            // to the kind-specific builder.
            return TryBuildAdditiveResult(key) ?? BuildResultCore(key);
        }

        private MetricResult BuildResultCore(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            switch (key.Kind)
            {
                case MetricKind.StandardOnDemand:
                    return BuildStandardOnDemand(key);

                case MetricKind.StandardSaved:
                    // The special time aggregation returns null when it does not apply, and the
                    // plain saved-metric query is built instead.
                    return BuildSpecialTimeAggregation(key)
                        ?? BuildStandardSaved(key);

                case MetricKind.ProcessOnDemand:
                    return BuildProcessMetricOnDemand(key);

                case MetricKind.Derived:
                    // The optimized derived build returns null when it cannot be used, which
                    // triggers the general derived build.
                    return BuildOptimizedDerived(key)
                        ?? BuildDerived(key);

                case MetricKind.Olap:
                    return BuildOlap(key);

                case MetricKind.AutoMetric:
                    return BuildAutoMetric(key) ;

                default:
                    throw new NotSupportedException($"Metric kind == {key.Kind}");
            }
        }

        private MetricResult BuildStandardSaved(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var metadata = key.ObjectMetadata;

            // When GetPreAggregatedTable returns a result, its database name and its grouping flag
            // replace those taken from the metadata and the key.
            var preAggregatedTableResult = GetPreAggregatedTable(key);

            var dbName = preAggregatedTableResult?.DbName ?? metadata.DbName;

            var table = new SqlTable(dbName);

            var select = new SqlSelect(table);

            var value  = table.CreateColumn((MetadataItem<string>)metadata.Value);

            // The weight column is optional; when metadata has no weight, null is passed on to the
            // grouping result and the query.
            var weight = ((MetadataItem<string>)metadata.Weight != null) ? table.CreateColumn((MetadataItem<string>)metadata.Weight) : null;

            var isGroupingRequired =
                preAggregatedTableResult == null ?
                    key.IsGroupingRequired() :
                    preAggregatedTableResult.IsGroupingRequired;

            // When grouping is required, the key aggregates the value and weight columns with
            // byTime false; otherwise the raw columns are selected unchanged.
            var queryResult = isGroupingRequired ?
                key.GroupResult(value, weight, byTime: false) :
                new GroupingResult(value, weight);

            queryResult.ApplyGroupResult(select);

            // A table without its own Time column falls back to the default time expression, which
            // later disables grouping by time drill-downs.
            var time = ((MetadataItem<string>)metadata.Time) != null ?
                table.CreateColumn((MetadataItem<string>)metadata.Time).AsSimple() :
                QueryExtensions.GetDefaultTimeExpression();

            var dimensions = key.DimensionExpressions(table);

            var drillDowns = GetDrillDownExpressions(key, dimensions, time);

            foreach (var drillDown in drillDowns)
            {
                select.Columns.Add(drillDown.Value.Expression);

                // Constant drill-down columns, such as the NULL placeholders for process and
                // swimlane kinds, are selected but never grouped. Timed drill-downs are also left
                // out of GROUP BY when the table has no Time column.
                if (isGroupingRequired && !drillDown.Value.Expression.Is<SqlConstant>()
                    && IsShouldGroupMetricByTimeDrilldown(metadata, drillDown.Key.Key))
                {
                    select.GroupBy.Add(drillDown.Value.Expression);
                }
            }

            var query = new MetricQuery(
                select,
                queryResult.Result,
                queryResult.Weight,
                time,
                drillDowns,
                dimensions,
                queries: null,
                external: null
            );

            // Filters change the query in place and are applied before processes. ApplyProcesses
            // returns a query, so its result replaces the current one.
            ApplyFilters(key, query);

            query = ApplyProcesses(key, query);

            return CreateMetricResult(key, query);
        }

        /// <summary>
        /// Returns true whenever the table has a Time column. Without one, it returns true only
        /// when the drill-down's IsTimed equals false. For example, Time null and a date-time
        /// drill-down give false.
        /// </summary>
        private static bool IsShouldGroupMetricByTimeDrilldown(MetricObjectMetadata metadata, DrillDownKey drillDown)
        {
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            // should group metric by time drilldown except
            // the case when tracker has no own Time column and drilldown is the time drilldown
            // in this case no need to group data by Time
            return (((MetadataItem<string>)metadata.Time) != null) || (drillDown.IsTimed == false);
        }

        private DrillDownDictionary<ITypedExpression<ISqlExpression>> GetDrillDownExpressions(
            MetricResultKey key,
            IDictionary<string, ITypedExpression<ISqlExpression>> dimensions,
            ITypedExpression<ISqlExpression> time)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // The projection is lazy and is enumerated by the collection initializer. The
            // dictionary is pre-sized to the number of drill-downs on the key.
            var drillDownExpressions = key.DrillDowns.Select(item =>
            {
                var expression = GetDrillDownExpression(key, item.Key, dimensions, time);

                return Pair.Create(item, expression);
            });

            return new DrillDownDictionary<ITypedExpression<ISqlExpression>>(key.DrillDowns.Count)
            {
                drillDownExpressions
            };
        }

        private ITypedExpression<ISqlExpression> GetDrillDownExpression(MetricResultKey key, DrillDownKey drillDown, IDictionary<string, ITypedExpression<ISqlExpression>> dimensions, ITypedExpression<ISqlExpression> time)
        {
            // Dimension and date-time kinds are read from the table. The swimlane and process
            // kinds become typed NULL columns here, and any other kind throws.
            switch (drillDown.Kind)
            {
                case DrillDownKind.Dimension:
                    return GetDimensionDrillDownExpression(drillDown.DimensionId, dimensions);

                case DrillDownKind.DateTime:
                    return GetDateTimeDrillDownExpression(key, drillDown.Frequency, time);

                case DrillDownKind.SwimlaneGroup:
                    return SqlExtensions.Null.ShadowCopy().Typed(DrillDownTypes.SwimlaneGroup);

                case DrillDownKind.ProcessFilterDefinition:
                    return SqlExtensions.Null.ShadowCopy().Typed(DrillDownTypes.ProcessFilterDefinition);

                case DrillDownKind.ProcessStep:
                    return SqlExtensions.Null.ShadowCopy().Typed(DrillDownTypes.ProcessStep);

                case DrillDownKind.ProcessTransition:
                    return SqlExtensions.Null.ShadowCopy().Typed(DrillDownTypes.ProcessTransition);

                default:
                    throw DrillDownKey.UnsupportedKind(drillDown);
            }
        }

        private ITypedExpression<ISqlExpression> GetDimensionDrillDownExpression(string dimensionId, IDictionary<string, ITypedExpression<ISqlExpression>> dimensions)
        {
            if (dimensionId == null)
                throw new ArgumentNullException(nameof(dimensionId));

            if (dimensions == null)
                throw new ArgumentNullException(nameof(dimensions));

            // The dimensions dictionary's indexer is used directly, so a drill-down on a dimension
            // missing from it throws instead of returning null.
            return dimensions[dimensionId];
        }

        private ITypedExpression<ISqlExpression> GetDateTimeDrillDownExpression(MetricResultKey key, ETimeInterval frequency, ITypedExpression<ISqlExpression> time)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            if (time == null)
                throw new ArgumentNullException(nameof(time));

            var history = key.History;

            // When the key has history, the time column is shifted by the duration of the history
            // period; otherwise the duration is null.
            var duration = history?.Period.ToDuration();

            var column = time.Expression.Shift(duration);

            // For a metric stored to the database, a frequency at or below its calculation
            // interval in ETimeInterval order uses the stored time as is. Any coarser frequency is
            // bucketed by Measure, using the key's calendar options.
            if ((key.Metric.StoreDataToDatabase) && (frequency <= key.Metric.CalculationInterval()))
                return column.ShadowCopy().Typed(time.Type);

            return column.Measure(frequency, key.CalendarOptions).Typed(time.Type);
        }

        private MetricResult BuildStandardOnDemand(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // The on-demand standard query comes from a separate builder. Processes are then
            // applied here, in the same way as for saved metrics.
            var queryBuilder = new StandardOnDemandMetricQueryBuilder(Project, ProcessResults);

            // build dataTable standard metric
            var metricQuery = queryBuilder.GetQuery(key, Parameters);

            metricQuery = ApplyProcesses(key, metricQuery);

            return CreateMetricResult(key, metricQuery);
        }

        private MetricResult BuildProcessMetricOnDemand(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // Process statistics queries are built by ProcessMetricQueryBuilder from the project,
            // and then pass through the same ApplyProcesses and CreateMetricResult steps.
            var builder = new ProcessMetricQueryBuilder(Project);

            // build process statistics query for metric calculation
            var metricQuery = builder.BuildQuery(key, Parameters);

            metricQuery = ApplyProcesses(key, metricQuery);

            return CreateMetricResult(key, metricQuery);
        }
    }
}
