/*
 * Builds the reader parameters for a metric data request by turning the request's series filters,
 * or every series of the component definition when drilling down to records, into aggregation
 * columns. It then resolves the requested drill-downs, giving each one a translation table when a
 * metric or record dimension with that id has one. From these it derives sorting, an optional
 * drill-down filter and an extra final filter taken from the definition's filter item. Everything
 * is written into one parameters object, which gets user-filter and locale handling before it is
 * returned.
 */
namespace WcfDataService.Code
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.Common.InterfaceConversion;
	using IxbeDor.Insight.DataDefs.Components;
	using IxbeDor.Insight.DataDefs.DataService;
	using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
	using IxbeDor.Insight.DataDefs.DocumentModels;
	using IxbeDor.Insight.DataProcessing;
	using IxbeDor.Insight.DataProcessing.Queries;

	internal sealed partial class ReaderParametersBuilder
	{
		public ReaderParameters GetMetricReaderParameter(DataRequestConfiguration request, bool drillDownToRecords = false)
		{
			if (request == null)
				throw new ArgumentNullException("request");
			Log.Print("/* Request Parameters: {0}{1}{0}*/", Environment.NewLine, request.ToLogString());
			var definition = request.ComponentDefinition;

			var parameters = CreateReaderParameters(request, true);
			var applyGlobalFilter = this.ShouldApplyGlobalFilters(request, definition);
			// In records mode each series is paired with a null filter; otherwise each request
			// filter is paired with the series it names. Entries for which GetSeriesForMetric
			// returns null are dropped.
			var cols = ((drillDownToRecords ? definition.Series.Select(seria => new { Seria = seria, Filter = default(SeriesFilter) }) :
				request.SeriesFilters.Select(filter => new { Seria = definition.FindSeries(filter.SeriesId), filter }).Select(a => new { Seria = a.Seria, Filter = a.filter })))
				.Select(item => new { item, column = this.GetSeriesForMetric(parameters, item.Seria, item.Filter, request, definition, applyGlobalFilter) }).Where(a => a.column != null)
				.Select(a => new { seriesId = a.item.Seria.SeriesId, column = a.column }).ToList();

			parameters.Series = cols.ConvertAll(item => item.column).AsReadOnly();

			// Entries with an empty series id, or whose group yields no single item, are left out
			// of this id-to-column lookup, which the drill-down steps below use.
			var columns = cols.GroupBy(item => item.seriesId)
				.Select(group => new { group, item = group.OneOrDefault() }).Where(a => a.item != null && a.item.seriesId != Guid.Empty)
				.Select(a => Pair.Create(a.item.seriesId, a.item.column)).ToDictionary(null);

			// Columns that already carry a translation table are skipped. Metric dimensions come
			// from the records for auto metrics and from the metrics otherwise. If several tables
			// match one dimension id, only the first is kept.
			var translations = parameters.Series.Where(item => !item.HasTranslationTable())
				.SelectMany(item => (item is MetricGroupColumn) ? ((MetricGroupColumn)item).Metrics : Enumerable.Repeat(item, 1)) // Get all Metrics flatten from MetricGroups or original column
				.Select(item => new { item, document = item.IsAutoMetric() ? Project.Records[item.ObjectId] : (IDimensionItemsHolder)Project.Metrics[item.ObjectId] })
				.SelectMany(a => a.document.Items, (a, dimension) => new { a, dimension })
				.Where(a => a.dimension.TranslationTable != null)
				.Select(a => new { cut = a, translationTable = Project.TranslationTables[a.dimension.TranslationTable] })
				.GroupBy(a => a.cut.dimension.Id, a => Tuple.Create(a.cut.dimension.Id, (Guid?)a.translationTable.Id))
				.Select(group => group.First());

			// This is a left join, so a drill-down id with no matching translation gets a null
			// table id. Ids for which GetDrillDown returns null are dropped.
			var drilldowns =
				(from id in request.DrillDownIds
				join translation in translations on id equals translation.Item1 into drillDownTranslations
				from translation in drillDownTranslations.DefaultIfEmpty(Tuple.Create(string.Empty, default(Guid?)))
				let drilldown = GetDrillDown(id, definition, columns, translation.Item2)
				where drilldown != null
				select Pair.Create(id, drilldown)).ToOrderedDictionary(null);

			parameters.DrillDowns = DrillDownReadOnlyCollection.Create(drilldowns.Values);
			// A translation-table query applies only when there are no drill-downs and there is a
			// single series that has its own translation table.
			parameters.IsTranslationTableQuery = !parameters.DrillDowns.Any() && parameters.Series.One() && parameters.Series[0].HasTranslationTable();
			parameters.Sorting = GetSortOptions(request, parameters);

			if (applyGlobalFilter || !parameters.DrillDowns.Any())
			{
				Func<string, ColumnDrillDown> drillDown = id =>
				{
					// Ids the request did not ask for are still resolved, with no translation
					// table.
					var item = drilldowns.GetValueOrDefault(id) ?? GetDrillDown(id, definition, columns, null);
					return item;
				};

				Func<Guid, ColumnAggregation> series = id =>
				{
					// A series missing from the lookup is built again with no filter.
					var item = columns.GetValueOrDefault(id) ?? this.GetSeriesForMetric(parameters, definition.FindSeries(id), filter: null, request: request, definition: definition, applyGlobalFilter: applyGlobalFilter);
					return item;
				};

				parameters.DrillDownFilter = GetDrillDownFilter(definition, Lambda.Func(drillDown), Lambda.Func(series));
			}

			 if (InterfaceConvert.HasFilterItem(definition) && parameters.DrillDowns.Any() && request.ApplyDrilldownFilter)
			 {
				 if (applyGlobalFilter)
				 {
					 // The filter item's value is keyed by the name of the first drill-down.
					 var columnName = parameters.DrillDowns[0].Name;
					 var filter = InterfaceConvert.GetFilterValue(definition.FilterItem);
					 var dictionary = parameters.FinalFilters.ToDictionary(null);
					 dictionary.Add(columnName, filter);
					 parameters.FinalFilters = dictionary.AsReadOnly();
				 }

			 }

			 this.FilterUserFilters(parameters);

			UpdateLocale(parameters);
			return parameters;
		}
	}
}
