/*
 * Builds the reader parameters for a metric data request. It starts from the common parameters
 * that CreateReaderParameters makes and turns each requested series into a column aggregation. It
 * then maps the request's drill-down ids to drill-downs, using translation options taken from
 * metric or record dimensions. Next it sets sorting, the drill-down filter and, for the first
 * drill-down, the component's filter item value, and finally filters user filters against the
 * project. Null is returned when the base parameters are null or no series resolves to a column.
 */
namespace WcfDataService.Code
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.DBCore.SqlLayer;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class for building reader parameters.
    /// </summary>
    internal sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// Returns reader parameter for metric.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <returns>ReaderParameters.</returns>
        /// <exception cref="ArgumentNullException">ArgumentNullException.</exception>
        public ReaderParameters GetMetricReaderParameter(DataRequestConfiguration request, bool drillDownToRecords = false)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            LogRequestParameters(this.Log, request, item => ToJsonLogString(item));

            // A null result here ends the build at once, so nothing below runs on missing
            // parameters.
            var parameters = this.CreateReaderParameters(request, true);

            if (parameters == null)
            {
                return null;
            }

            var definition = request.ComponentDefinition;
            var applyGlobalFilter = ShouldApplyGlobalFilters(request, definition);

            // With drillDownToRecords, every series of the definition is used with a null series
            // filter; otherwise each request series filter is paired with the series found by its
            // id. Pairs for which GetSeriesForMetric returns null are dropped, and the series id
            // is kept next to its column for the lookup built below.
            var series =
                (drillDownToRecords
                    ? definition.Series.Select(seria => new { seria, filter = (SeriesFilter)null })
                    : request.SeriesFilters
                    .Select(filter => new { filter, seria = definition.FindSeries(filter.SeriesId) })
                    .Select(a => new { a.seria, a.filter })).
                Select(a => new
                {
                    item = a,
                    column = this.GetSeriesForMetric(parameters, a.seria, a.filter, request, definition, applyGlobalFilter),
                })
                .Where(a => a.column != null)
                .Select(a => new { id = a.item.seria.SeriesId, aggregation = a.column })
                .ToList();

            parameters.Series = series.ConvertAll(item => item.aggregation).AsReadOnly();

            // When no series resolves, the build is logged and abandoned with null, so callers
            // must handle a null result.
            if (!parameters.Series.Any())
            {
                this.Log.Print("/* There are no series found in the request. */");
                return null;
            }

            // Series id to column lookup used by the drill-down and filter steps; a group whose
            // OneOrDefault gives null, or whose id is Guid.Empty, gets no entry.
            var columns = series
                .GroupBy(item => item.id)
                .Select(group => new { group, first = group.OneOrDefault() })
                .Where(a => a.first != null && a.first.id != Guid.Empty)
                .Select(a => Pair.Create(a.first.id, a.first.aggregation))
                .ToDictionary();

            // Translation-table series are skipped. Each other series, plus the child metrics of a
            // MetricGroupColumn, is mapped to its document: a record for an auto metric, a metric
            // otherwise. Each dimension with a translation table, or of an OlapMetric not
            // displayed as key, yields translation options keyed by dimension id, and only the
            // first pair per dimension id is kept.
            var translations = parameters.Series
                .Where(item => !item.IsTranslationTable())
                .SelectMany(
                    item => new ColumnAggregation[1] { item }.Concat(((item as MetricGroupColumn)?.Metrics).OrEmpty()),
                    (item, child) => child)
                .Select(item =>
                {
                    var document =
                        item.IsAutoMetric()
                            ? (IDimensionItemsHolder)this.Project.Records[((ReaderColumn)item).ObjectId]
                            : this.Project.Metrics[((ReaderColumn)item).ObjectId];
                    return new { item, document };
                })
                .SelectMany(a => a.document.Items, (a, dimension) => new { a, dimension })
                .Where(a => a.dimension.TranslationTable != null || (a.a.document is OlapMetric && a.dimension.MdxDisplayType != OlapDimensionDisplayType.Key))
                .Select(a =>
                {
                    var translation = a.dimension.TranslationTable != null
                        ? TranslationOptions.TranslationTable(a.dimension.TranslationTable.ObjectId())
                        : TranslationOptions.OlapMetric(((ReaderColumn)a.a.item).ObjectId, a.dimension.MdxTextProperty, a.dimension.Id);
                    return new { a, translation };
                })
                .Select(a => Pair.Create(a.a.dimension.Id, a.translation))
                .GroupBy(item => item.Key, (key, group) => group.First());

            // Left join over the request's drill-down ids: an id with no matching dimension still
            // appears, paired with a default TranslationOptions value.
            var translationValues =
                from id in request.DrillDownIds
                join translation in translations on id equals translation.Key into translationGroup
                from translation in translationGroup.DefaultIfEmpty(Pair.Create(string.Empty, default(TranslationOptions)))
                select new { id, translation };

            // Ids for which GetDrillDown returns null are dropped; the surviving drill-downs
            // become parameters.DrillDowns, whose first entry receives the filter item value
            // below.
            var drilldowns = translationValues
                .Select(a => new { a, drilldown = GetDrillDown(this.Project, a.id, definition, columns, a.translation.Value) })
                .Where(a => a.drilldown != null)
                .Select(a => Pair.Create(a.a.id, a.drilldown))
                .ToOrderedDictionary();

            parameters.DrillDowns = DrillDownReadOnlyCollection.Create(drilldowns.Values);

            // With no drill-downs and a single translation-table series, the reader's object id is
            // switched to that translation table's id.
            if (!parameters.DrillDowns.Any()
                && parameters.Series.One()
                && parameters.Series[0].IsTranslationTable())
            {
                parameters.ObjectId = ((ReaderColumn)parameters.Series[0]).Translation.ObjectId;
            }

            parameters.Sorting = GetSortOptions(request, parameters, this.Project);

            //// Set Filters
            if (applyGlobalFilter || !parameters.DrillDowns.Any())
            {
                // Drill-downs already built above are reused; any other id is built on demand
                // without translation options.
                var getDrillDown = Lambda.Func<string, ColumnDrillDown>(id =>
                    drilldowns.GetValueOrDefault(id) ?? GetDrillDown(this.Project, id, definition, columns));

                Func<Guid, ColumnAggregation> getColumn =
                    seriesId =>
                    {
                        var item = definition.FindSeries(seriesId);
                        return item == null ? null : this.GetSeriesForMetric(parameters, item, null, request, definition, applyGlobalFilter);
                    };

                // A series already in columns is returned with exists set to true; otherwise its
                // aggregation is built from the definition with no series filter (null if the
                // series is unknown) and marked exists false.
                Func<Guid, (ColumnAggregation aggregation, bool exists)> getSeriesAggregation = Lambda.Func<Guid, (ColumnAggregation aggregation, bool exists)>(
                    id => columns.TryGetValue(id, out var column)
                        ? (column, exists: true)
                        : (getColumn(id), exists: false));

                var isAllSeriesNotMandatory = parameters.IsAllSeriesNotMandatory();

                // The drill-down filter is only set when global filters apply or there are no
                // drill-downs, so it stays unset when drill-downs exist without global filters.
                parameters.DrillDownFilter = GetDrillDownFilter(definition, getDrillDown, getSeriesAggregation, isAllSeriesNotMandatory, this.Log);
            }

            // All four conditions must hold before the component's filter item value is attached
            // to the first drill-down.
            if (definition.HasFilterItem()
                && parameters.DrillDowns.Any()
                && request.ApplyDrilldownFilter
                && applyGlobalFilter)
            {
                var filter = definition.FilterItem.GetFilterValue();
                var drilldown = parameters.DrillDowns.First();

                switch (drilldown.Key.Kind)
                {
                    // Column and category drill-downs filter by drill-down name in FinalFilters;
                    // the dictionary is copied, extended and stored back as read-only.
                    case DrillDownKind.Column:
                    case DrillDownKind.Category:
                        var finalFilters = parameters.FinalFilters.ToDictionary();
                        finalFilters.Add(drilldown.Name, filter);
                        parameters.FinalFilters = finalFilters.AsReadOnly();
                        break;

                    // Wafer, die, FOV and function drill-downs filter by drill-down key in
                    // CustomValueFilters; the lists are copied into a mutable form to add the
                    // entry, then wrapped back as read-only.
                    case DrillDownKind.WaferId:
                    case DrillDownKind.DieId:
                    case DrillDownKind.Fov:
                    case DrillDownKind.Function:
                        var customValueFilters = parameters.CustomValueFilters.ToDictionary(item => item.Key, item => item.Value.ToList());
                        customValueFilters.Add(drilldown.Key, filter);
                        parameters.CustomValueFilters = customValueFilters.ToDictionary(item => item.Key, item => (IReadOnlyList<FilterValue>)item.Value.AsReadOnly().AsReadOnlyList()).AsReadOnly();
                        break;

                    default:
                        // Any other drill-down kind cannot take the filter item value and raises
                        // an error.
                        throw DrillDownKey.UnsupportedKind(drilldown.Key);
                }
            }

            // Runs last, after the series, drill-downs and every filter have been set.
            parameters.FilterUserFilters(this.Project);

            return parameters;
        }
    }
}
