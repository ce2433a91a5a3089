using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Queries;
using IxbeDor.Insight.DataProcessing.Sql.MetricTimeGroup;
using System.Linq;
using System;
using System.Collections.Generic;
using DrillDownFilter = IxbeDor.Insight.DataProcessing.DrillDownFilter;

namespace WcfDataService.Code
{
	/// <summary>
	/// Helper class for building <see cref="ReaderParameters"/> for the given chart.
	/// </summary>
	internal sealed partial class ReaderParametersBuilder
	{
		/// <summary>
		/// Gets the column that matched to the given series.
		/// </summary>
		/// <param name="parameters">Reader parameters.</param>
		/// <param name="series">Chart series.</param>
		/// <param name="filter">Dimensional filter.</param>
		/// <param name="request">Request configuration.</param>
		/// <param name="definition">Data definition.</param>
		/// <param name="applyGlobalFilter">Whether the definition filter is applied to the result.</param>
		/// <returns>Created column.</returns>
		private ColumnAggregation GetSeriesForMetric(ReaderParameters parameters, BaseSeries series, DimensionFilter filter, DataRequestConfiguration request, BaseDataDefinition definition, bool applyGlobalFilter)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			if (series == null)
				throw new ArgumentNullException("series");

			if (request == null)
				throw new ArgumentNullException("request");

			if (definition == null)
				throw new ArgumentNullException("definition");

			ColumnAggregation column;

			// A metric series becomes one column (or a metric group column); translation-table
			// series map directly; any other series type yields a Fake column with no object.
			if (series is MetricSeries)
			{
				var met = (MetricSeries)series;
				column = InterfaceConvert.GetAggregation(met, Project, request.GeoLayerDetails());

				var servFil = met.DimensionFilter;
				if (filter != null)
					servFil = DimensionFilter.Merge(servFil, filter);

				// Scope values skip "Global DateTime" and any dimension whose drill-down exists
				// but is not a DimensionDrillDown, so those are never added as column filters.
				var scopeValues = GetScopeValues(servFil.DimensionValues, definition).ToList();

				if (scopeValues.Any())
				{
					// A scope value with no values at all means nothing can match, so the column
					// is marked Fake and reads no data.
					column.Fake = scopeValues.Any(value => !value.Values.Any());
					var filters = GetScopeFilters(scopeValues);
					filters.ForEach(item => column.Filters.Add(item.Key, item.Value));
				}

				var condition = GetTimeFilter(servFil, parameters.TimeCondition, false);
				// A time condition is attached only when it differs from the shared one; an
				// invalid merged period marks the column Fake.
				if (condition != null && condition != parameters.TimeCondition)
				{
					column.Fake = column.Fake || condition.IsInvalid;
					column.TimeCondition = condition;
				}

				// adjust metric group column if it is required
				if (column.IsMetricGroup)
				{
					MetricGroupDocument metricGroup;
					// A metric group missing from the project cannot be expanded, so the column is
					// kept but marked Fake.
					if (!Project.MetricGroups.TryGet(column.ObjectId, out metricGroup))
					{
						column.Fake = true;
					}
					else
					{
						var filterMetricName = GetMetricNameFilter(parameters, definition, column);
						// Each member metric is resolved recursively without the dimension filter
						// passed in, then joined to the group column; duplicates by title are
						// dropped.
						var aggregations = metricGroup.Metrics
							.Where(seria => filterMetricName(seria.Appearance.Caption))
							.Select(seria => new { original = seria, child = GetSeriesForMetric(parameters, seria, null, request, definition, applyGlobalFilter) })
							.Select(a => ColumnAggregation.JoinToMetricGroup(a.child, column))
							.Distinct(ColumnAggregationByTitleComparer)
							.ToList();

						// A group is only usable when the metric name is drilled down (all members
						// kept) or exactly one member survives the name filters; several survivors
						// without such a drill-down cannot be shown as one column and are marked
						// Fake.
						if (!aggregations.Any())
						{
							column.Fake = true;
						}
						else if (IsMetricNameDrillDown(request))
						{
							var group = (MetricGroupColumn)column;
							group.Metrics = aggregations.AsReadOnly();
						}
						else if (aggregations.One())
						{
							// The single surviving member replaces the group column, so callers
							// receive a plain metric column.
							column = aggregations.Single(); // Metric name is defined by filters.
						}
						else
						{
							column.Fake = true;
						}
					}
				}
			}
			else if (series is TTSeries)
			{
				column = InterfaceConvert.GetAggregation(Project, (TTSeries)series);
			}
			else
			{
				column = new ColumnAggregation(null) { Fake = true };
			}

			// The definition's filter item is applied to the result only when the caller allowed
			// global filtering.
			if (InterfaceConvert.HasFilterItem(series.DataDefinition) && applyGlobalFilter)
			{
				var filterItem = series.DataDefinition.FilterItem;
				column.ResultFilter = InterfaceConvert.GetFilterValue(filterItem);
			}

