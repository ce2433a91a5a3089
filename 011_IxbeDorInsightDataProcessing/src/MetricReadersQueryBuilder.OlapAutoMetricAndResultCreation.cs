/*
 * Builds the query set for a metric reader request. Build chooses geo-shape, translation-table or
 * metric-result mode from the reader parameters, and attaches translation table results and
 * process value tables to any non-null outcome. For metric results, process results and the
 * drill-down top filter are built first. Then either a single-result optimization or the common
 * queries are used: base, subtotals, others, totals and sub-aggregations. Each of these sets comes
 * from GetMetricMultiQueryKeys, which filters the result columns and turns each one into a
 * MetricResultKey through CreateKey.
 */
#region using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore.SqlLayer;

#endregion

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed partial class MetricReadersQueryBuilder
	{
		/// <summary>
		/// Builds the OLAP query for one key from the project and reader parameters, then wraps it
		/// with a generated table name.
		/// </summary>
		private MetricResult BuildOlap(MetricResultKey key)
		{
			if (key is null)
			{
				throw new ArgumentNullException(nameof(key));
			}

            var builder = new OlapQueryBuilder(this.Project, Parameters, false);
            MetricQuery query = builder.Build(key);
			
			return CreateMetricResult(key, query);
		}

        private MetricResult BuildAutoMetric(MetricResultKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // The builder receives ProcessResults, so it sees whatever BuildMetricResult last
            // assigned there.
            var builder = new AutoMetricQueryBuilder(this.Project, this.ProcessResults);
            var query = builder.GetQuery
            (key, Parameters, null);

            // Processes are applied to the finished query before it is wrapped, so the result
            // carries the processed query.
            query = ApplyProcesses(key, query);

            return CreateMetricResult(key, query);
        }

        private MetricResult CreateMetricResult(MetricResultKey key, MetricQuery query)
		{
			if (key is null)
			{
				throw new ArgumentNullException(nameof(key));
			}
			
			string metricName = key.Metric.Name;
			// The result table name is derived only from the metric's name through the reader
			// parameters.
			var tableName = Parameters.GenerateTableName(metricName);

			return new MetricResult(key, tableName, query);
		}

		public MetricQueries Build()
		{
			MetricQueries queries;
			// The checks run in priority order: geo parameters win over a translation-table query,
			// which wins over ordinary results. With none of these, Build returns null.
			if (Parameters.GeoParameters != null)
			{
				queries = BuildGeoShapeResult();
			}
			else if (Parameters.IsTranslationTableQuery)
			{
				queries = BuildTranslationTableResult();
			}
			else if (Parameters.Results.Any())
			{
				queries = BuildMetricResult();
			}
			else
			{
				queries = null;
			}

			// Translation table results and process tables are attached only when a query set
			// exists, so a null result stays null.
			if (queries != null)
			{
				queries.TranslationTableResults = TranslationTableResults.AsReadOnly();
                queries.ProcessValueTables = ProcessResults;
			}

			return queries;
		}

		private MetricQueries BuildMetricResult()
		{
		    // Both fields are assigned before any query is built, because GetCommonMetricQueries
		    // reads DrillDownFilterResult.
		    ProcessResults = BuildProcessResults();
			DrillDownFilterResult = BuildTopResult();

			// OptimizeSingleResult returning null falls back to the full set of common queries.
			return OptimizeSingleResult() ?? GetCommonMetricQueries();
		}

		private MetricQueries GetCommonMetricQueries()
		{
			var baseQuery = GetCommonQuery(Parameters.DrillDowns);

			// Subtotals are built only when requested and there are at least two drill-downs. The
			// last drill-down is dropped, each item Iters yields is queried without totals in
			// reverse order, and null queries (no qualifying column) are discarded.
			var subtotals = Parameters.CalculateSubTotals && Parameters.DrillDowns.Count > 1
				? Parameters.DrillDowns.SkipLast(1)
					.Iters()
					.Reverse()
					.Select(item => new {item, result = GetCommonQuery(item, CalculateTotalsMode.None)})
					.Where(a => a.result != null)
					.Select(a => a.result)
					.ToList()
					.AsReadOnly()
				: Sequence.EmptyReadOnlyList<MetricMultiQuery>();

			// Others and totals are queried with empty drill-downs, and only when at least one
			// drill-down exists.
			var others = Parameters.ShowOthers && Parameters.DrillDowns.Any()
				? GetCommonQuery(EmptyDrillDowns, CalculateTotalsMode.Others)
				: null;

			var totals = Parameters.CalculateTotals && Parameters.DrillDowns.Any()
				? GetCommonQuery(EmptyDrillDowns, CalculateTotalsMode.Totals)
				: null;

		    var subAggregations = Parameters.HasSubAggregations()
		        ? Parameters.DrillDowns
		            .Iters()
		            .Reverse()
		            .Select(item => new {item, result = GetSubAggregations(item)})
		            .Where(a => a.result != null)
		            .Select(a => a.result)
		            .ToList()
		            .AsReadOnly()
		        : Sequence.EmptyReadOnlyList<MetricMultiQuery>();

			// The top filter is applied after every query above has been built.
			if (DrillDownFilterResult != null)
			{
				ApplyTopFilter(DrillDownFilterResult);
			}
			
			return new MetricQueries(Parameters.ConnectionInformation)
				       {
					       Query = baseQuery,
					       SubTotals = subtotals,
					       Others = others,
					       Totals = totals,
					       SubAggregations = subAggregations ?? Sequence.EmptyReadOnlyList<MetricMultiQuery>(),
					       DrillDownFilterResult = DrillDownFilterResult,
					       Results = new ReadOnlyCollection<MetricResult>(Results)
				       };
		}

		/// <summary>
		/// Skips fake and translation-table columns, columns rejected by checkSeries, and columns
		/// whose time interval is null or invalid. It also skips columns whose key is null or whose
		/// user filters are empty. The query is lazy and runs when enumerated.
		/// </summary>
		private IEnumerable<KeyValuePair<ColumnAggregation, MetricResultKey>> GetMetricMultiQueryKeys(
			IEnumerable<ColumnDrillDown> drilldowns,
            CalculateTotalsMode totals,
			Func<ColumnAggregation, bool> checkSeries = null)
		{
			if (drilldowns == null)
			{
				throw new ArgumentNullException(nameof(drilldowns));
			}

			var drillDownFilterUsage = GetDrillDownFilterUsage(totals);

			return from column in Parameters.Results
				where !column.Fake && !column.IsTranslationTable()
				where checkSeries is null || checkSeries(column)
				select new {column, interval = Parameters.GetTimeInterval(column)}
				into a where !a.interval.IsNullOrInvalid()
				select new {a, key = CreateKey(a.column, drilldowns, drillDownFilterUsage)}
				into a where a.key != null && !HasEmptyUserFilters(Parameters, a.key)
				select Pair.Create(a.a.column, a.key);
		}

		private static bool HasEmptyUserFilters(ReaderParameters parameters, MetricResultKey key)
		{
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

			// Each user-filter dimension key is resolved through the metadata's Dimensions indexer
			// before the emptiness check.
			var dimensions = key.UserFilters.Keys.Select(dimension => key.ObjectMetadata.Dimensions[dimension]);
			return parameters.UserFilters.HasEmptyUserFilters(dimensions);
		}

		/// <summary>
		/// With no drill-down filter the usage is None. Otherwise, mode None gives Include and
		/// Others gives Exclude. Totals gives None when the requested mode is Both, and Include
		/// otherwise.
		/// </summary>
		private DrillDownFilterUsage GetDrillDownFilterUsage(CalculateTotalsMode totals)
		{
			if (Parameters.DrillDownFilter == null)
			{
				return DrillDownFilterUsage.None;
			}

			switch (totals)
			{
				case CalculateTotalsMode.None:
					return DrillDownFilterUsage.Include;
				case CalculateTotalsMode.Others:
					return DrillDownFilterUsage.Exclude;
				case CalculateTotalsMode.Totals:
					if (Parameters.CalculateTotalsMode == CalculateTotalsMode.Both)
					{
						return DrillDownFilterUsage.None;
					}

					return DrillDownFilterUsage.Include;
				default:
					throw new ArgumentOutOfRangeException(nameof(totals), totals, string.Empty);
			}
		}

        /// <summary>
        /// Returns null when full joins are off and the metric cannot be split by the last
        /// drill-down. For example, take a metric with dimension X and drill-downs [DateTime,
        /// dimension Y]. The key is null, unless UseFullJoinForResults is set, in which case only
        /// DateTime is kept.
        /// </summary>
        private MetricResultKey CreateKey(
            ColumnAggregation series,
            IEnumerable<ColumnDrillDown> drilldowns,
            DrillDownFilterUsage drillDownFilterUsage,
            bool isDrillDownFilter = false)
		{
		    if (series == null)
		    {
		        throw new ArgumentNullException(nameof(series));
		    }

			if (drilldowns == null)
			{
				throw new ArgumentNullException(nameof(drilldowns));
			}

			// Materialized because the drill-downs are enumerated more than once below.
			var commonDrilldowns = drilldowns.ToList();
			// Auto metrics are resolved from object id, name and the aggregation type mapped from
			// the roll-up. Other metrics are looked up in Project.Metrics.
			var metric = series.IsAutoMetric() 
				? GetAutoMetric(series.ObjectId, series.Name, series.RollUpMethod.RollUpType.ToAggregationType()) 
			    : Project.Metrics[series.ObjectId];
			var metadata = MetadataService.GetMetadata(metric);
			var drilldown = commonDrilldowns.Any() ? commonDrilldowns.Last() : null;
			if (!Parameters.UseFullJoinForResults && drilldown != null && !CanCalculateByDrillDown(metadata, drilldown.Key))
			{
				return null;
			}

			var keyDrillDowns = commonDrilldowns.Where(item => CanCalculateByDrillDown(metadata, item.Key)).ToList();
			// Every dimension of the metric's metadata is passed as a filtered column.
			var filteredColumns = metadata.Dimensions.Select(item => item.Key);

			var calendar = Parameters.Calendar;
			var interval = Parameters.GetTimeInterval(series);
			var historyOptions = series.GetHistoryOptions();
			var movingAverage = keyDrillDowns.GetMovingAverage(series.MovingAveragePeriod);
			var userFilters = GetUserFilters(metric.Dimensions);

			return new MetricResultKey(
				metric,
				keyDrillDowns,
				filteredColumns,
				calendar,
				interval,
				series.Filters,
				series.ProcessFilters,
				userFilters,
				historyOptions,
                movingAverage,
		        drillDownFilterUsage,
                isDrillDownFilter,
                series.SummaryType,
                series.IsPercentileRank);
		}

		/// <summary>
		/// Dimension drill-downs need the dimension in the metadata, and date-time drill-downs
		/// always qualify. Process-based kinds need the metadata linked to that process, and any
		/// other kind throws.
		/// </summary>
		private bool CanCalculateByDrillDown(ObjectMetadata metadata, DrillDownKey drilldown)
		{
			if (metadata is null)
			{
				throw new ArgumentNullException(nameof(metadata));
			}

			switch (drilldown.Kind)
			{
				case DrillDownKind.Dimension:
					return metadata.Dimensions.Contains(drilldown.DimensionId);
				case DrillDownKind.DateTime:
					return true;
				case DrillDownKind.SwimlaneGroup:
				case DrillDownKind.ProcessFilterDefinition:
				case DrillDownKind.ProcessStep:
				case DrillDownKind.ProcessTransition:
					return metadata.IsLinkedToProcess(drilldown.ProcessId);
                default:
                    throw DrillDownKey.UnsupportedKind(drilldown);
			}
		}

		private MetricMultiQuery GetCommonQuery(
			IEnumerable<ColumnDrillDown> drilldowns,
            CalculateTotalsMode totalsMode = CalculateTotalsMode.None)
		{
			if (drilldowns == null)
			{
				throw new ArgumentNullException(nameof(drilldowns));
			}

			// An existing list is reused instead of being copied.
			var items = drilldowns as IList<ColumnDrillDown> ?? drilldowns.ToList();
			var filteredResults = GetMetricMultiQueryKeys(items, totalsMode)
				.ToOrderedDictionary();

            // Null signals that no column qualified; callers drop or keep null for such sets.
            if (!filteredResults.Any())
			{
				return null;
			}

			return ResultsQuery(filteredResults, totalsMode, items, false, false);
		}

		private MetricMultiQuery GetSubAggregations(IEnumerable<ColumnDrillDown> drilldowns)
		{
			if (drilldowns == null)
			{
				throw new ArgumentNullException(nameof(drilldowns));
			}

		    var items = drilldowns as IReadOnlyList<ColumnDrillDown> ?? drilldowns.ToList();
		    // A single drill-down item is aggregated in Totals mode, while several items use None.
		    var totalsMode = items.Count > 1
                  ? CalculateTotalsMode.None
                  : CalculateTotalsMode.Totals;
			// Only columns that declare at least one sub-aggregation take part.
			var filteredResult = GetMetricMultiQueryKeys(items, totalsMode, item => item.SubAggregations.Any())
				.ToOrderedDictionary();

			if (!filteredResult.Any())
			{
				return null;
			}

			var query = ResultsQuery(filteredResult, totalsMode, items, true, true);

			// For each result column, builds one expression per sub-aggregation kind over that
			// column's alias in the inner select.
			var subAggregationQueries = query.Results.ToDictionary(
				x => x.Key,
				x => (IDictionary < AggregationKind, ITypedExpression<ISqlExpression>>) x.Key.SubAggregations.ToDictionary(
					y => y,
					y => GetSubAggregationExpression(y, x.Value.Alias(query.Select))
					).AsDictionary());

			// All drill-downs except the last become the grouping columns of the outer select.
			var drilldownQueries =query.DrillDowns
				.SkipLast(1)
				.ChangeValue(item => item.Alias(query.Select))
				.ToOrderedDictionary();

			var subAggregationExpressions = subAggregationQueries.Values.SelectMany(item => item.Values).Expressions();
			var selectGroupBy = drilldownQueries.Values.Expressions().ToList();
			// Wraps the inner query: it selects the sub-aggregation expressions plus the grouping
			// columns and groups by the latter.
			var select = new SqlSelect(
				query.Select,
				subAggregationExpressions.Concat(selectGroupBy),
				selectGroupBy);

			var columns = new QueryColumns{DrillDowns = { drilldownQueries }};
			columns.SubAggregations.Add(subAggregationQueries);

			// The requested drill-downs likewise omit the last item, matching the outer grouping.
			return new MetricMultiQuery(
				select,
				query.Columns,
				columns,
                requestedDrillDowns: items.SkipLast(1));
		}
	}
}
