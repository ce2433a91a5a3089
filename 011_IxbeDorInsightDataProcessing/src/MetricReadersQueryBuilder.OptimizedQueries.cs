/*
 * Builds the SQL for a metric read from one prepared single query. The select's column list is
 * rebuilt from the series results and drill-downs and packed into a MetricMultiQuery. Unless the
 * query is partial, the builder then adds drill-down top filtering, optional wrapping, translation
 * tables, mandatory filters, final drill-down and result filters, paging and ordering. The
 * mandatory-filter helper runs after translation tables are applied. Both methods change the
 * Select objects they are given in place.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed partial class MetricReadersQueryBuilder
	{
		private MetricMultiQuery BuildOptimizedQueries(
			[NotNull] MetricResultKey key,
			[NotNull] IReadOnlyList<ColumnAggregation> series,
			[NotNull] SingleQueryItem singleQueryItem,
			[NotNull] SingleQueryParametersBuilder.SingleQueryParameters queryParameters,
			bool topLevel)
		{
			// make sure the inputs are not null, so that the underlying algorithm can execute properly
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (series == null)
				throw new ArgumentNullException(nameof(series));

			if (singleQueryItem == null)
				throw new ArgumentNullException(nameof(singleQueryItem));
			
			if (queryParameters == null)
				throw new ArgumentNullException(nameof(queryParameters));

			var query = singleQueryItem.Query;
			
			// Zip pairs each series with the result expression at the same position; if the lists
			// differ in length, the extra items of the longer one are dropped.
			var results = series.Zip(singleQueryItem.Results, Pair.Create).ToList();

			var select = query.Select;

			var queryColumns = new QueryColumns();
			var queryOnlyColumns = new QueryColumns();
			
			// Grouping is assumed when the select already groups or any result expression contains
			// an aggregation for this connection; the flag is later passed to the translation and
			// filter steps.
			var hasGroupBy = select.GroupBy.Any() || results.Any(item => SqlAggregationFinder.Find(item.Value.Expression, queryParameters.ConnectionInformation) != null);

			// The column list is emptied so that it holds only the result and drill-down columns
			// rebuilt below.
			select.Columns.Clear();

			var addedColumns = new HashSet<ITypedExpression<ISqlExpression>>();
			
			foreach (var item in results)
			{
				((IDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>>) queryColumns.Results).Add(item.Key, item.Value);
				// queryColumns keeps the raw result expression, while queryOnlyColumns keeps the
				// expression after absent-value filling; both dictionaries throw if a series
				// appears twice.
				var filledResult = ApplyAbsentValuesFillType(item.Key, item.Value);
				((IDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>>) queryOnlyColumns.Results).Add(item.Key, filledResult);
				
				// When two series share the same filled expression, it is added to the SELECT only
				// once, but both dictionary entries are kept.
				if (addedColumns.Add(filledResult))
					select.Columns.Add(filledResult.Expression);
			}
			
			foreach (var item in query.DrillDowns)
			{
				queryColumns.DrillDowns.Add(item.Key, item.Value);
				queryOnlyColumns.DrillDowns.Add(item.Key, item.Value);
				select.Columns.Add(item.Value.Expression);
			}

			// Every result is given the key's interval.
			var resultsIntervals = results.ToDictionary(item => item.Key, item => key.Interval);

			var resultsTypes = results.ToDictionary(item => item.Key, item => item.Value.Type);

			var multiQuery = new MetricMultiQuery(
				query.Select,
				queryColumns,
				queryOnlyColumns,
				resultsIntervals,
				resultsTypes,
				key.DrillDowns,
				query.Dimensions.Keys,
				key.ObjectMetadata,
				query.Queries);

			// Partial queries return here, before any filtering, ordering or paging.
			if (queryParameters.PartialQuery)
				return multiQuery;

			var ascendingSorted = true;

			var drillDownFilter = Parameters.DrillDownFilter;

			if (drillDownFilter != null && topLevel)
			{
				var first = multiQuery.DrillDowns.OneOrDefault();

				// When the filter targets the first drill-down, ordering by the first result in
				// the filter's direction and limiting the row count gives the top-N directly.
				// Wrapping then makes this an inner query, so grouping no longer applies to the
				// outer one.
				if (first.Key == drillDownFilter.DrillDown)
				{
					var orderByDirection = drillDownFilter.FilterType.ToOrderBy();
					var orderBy = new SqlOrderBy(multiQuery.Results.First().Value.Expression, orderByDirection);

					multiQuery.Select.OrderItems.Clear();
					multiQuery.Select.OrderItems.Add(orderBy);

					multiQuery.Select.TopRecordsCount = drillDownFilter.Count;

					multiQuery = multiQuery.Wrap();

					hasGroupBy = false;
					// This becomes true only when the drill-down's own sort direction differs from
					// the filter's, or the filter orders by another series. In that case the final
					// ApplyOrderBy re-sorts; otherwise the top-N order is kept.
					ascendingSorted = first.Key.IsSortedAscending(Parameters) != (orderByDirection == SqlOrderByDirection.Ascending) || first.Key.SourceSeries != drillDownFilter.OrderBy;
				}
				else if (query.Dimensions.GetValueOrDefault(drillDownFilter.DrillDown.Name) is { } filterResult)
				{
					// get SqlSelect for which the 'select top' should be applied
					var selects = GetSelectForApplyTop(multiQuery.Select, filterResult.Expression, drillDownFilter.DrillDown.Name)
						.ToList();

					if (selects.Any())
					{
						// The filter query is trimmed to its drill-down column so that it can act
						// as a subquery filter on each select where the top applies.
						var inner = DrillDownFilterResult.Query.DrillDowns[drillDownFilter.DrillDown.Key];
						DrillDownFilterResult.Query.Select.Columns.RemoveAll(item => item != inner.Expression);
						var useNullableEquiJoin = drillDownFilter.DrillDown.Key.UseNullableEquiJoin(Parameters);
						foreach (var select1 in selects)
						{
							var filter = drillDownFilter.BuildTopFilter(DrillDownFilterResult.Query.Select, inner.Expression, select1.Item2, useNullableEquiJoin, true);
							select1.Item1.AddWhere(filter);
						}
					}
				}
			}

			// A grouped query whose drill-downs use translations is wrapped before translation
			// tables are joined.
			var wrappedMultiQuery = hasGroupBy && key.DrillDowns.Any(item => item.HasTranslation()) ?
				multiQuery.Wrap() :
				multiQuery;

			MetricMultiQuery multiQuery1 = wrappedMultiQuery;

			// After wrapping, the outer query no longer groups, so the flag stays set only if no
			// wrap happened.
			hasGroupBy = hasGroupBy && wrappedMultiQuery == multiQuery;
	        
			multiQuery = ApplyTranslationTablesInOptimizedQuery(multiQuery1, hasGroupBy, out var duplicatedShowAllDimensionValues);
            
			var selectResults = results.Select(item => item.Key).ToList();
			ApplyMandatoryFiltersInOptimizedQuery(multiQuery, selectResults, hasGroupBy);

			Func<ColumnDrillDown, bool> isOnDemandYield = null;
			if (key.IsOnDemand())
			{
				var metric = (IDBMappingDocument) key.Metric;

				// For on-demand metrics, a drill-down yields only if it is a process or if its
				// field exists in the database mapping. Timed drill-downs use the time dimension
				// id as the field. The memoized predicate is shared by paging and ordering.
				isOnDemandYield = Lambda.Memoize<ColumnDrillDown, bool>(
					item =>
					{
						var fieldName = item.Key.IsTimed ? key.Metric.TimeDimensionId : item.Name;
						return item.Key.IsProcess || fieldName != null && metric.HasDatabaseField(fieldName);
					},
					ReaderParametersComparers.ColumnDrillDown,
					0);
			}

			// Nested queries only get ordering; drill-down filters, result filters and paging are
			// applied at the top level.
			if (!topLevel)
			{
				ApplyOrderBy(multiQuery, isOnDemandYield);
				return multiQuery;
			}

			if (multiQuery.DrillDowns.Count > 0)
			{
				ApplyFinalDrillDownFilters(multiQuery, Parameters);

				if (multiQuery.DrillDowns.One())
				{
					ApplyFinalResultFilters(multiQuery, Parameters, false);
				}
				else if (results.Any(item => item.Key.ResultFilter != null))
				{
					// pick the first drilldown
					var drillDown = multiQuery.Source.DrillDowns.First();

					// make a key using it
					var subKey = key.Totals(drillDown.Key).Change(drillDownFilterUsage: key.DrillDownFilterUsage);

					// issue a query and get the column for it
					var subquery = subKey != null ? BuildResultCore(subKey)?.Query : null;

					// With several drill-downs, result filters run on a totals query over the
					// first drill-down. That query's drill-down column then feeds an IN condition
					// in the main select's HAVING.
					if (subquery != null)
					{
						var existing = results.ToDictionary(item => item.Key, item => subquery.Result);

						// apply result filters to the series using the newly issued query
						ApplyFinalResultFilters(subquery.Select, existing, Parameters, false);

						if (multiQuery.Source.DrillDowns.GetValueOrDefault(drillDown.Key) is { } multiquerydd)
						{
							subquery.Select.Columns.Clear();
							// select only the drilldown column of the subquery
							subquery.Select.Columns.Add(subquery.DrillDowns[drillDown.Key.Key].Expression);

							var operands = SqlOperator.GetIn(multiquerydd.Expression, subquery.Select, false);

							multiQuery.Select.Having.AndAdd(operands);
						}
					}
				}
			}

			// Paging is skipped when the single query already carries it.
			multiQuery = singleQueryItem.PaggingApplyed ? multiQuery : ApplyPaging(multiQuery, queryParameters.ConnectionInformation.DatabaseType, isOnDemandYield);

			if (ascendingSorted)
				ApplyOrderBy(multiQuery, isOnDemandYield);

			return multiQuery;
		}

		private void ApplyMandatoryFiltersInOptimizedQuery(
			[NotNull] MetricMultiQuery multiQuery,
			[NotNull] IReadOnlyCollection<ColumnAggregation> results,
			bool hasGroupBy)
		{
			// makes sure the inputs are proper, so that the algorithm does not break
			if (multiQuery == null)
				throw new ArgumentNullException(nameof(multiQuery));

			// When all dimension values must be shown, no mandatory filter is added, so rows
			// without values survive.
			if (Parameters.ShowAllDimensionValues != ShowAllDimensionValues.No && Parameters.DrillDowns.Any(IsShowAllDimensionValues))
				return;

			if (Parameters.DrillDowns.Any() || results.Count > 1)
			{
				// passing the mandatory filter to translation tables
				var translations = GetTranslationTableSeries(multiQuery.DrillDowns.Keys, (translationSeries, drilldown) => ((IDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>>) multiQuery.Results)[translationSeries]).ToDictionary();
				var resultsWithTranslation = results.Concat(translations.Keys);

				var mandatory = CalculateIsMandatory(resultsWithTranslation, Parameters.DrillDowns);

				// On Firebird, subselect expressions are referenced rather than inlined; for other
				// databases wrap is null and expressions are used unchanged.
				Func<ISqlExpression, ISqlOperand> wrap = Parameters.ConnectionInformation.DatabaseType == EDatabaseType.Firebird
					? item => item.Is<SqlSelect>()
						? item.Reference()
						: item
					: default(Func<ISqlExpression, ISqlOperand>);

				var filter = BuildMandatoryFilter(
					multiQuery.Results.Where(item => mandatory(item.Key))
					          .Select(item => wrap?.Invoke(item.Value.Expression) ?? item.Value.Expression)
					          .ToList());

				multiQuery.Select.AddFilter(filter, hasGroupBy);
			}
		}
        
	}
}
