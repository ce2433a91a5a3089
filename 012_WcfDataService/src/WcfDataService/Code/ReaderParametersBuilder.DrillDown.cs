/*
 * Helpers that turn a data request and its data definition into the filter and drill-down pieces
 * of reader parameters. Static helpers decide from the request's drill-down ids and series filters
 * whether a query is a metric-name drill-down, a translation-table query, or one that needs global
 * filters. Other helpers build filters for scope values, the definition, metric names and a
 * drill-down filter, and resolve a drill-down column. GetMetricNameFilter and GetCustomCalendar
 * also use instance members: Localize, Services and SessionDocuments.
 */
namespace WcfDataService.Code
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataDefs.AuthenticationCore;
	using IxbeDor.Insight.DataDefs.Components;
	using IxbeDor.Insight.DataDefs.DataService;
	using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
	using IxbeDor.Insight.DataProcessing;
	using DrillDownFilter = IxbeDor.Insight.DataProcessing.DrillDownFilter;
	using IxbeDor.Insight.DataService.Code.InsightService;

	internal sealed partial class ReaderParametersBuilder
	{
		// Returns only not empty values
		private static IEnumerable<KeyValuePair<string, FilterValue>> GetScopeFilters(IEnumerable<DimensionFilterValues> values)
		{
			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			// The sequence is lazy and keyed by DimensionId; duplicate dimensions are passed
			// through as separate pairs, not merged.
			return values.Where(value => !value.IsNullOrEmtpy()).Select(value => Pair.Create(value.DimensionId, value.GetFilterValue()));
		}

		private static FilterValue GetDefinitionFilter(BaseDataDefinition definition)
		{
			if (definition == null)
			{
				throw new ArgumentNullException(nameof(definition));
			}

			var filter = definition.FilterItem;
			// Returns null rather than an empty filter, so callers can drop it, as
			// GetMetricNameFilter does.
			return !filter.IsNullOrEmtpy() ? InterfaceConvert.GetFilterValue(filter) : null;
		}

		private Func<string, bool> GetMetricNameFilter(ReaderParameters parameters, BaseDataDefinition definition, ColumnAggregation series)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (definition == null)
			{
				throw new ArgumentNullException(nameof(definition));
			}

			if (series == null)
			{
				throw new ArgumentNullException(nameof(series));
			}

			// Common filters under "Metric Name" form the global filter, which is tested against
			// the raw value; the series and definition filters are tested against Localize(value).
			var additionValues = parameters.CommonFilters.GetValueOrDefault("Metric Name");
			var globalFilter = FilterValue.And(additionValues);

			var drillDownKey = DrillDownKey.Dimension("Metric Name");
			var localFilters = series.Filters.GetValueOrDefault(drillDownKey) ?? Enumerable.Empty<FilterValue>();
			var definitionFilter = GetDefinitionFilter(definition);
			// The definition filter is appended to the series' own filters, and the null it may be
			// is removed here.
			var filters = localFilters.Concat(new[] { definitionFilter }).Where(item => item != null);

			var localFilter = FilterValue.And(filters);

			// A filter with no values accepts everything and both filters must pass; e.g. with no
			// common filters and one series filter, only the localized value is checked.
			return value => (!globalFilter.Values.Any() || globalFilter.IsSatisfy(value))
				&& (!localFilter.Values.Any() || localFilter.IsSatisfy(Localize(value)));
		}

		private CustomCalendar GetCustomCalendar(IxbeDor.Insight.Common.RepositoryInterfaces.IDocumentReference reference)
		{
			if (reference == null)
			{
				return null;
			}

			var service = Services.GetRequiredService<InsightServiceProvider>();
			// Calendars are read for the current session and matched by the reference's id or
			// name.
			var calendars = service.GetAllObjects<CalendarObject>(SessionDocuments.Session.Id);
			return calendars.FindByIdOrName(reference.Id, reference.Name).ToCustomCalendar();
		}

		private static bool IsMetricNameDrillDown(DataRequestConfiguration request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			// The drill-down id is checked only if at least one series filter targets a
			// metric-group series of the component; otherwise the result is false.
			if (!request.SeriesFilters
				.Join(request.ComponentDefinition.Series, filter => filter.SeriesId, series => series.SeriesId, (filter, series) => new { filter, series })
				.Where(a => a.series.IsMetricGroupSeries())
				.Select(a => 1)
				.Any())
			{
				return false;
			}

			// "DataSeries" entries are skipped; e.g. ids ["DataSeries", "Metric Name"] give true,
			// ["Region", "Metric Name"] give false.
			var first = request.DrillDownIds.FirstOrDefault(item => item != "DataSeries");
			return first == "Metric Name";
		}

		private static bool IsTranslationTableQuery(DataRequestConfiguration request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			// Only a request with no drill-down ids, whose series filter resolves to a TTSeries,
			// counts here.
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

		private static bool ShouldApplyGlobalFilters(DataRequestConfiguration request, BaseDataDefinition definition)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			if (definition == null)
			{
				throw new ArgumentNullException(nameof(definition));
			}

			if (request.IsAnimation)
			{
				return true;
			}

			if (IsTranslationTableQuery(request))
			{
				return true;
			}

			var first = request.DrillDownIds.FirstOrDefault(item => item != "DataSeries");

			// Takes the first in-use drill-down mapped to the chart dimension and compares its Id
			// with the request's first drill-down id.
			bool Check(string id) =>
				  definition.DrillDowns.Where(item => item.InUse && item.ChartDimensionId == id)
				  .Select(item => item.Id)
				  .FirstOrDefault() == first;

			// An empty first id gives false; e.g. first "Region" with Dimension2's in-use
			// drill-down Id "Region" gives true.
			return !string.IsNullOrEmpty(first) && (Check("Dimension1") || Check("Dimension2"));
		}

		private static DrillDownFilter GetDrillDownFilter(BaseDataDefinition definition,
			Func<string, ColumnDrillDown> drilldownSelector,
			Func<Guid, (ColumnAggregation series, bool exists)> aggregationSelector,
			bool revertIsMandatory,
			LogWriter log = null)
		{
			if (definition == null)
			{
				throw new ArgumentNullException(nameof(definition));
			}

			if (drilldownSelector == null)
			{
				throw new ArgumentNullException(nameof(drilldownSelector));
			}

			if (aggregationSelector == null)
			{
				throw new ArgumentNullException(nameof(aggregationSelector));
			}

			string error = null;
			var data = definition.DrillDownFilter;
			// Nothing is built, and no error is logged, when the definition has no drill-down
			// filter or its type is None.
			if (data != null && data.DrillDownType != EDrillDownFillType.None)
			{
				if (data.FilterBySeriesId != Guid.Empty && data.ValuesCount > 0)
				{
					var (series, exists) = aggregationSelector(data.FilterBySeriesId);
					if (series != null && !series.IsMetricGroup)
					{
						// A series not in the selection is accepted; one that is must have
						// IsMandatory different from revertIsMandatory.
						if (!exists || series.IsMandatory != revertIsMandatory)
						{
							// A drill-down that is not a ColumnScopeDrillDown falls through to
							// return null without an error message.
							if (drilldownSelector(data.DrillDownId) is ColumnScopeDrillDown drilldown)
							{
								return new DrillDownFilter(data.DrillDownType.ToDrillDownFilterType(), data.ValuesCount, drilldown, series);
							}
						}
					}

					// The message names the first failing condition in the same order as the
					// checks above.
					if (series == null)
					{
						error = $"OrderBy series {data.FilterBySeriesId} not found";
					}
					else if (series.IsMetricGroup)
					{
						error = $"OrderBy series {series.Title} is metric group";
					}
					else if (exists && series.IsMandatory == revertIsMandatory)
					{
						// Reads "is mandatory" when revertIsMandatory is true, "is not mandatory"
						// otherwise.
						error = $"OrderBy series {series.Title} is {(revertIsMandatory ? string.Empty : "not ")}mandatory";
					}
				}
				else if (data.FilterBySeriesId == Guid.Empty)
				{
					error = $"{nameof(data.FilterBySeriesId)} is empty";
				}
				else if (data.ValuesCount <= 0)
				{
					error = $"{nameof(data.ValuesCount)} (= {data.ValuesCount}) should be greater than 0";
				}
			}

			if (!string.IsNullOrEmpty(error))
			{
				// The log is only written to when an error was found; Print ignores a null log,
				// which is the default.
				log.Print($"/* Could not apply DrillDownFilter because {error}. */");
			}

			// Null means no drill-down filter applies.
			return null;
		}

		private static ColumnDrillDown GetDrillDown(Project project,
			string id,
			BaseDataDefinition definition,
			IDictionary<Guid, ColumnAggregation> columns,
			TranslationOptions translationOptions = null)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			if (definition == null)
			{
				throw new ArgumentNullException(nameof(definition));
			}

			if (columns == null)
			{
				throw new ArgumentNullException(nameof(columns));
			}

			var drillDown = definition.FindDrillDown(id);
			if (drillDown == null)
			{
				// An unknown id throws instead of returning null.
				throw new ArgumentException($"DrillDown \"{id}\" is not found in data definition.", nameof(id));
			}

			var sortParameters = drillDown.SortParameter;
			// The aggregation is passed only when sorting is by series; a series id missing from
			// columns yields null.
			var aggregation = sortParameters.IsSortedBySeries() ? columns.GetValueOrDefault(sortParameters.SeriesId) : null;

			return drillDown.GetDrillDown(objectId: null, aggregation, translationOptions, project);
		}
	}
}
