/*
 * Builds the SQL metric query for an AutoMetric on top of the inherited on-demand builder.
 * GetQuery sends first/last and percentile aggregations to the inherited helpers. For any other
 * aggregation it builds the source itself: the aggregate column from ApplyResult, the time filter
 * and the drill-downs. Every path then gets the key's filters and the external filters before it
 * is turned into a MetricQuery. GetOptimizedQuery shares one source, one set of drill-downs and
 * one set of filters, all taken from the first key, and adds one aggregate column per key by
 * switching the source's document. The overrides give the base the median description and the
 * metric's value item, and they add the time filter ahead of the base source filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class AutoMetricQueryBuilder : OnDemandMetricQueryBuilder<AutoMetric>
	{
		// #region Creation

		internal AutoMetricQueryBuilder(Project project, ProcessValueTables processResults)
			: base(project, processResults)
		{ }
		internal AutoMetricQueryBuilder(Project project, IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processValues)
			: base(project, processValues)
		{ }

		// #endregion
		// #region Operation

		internal MetricQuery GetQuery(MetricResultKey key, ReaderParameters parameters, ExternalQueryFilters externalQueryFilters = null)
		{
			if (key == null) { throw new ArgumentNullException(nameof(key)); }
			if (parameters == null) { throw new ArgumentNullException(nameof(parameters)); }

			// Any other metric type fails here, before a source is built.
			if (!(key.Metric is AutoMetric metric)) { throw new ArgumentException($"{nameof(key)}.{nameof(key.Metric)} is not {nameof(AutoMetric)}."); }

			var queryParameters = new QueryParameters(metric, Project, key.Interval, parameters.ParameterValues);
			ComplexQuery query;
			// First/last is tested before percentile, so a metric matching both takes the
			// first/last path.
			if (FirstLastHelper.IsFirstLast(metric.Aggregation))
			{
				query = GetFirstLastQuery(metric, key, parameters, queryParameters, null);
			}
			else if (metric.IsPercentile())
			{
				query = GetPercentileQuery(metric, key, parameters, queryParameters, null);
			}
			else
			{
				// Null marks the general path, which is built in the else branch below.
				query = null;
			}

			if (query != null)
			{
				if (metric.IsWeighted())
				{
					// These paths add no count weight of their own the way ApplyResult does, so
					// weighted metrics get a NULL column inserted at index 1.
					query.Query.Columns.Insert(1, SqlExtensions.Null.ShadowCopy());
				}
			}
			else
			{
				var querySource = CreateSource(metric, key, parameters, queryParameters, null);
				var result = ApplyResult(metric, querySource);
				var time = querySource.GetTime();
				// Filtering uses the unshifted time; the shifted time below is only used to build
				// the drill-downs.
				ApplyTimeFilter(querySource, time, key.Interval);

				var timeShift = querySource.GetTime(key.TimeShift());
				var dimensions = querySource.GetDimensions();
				var drillDowns = GetDrillDowns(querySource, key.DrillDowns, dimensions, timeShift, parameters.Calendar);
				ApplyDrillDowns(querySource.Select, drillDowns, metric);
				query = new ComplexQuery(querySource.Select, result.Result, time, drillDowns, dimensions, querySource) { Weight = result.Weight };
			}
			// Filters are applied after the branch, so they reach the query whichever path built
			// it.
			ApplyFilters(key, query, parameters);
			// ApplyExternalFilters may return a different query object, hence the reassignment.
			query = ApplyExternalFilters(query, externalQueryFilters);

			var externalSource = new AutoMetricExternalQuerySource(key, Project, parameters);
			return query.ToMetricQuery(key, externalSource);
		}
		/// <summary>
		/// Adds the aggregation of the metric's value dimension to the select and returns it. A
		/// weighted metric also gets a count of that dimension as its weight column. Otherwise
		/// Weight is null.
		/// </summary>
		private GroupingResult ApplyResult(AutoMetric metric, OnDemandQuerySource source)
		{
			if (metric == null) { throw new ArgumentNullException(nameof(metric)); }
			if (source == null) { throw new ArgumentNullException(nameof(source)); }

			var aggregator = new RecordRollUpHelper(DeploySource.Connection);
			var dimension = source.GetDimension(metric.Value.Id);
			var result = aggregator.Aggregation(metric.Aggregation, dimension);
			source.Select.AddColumn(result.Expression);

			GroupingResult groupingResult;
			if (metric.IsWeighted())
			{
				var weight = dimension.Transform(item => item.Count());
				source.Select.AddColumn(weight.Expression);

				groupingResult = new GroupingResult(result, weight);
			}
			else
			{
				groupingResult = new GroupingResult(result, null);
			}
			return groupingResult;
		}
		/// <summary>
		/// Builds one query for several keys. Interval, drill-downs and filters come from the first
		/// key only, and every key's metric must be an AutoMetric, or the cast throws. An empty
		/// list returns null. The returned list holds one aggregate column per key, in key order.
		/// Any weight columns are added to the select but are not returned.
		/// </summary>
		internal Tuple<MetricQuery, IReadOnlyList<ITypedExpression<ISqlExpression>>> GetOptimizedQuery(IReadOnlyList<MetricResultKey> keys, ReaderParameters parameters, ExternalQueryFilters externalQueryFilters = null)
		{
			if (keys == null) { throw new ArgumentNullException(nameof(keys)); }
			if (parameters == null) { throw new ArgumentNullException(nameof(parameters)); }
			if (keys.Count == 0) { return null; }

			var firstKey = keys[0];
			var firstMetric = (AutoMetric)firstKey.Metric;
			var firstParameters = new QueryParameters(firstMetric, Project, firstKey.Interval, parameters.ParameterValues);
			var querySource = CreateSource(firstMetric, firstKey, parameters, firstParameters, null);

			var timeShift = querySource.GetTime(firstKey.TimeShift());
			var dimensions = querySource.GetDimensions();
			var drillDowns = GetDrillDowns(querySource, firstKey.DrillDowns, dimensions, timeShift, parameters.Calendar);
			ApplyDrillDowns(querySource.Select, drillDowns, firstMetric);
			// The result is a NULL placeholder typed from the first key's metadata, because the
			// real values are the per-key columns collected below. Unlike GetQuery, the time
			// passed here is the shifted one.
			var result = 
				new ComplexQuery(querySource.Select, SqlExtensions.Null.ShadowCopy().Typed(firstKey.ObjectMetadata.Value.Type), timeShift, drillDowns, dimensions, querySource);

			ApplyFilters(firstKey, result, parameters);
			result = ApplyExternalFilters(result, externalQueryFilters);

			var resultColumns = new List<ITypedExpression<ISqlExpression>>(keys.Count);
			foreach (var keyValue in keys)
			{
				var metric = (AutoMetric)keyValue.Metric;
				// The shared source must point at this metric's document before ApplyResult looks
				// up its value dimension.
				querySource.ChangeDocument(metric);

				var groupingResult = ApplyResult(metric, querySource);
				resultColumns.Add(groupingResult.Result);
			}
			// An external source only makes sense when the query serves a single key.
			var externalSource = keys.Count == 1 ? new AutoMetricExternalQuerySource(firstKey, Project, parameters) : null;
			return Tuple.Create(result.ToMetricQuery(firstKey, externalSource), (IReadOnlyList<ITypedExpression<ISqlExpression>>)resultColumns);
		}
		protected override PercentileDescription GetPercentileDescription(AutoMetric metric)
		{
			if (metric == null) { throw new ArgumentNullException(nameof(metric)); }

			// The median runs over the value field's linked source, qualified by the alias of the
			// first root source, so at least one root source must exist.
			var operand = new FieldOperand(metric.FindLink(metric.Value.Id).Source) { TableAlias = metric.DBMapping.RootSources[0].AliasOrName };
			var expression = new MathExpression(operand);

			var operandFunc = new SpecialAggregationFunctionOperand(MedianFuncName, Enumerable.Empty<string>()); 
			var function = new MathExpression(operandFunc);

			return new PercentileDescription(MedianFuncName, function, expression, null);
		}
		protected override DimensionItem MetricValue(AutoMetric metric)
		{
			if (metric == null) { throw new ArgumentNullException(nameof(metric)); }
			return metric.Value;
		}
		/// <summary>
		/// Adds the time filter first, then the base filters.
		/// </summary>
		protected override void ApplySourceFilters(AutoMetric metric, OnDemandQuerySource querySource, ITypedExpression<ISqlExpression> time, DateTimeInterval interval = null, bool onlyWhere = false)
		{
			ApplyTimeFilter(querySource, time, interval);
			base.ApplySourceFilters(metric, querySource, time, interval, onlyWhere);
		}

		private static void ApplyTimeFilter(OnDemandQuerySource querySource, ITypedExpression<ISqlExpression> time, DateTimeInterval interval)
		{
			if (querySource == null) { throw new ArgumentNullException(nameof(querySource)); }
			// A date filter is added only when the interval exists, is actual, and a time
			// expression was resolved.
			if (interval?.IsActual == true && time != null)
			{
				var dateFilter = interval.CreateFilter(time.Expression, false);
				querySource.Select.AddFilter(dateFilter);
			}
		}
		// #endregion
	}
}
