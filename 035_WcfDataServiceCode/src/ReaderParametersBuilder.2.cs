/*
 * Builds the reader parameters used to read the records a data request describes, or returns null
 * when no records should be read. It finds the master record from the request's component
 * definition and starts from the parameters CreateReaderParameters returns. It then turns record
 * series into columns and merges the predefined dimension filters into the final filters. Next it
 * chooses between plain record output and aggregated columns with drill-downs. Last come the user
 * data check, sorting, user filter handling and locale, in that order.
 */
#region Usings

#region .NET

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

#region Insight Project

using IxbeDor.Insight.ApplicationResources.Logging;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Chart;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Logging;
using IxbeDor.Insight.DataProcessing.Queries;
using IxbeDor.Insight.InsightDataBaseManager;

#endregion

#endregion

namespace WcfDataService.Code
{
    /// <summary>
    /// Constructs reader parameters.
    /// </summary>
    sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// Returns null in three cases: the master record is not saved to the repository, no record
        /// series yields a column, or the user has no record data. Otherwise it returns the filled
        /// parameters. A null request throws ArgumentNullException.
        /// </summary>
        public ReaderParameters GetRecordReaderParameter(DataRequestConfiguration request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            Log.Print("/* Request Parameters: {0}{1}{0}*/",
                      Environment.NewLine,
                      request.ToLogString());

            // получение прочитанной конфигурации
            BaseDataDefinition defDataMaster = request.ComponentDefinition;

            // The master record comes from the first record series whose record id is not
            // Guid.Empty. First throws InvalidOperationException when no series qualifies.
            RecordSeries idRecordSerieMaster = defDataMaster.Series.OfType<RecordSeries>()
                .First(item => item.Record.Id() != Guid.Empty);

            RecordDataDefinitionDocument recordMaster = Project.Records[idRecordSerieMaster.Record];
            // A record that is never saved has nothing in the repository to read, so no parameters
            // are built.
            if (recordMaster.SaveEventToRepository == EEventSavingMode.DontSave)
                return null;

            ReaderParameters parameters = CreateReaderParameters(request, false);

            // The time column is taken from the definition's time settings, not from the request.
            parameters.TimeColumnName = defDataMaster.TimeSettings.RecordFieldId;

            var geo = InterfaceConvert.GeoLayerDetails(request);
            var seriesIds = DataProvider.GetSeriesIds(request).ToHashSet();

            int idx = 0;
            // Only RecordSeries pass the Where. Each column gets an index: idx goes up only when
            // the id is found in seriesIds, giving 0, 1, 2 in series order, and every other series
            // gets -1. The query is lazy, so idx changes only while ToList runs.
            var series = defDataMaster.Series
                .Select(item => new
                {
                    item,
                    isFiltered = !InterfaceConvert.IsNullOrEmtpy(item.DataDefinition.FilterItem)
                })
                .Select(a => new
                {
                    a,
                    rs = a.item as RecordSeries
                })
                .Select(a => new
                {
                    a,
                    isRs = a.rs != null
                })
                .Where(a => a.a.rs != null)
                .Select(a => new
                {
                    a,
                    ttSerie = a.isRs
                                  ? null
                                  : (TTSeries)a.a.a.item
                })
                .Select(a => new
                {
                    a,
                    i = seriesIds.Contains(a.ttSerie?.Id ?? Guid.Empty)
                            ? idx++
                            : -1
                })
                .Select(a => new
                {
                    a,
                    agg = InterfaceConvert.InitializeColumnByScope(
                        a.a.a.a.rs,
                        a.a.a.isRs,
                        a.i,
                        geo,
                        a.a.ttSerie,
                        a.a.a.a.a.isFiltered)
                })
                .Select(a => a.agg)
                .ToList();

            // Without any column there is nothing to read.
            if (!series.Any())
                return null;

            // Each enabled filter item on a record series gives one pair: the dimension id from
            // Project.Dimensions and a one-element list of its filter value. The cast throws
            // InvalidCastException if that entry is not a DimensionItem.
            var filters = defDataMaster.Series
                .Select(item => new
                {
                    item,
                    rs = item as RecordSeries
                })
                .Where(a => a.rs != null && a.rs.DataDefinition.FilterItem != null && !a.rs.DataDefinition.FilterItem.Disabled)
                .Select(a => new
                {
                    a,
                    dimension = (DimensionItem)Project.Dimensions[a.rs.DataDefinition.FilterItem.Id],
                    filters = (IList<FilterValue>)new[] { InterfaceConvert.GetFilterValue(a.rs.DataDefinition.FilterItem) }
                })
                .Select(a => Pair.Create(a.dimension.Id, a.filters))
                .ToList();

            // В случае, если список выбранных измерений для предопределенных фильтров не пуст, то
            // необходимо добавить их фильтры в финальный список фильтров.
            if (filters.Any())
            {
                parameters.FinalFilters = parameters.FinalFilters.Merge(filters);
            }

            // This local flag stays true unless the in-use, non-aggregated record series lie on
            // more than one level.
            var displayRecordsOnLatestLevel = true;

            // если в качестве Output выбран пункт "Records", тогда следует включить соответствующую опцию.
            if (request.DisplayRecords)
            {
                parameters.DisplayRecordsOnLatestLevel = true;
            }
            else
            {
                // если в конфигурации определены уровни то проверяется условие записей на последнем или первом уровне
                var poorSeries = defDataMaster
                    .Series
                    .OfType<RecordSeries>()
                    .Where(rs => rs.InUse && !rs.HasAggregation)
                    .ToList();

                if (poorSeries.Any())
                {
                    var lastLvl = poorSeries.Max(l => l.Level);
                    // For example, levels 2 and 2 keep the flag true. Levels 1 and 3 make it
                    // false, so the aggregated branch below is taken even if the parameter flag is
                    // set.
                    displayRecordsOnLatestLevel = lastLvl == poorSeries.Min(l => l.Level);

                    // если в последнем уровне есть дополнительное атрибуты то в parameter.DisplayRecordsOnLatestLevel записывается опция -
                    // "ReportDisplayAllRecordsOnLatestLevel" из конфигурации
                    if (series.Any(v => !v.Fake && v.HasAggregation()))
                    {
                        // The definition's option is used only when some real column is
                        // aggregated. Otherwise the flag keeps the value CreateReaderParameters
                        // gave it.
                        parameters.DisplayRecordsOnLatestLevel = defDataMaster.DisplayAllRecordsOnLatestLevel;
                    }
                }
                else
                {
                    // если уровней нет то в parameters.DisplayRecordsOnLatestLevel записывается опция - "ReportDisplayAllRecordsOnLatestLevel" из
                    // конфигурации
                    parameters.DisplayRecordsOnLatestLevel = defDataMaster.DisplayAllRecordsOnLatestLevel;
                }
            }

            // Plain record output needs all three: the parameter flag, a single level and no
            // totals. Only then is every column read as it is.
            if (parameters.DisplayRecordsOnLatestLevel && displayRecordsOnLatestLevel && !parameters.CalculateTotals)
            {
                parameters.Series = series.AsReadOnly();
            }
            else
            {
                // In aggregated mode only aggregated or fake columns are read directly. Each real
                // column without aggregation becomes a drill-down instead.
                parameters.Series = series.Where(v => v.HasAggregation() || v.Fake).ToList().AsReadOnly();

                // The dictionary is keyed by drill-down scope with the default comparer, so two
                // such columns with the same scope make ToDictionary throw ArgumentException.
                var drillDowns = series.Where(column => !column.Fake && !column.HasAggregation())
                    .Select(column => new { column, scope = column.GetDrillDown() })
                    .ToDictionary(a => a.scope, a => a.column.Filters, null);

                parameters.DrillDowns = DrillDownReadOnlyCollection.Create(drillDowns.Keys);

                // Drill-down columns without filters are skipped. The others' pairs are flattened
                // into one sequence.
                var drillDownFilters = from item in drillDowns
                                       where item.Value != null && item.Value.Any()
                                       from pair in item.Value
                                       select pair;

                // The final filters are copied into a mutable dictionary so drill-down filters can
                // be added, then wrapped read-only again.
                var filter = parameters.FinalFilters.ToDictionary();
                foreach (var f in drillDownFilters)
                {
                    // A drill-down filter on a dimension that already has a final filter is added
                    // to that dimension's filters, so both apply.
                    filter.Add(f.Key, f.Value.AsEnumerable(), () => new List<FilterValue>());
                }
                parameters.FinalFilters = filter.AsReadOnly();
            }

            // The check runs on the finished series and filters, so it must come after them.
            if (UserFiltersExtensions.NoRecordDataForUser(UserProperties, parameters, Project.Documents))
            {
                // По этой метрике нельзя строить отчет
                return null;
            }

            // GetSortOptions receives the completed parameters, so sorting is set only after the
            // series and filters are final.
            parameters.Sorting = GetSortOptions(request, parameters);

            FilterUserFilters(parameters);

            UpdateLocale(parameters);

            return parameters;
        }
    }
}