			return column;
		}

		/// <summary>
		/// Converts given values to suitable dictionary for reader.
		/// </summary>
		/// <param name="values">Scopes values.</param>
		/// <returns>Dictionary where key is a dimension identifier and value is a scope filter.</returns>
		private static IEnumerable<KeyValuePair<string, FilterValue>> GetScopeFilters(IEnumerable<DimensionFilterValues> values)
		{
			if (values == null)
				throw new ArgumentNullException("values");

			// Empty filter values are skipped so they add no dimension key to the column filters.
			return from value in values
				   where !value.IsNullOrEmtpy()
				   select Pair.Create(value.DimensionId, value.GetFilterValue());
		}

		/// <summary>
		/// Gets values used to build scope filter.
		/// </summary>
		/// <param name="values">Raw filter values.</param>
		/// <param name="definition">Data definition containing these raw filter values.</param>
		/// <returns>Values used to build scope filter.</returns>
		private static IEnumerable<DimensionFilterValues> GetScopeValues(IEnumerable<DimensionFilterValues> values, BaseDataDefinition definition)
		{
			Predicate<string> checkDrilldown = id =>
			{
				var drilldown = definition.FindDrillDown(id);
				return drilldown == null || drilldown is DimensionDrillDown;
			};

			return from value in values
				   where value.DimensionId != "Global DateTime" && checkDrilldown(value.DimensionId)
				   select value;
		}

		/// <summary>
		/// Gets a <see cref="FilterValue"/> represents <see cref="BaseDataDefinition.FilterItem"/>.
		/// </summary>
		/// <param name="definition">Data definition.</param>
		/// <returns>A <see cref="FilterValue"/> represents <see cref="BaseDataDefinition.FilterItem"/>.</returns>
		private static FilterValue GetDefinitionFilter(BaseDataDefinition definition)
		{
			if (definition == null)
				throw new ArgumentNullException("definition");

			var filter = definition.FilterItem;
			if (!filter.IsNullOrEmtpy())
				return new FilterValue(filter.OperatorType, filter.Values);

			return null;
		}

		/// <summary>
		/// Gets a predicate to filter metrics in metric group by name.
		/// </summary>
		/// <param name="parameters">Reader parameters.</param>
		/// <param name="definition">Card definition.</param>
		/// <param name="series">Current series (metric group).</param>
		/// <returns>Predicate to filter metrics in metric groups by name.</returns>
		private Func<string, bool> GetMetricNameFilter(ReaderParameters parameters, BaseDataDefinition definition, ColumnAggregation series)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			if (definition == null)
				throw new ArgumentNullException("definition");

			if (series == null)
				throw new ArgumentNullException("series");

			// group dashboard filters, series filters, and definition filter together to build resulted filter value
			var commonFilters = parameters.CommonFilters.GetValueOrDefault("Metric Name");
			// Dashboard filters on "Metric Name" are combined with AND; series and definition
			// filters form a separate AND group.
			var commonFilter = FilterValue.And(commonFilters);

			var seriesFilter = series.Filters.GetValueOrDefault("Metric Name");

			var definitionFilter = GetDefinitionFilter(definition);
			var filters = new[] { seriesFilter, definitionFilter }.Where(item => item != null);

			var individualFilter = FilterValue.And(filters);

			// An empty group accepts every name. Dashboard filters compare the raw caption, while
			// series and definition filters compare the localized caption.
			return value => (!commonFilter.Values.Any() || commonFilter.IsSatisfy(value, EDatabaseType.MSSQL2008))
							&& (!individualFilter.Values.Any() || individualFilter.IsSatisfy(Localize(value), EDatabaseType.MSSQL2008));
		}

		/// <summary>
		/// Checks whether <paramref name="request"/> corresponds to metric name drill-down
		/// or not.
		/// </summary>
		/// <param name="request">Request configuration.</param>
		/// <returns>
		/// <see langword="true"/> when the specified request has metric name drill-down;
		/// otherwise <see langword="false"/>.
		/// </returns>
		private static bool IsMetricNameDrillDown(DataRequestConfiguration request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			// The "DataSeries" pseudo drill-down is ignored; this is true only when exactly one
			// other drill-down id is present and it is "Metric Name".
			var id = request.DrillDownIds.OneOrDefault(item => item != "DataSeries");
			return id == "Metric Name";
		}

		/// <summary>
		/// Checks whether request is used to query translation table or not.
		/// </summary>
		/// <param name="request">Input data service request.</param>
		/// <returns>
		/// <c>true</c> when request is used to querty translation table;
		/// otherwise <c>false</c>.
		/// </returns>
		private static bool IsTranslationTableQuery(DataRequestConfiguration request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			// A translation-table query has no drill-downs and exactly one series filter, whose
			// series is a TTSeries.
			if (!request.DrillDownIds.Any())
			{
				var filter = request.SeriesFilters.OneOrDefault();
				if (filter != null)
				{
					var series = request.ComponentDefinition.FindSeries(filter.SeriesId);
					return series is TTSeries;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks whether to apply global filters to reader parameters or not.
		/// </summary>
		/// <param name="request">Input request.</param>
		/// <param name="definition">Current data definition.</param>
		/// <returns>
		/// <b>true</b> when global filters should be applied;
		/// otherwise <b>false</b>.
		/// </returns>
		private static bool ShouldApplyGlobalFilters(DataRequestConfiguration request, BaseDataDefinition definition)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			if (definition == null)
				throw new ArgumentNullException("definition");

			// Animation and translation-table requests always take global filters.
			if (request.IsAnimation)
				return true;

			if (IsTranslationTableQuery(request))
				return true;

			// Otherwise global filters apply only when the first real drill-down is the in-use
			// drill-down attached to the chart's "Dimension1" or "Dimension2" axis; with no
			// drill-down they are not applied.
			var drilldownId = request.DrillDownIds
				.FirstOrDefault(item => item != "DataSeries");

			Predicate<string> isChildDrillDown = id => definition.DrillDowns
				.Where(item => item.InUse && item.ChartDimensionId == id)
				.Select(item => item.Id)
				.FirstOrDefault() == drilldownId;

			return !string.IsNullOrEmpty(drilldownId) && (isChildDrillDown("Dimension1") || isChildDrillDown("Dimension2"));
		}

		/// <summary>
		/// Builds the <see cref="DrillDownFilter"/> based on data definition filter.
		/// </summary>
		/// <param name="definition">Data definition.</param>
		/// <param name="drilldownSelector">Function returns drill down by identifier.</param>
		/// <param name="aggregationSelector">Function returns series by identifier.</param>
		/// <returns>
		/// <see cref="DrillDownFilter"/> created for defition filter
		/// or <see langword="null" /> when definition filter shouldn't be used.
		/// </returns>
		private static DrillDownFilter GetDrillDownFilter(BaseDataDefinition definition, Func<string, ColumnDrillDown> drilldownSelector, Func<Guid, ColumnAggregation> aggregationSelector)
		{
			if (definition == null)
				throw new ArgumentNullException("definition");

			if (drilldownSelector == null)
				throw new ArgumentNullException("drilldownSelector");

			if (aggregationSelector == null)
				throw new ArgumentNullException("aggregationSelector");

			var filter = definition.DrillDownFilter;
			// The limit needs a valid fill type and a positive count; zero values means no
			// drill-down limit.
			if (filter != null && filter.DrillDownType != EDrillDownFillType.Invalid && filter.ValuesCount > 0)
			{
				var series = aggregationSelector(filter.FilterBySeriesId);
				// Limits apply only by a mandatory plain metric column; metric groups and optional
				// columns give no limit.
				if (series != null && !series.IsMetricGroup && series.IsMandatory)
				{
					// Only scope drill-downs can carry the limit; other drill-down kinds yield
					// null.
					var drilldown = drilldownSelector(filter.DrillDownId) as ColumnScopeDrillDown;
					if (drilldown != null)
						return new DrillDownFilter(InterfaceConvert.ToDrillDownFilterType(filter.DrillDownType), filter.ValuesCount, drilldown, series, applyAll: false);
				}
			}

			return null;
		}

		/// <summary>
		/// Gets a <see cref="ColumnDrillDown"/> associated with the series identified by <paramref name="id"/> identifier.
		/// </summary>
		/// <param name="id">Identifier of series to get drill-down.</param>
		/// <param name="definition">Data definition containing series associated with the drill-down.</param>
		/// <param name="columns">A collection of columns to match.</param>
		/// <param name="translationTableId">Translation table identifier.</param>
		/// <returns>A drill-down associated with the series.</returns>
		/// <exception cref="ArgumentNullException">
		/// <para><paramref name="definition"/> is <see langword="null" />;</para>
		/// <para>-or-</para>
		/// <para><paramref name="columns"/> is <see langword="null" />.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="id"/> is <see langword="null" />.
		/// </exception>
		private static ColumnDrillDown GetDrillDown(string id, BaseDataDefinition definition, IDictionary<Guid, ColumnAggregation> columns, Guid? translationTableId = null)
		{
			if (definition == null)
				throw new ArgumentNullException("definition");

			if (columns == null)
				throw new ArgumentNullException("columns");

			var drillDown = definition.FindDrillDown(id);
			if (drillDown == null)
			{
				var format = "DrillDown \"{0}\" is not found.";
				var message = string.Format(format, id);
				throw new ArgumentException(message, "id");
			}

			var param = drillDown.SortParameter;
			// The column is looked up only when the drill-down is sorted by a series; an unknown
			// series id gives a null column rather than an error.
			var column = param.IsSortedBySeries() ? columns.GetValueOrDefault(param.SeriesId.Value) : null;

			return InterfaceConvert.GetDrillDown(drillDown, null, column, translationTableId);
		}
	}
}
