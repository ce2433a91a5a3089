/*
 * Extension methods that fill each cell's display Value, and sometimes its Id, from its RawResult.
 * Overloads for request and process configurations, row lists, a total row or a single row wrap
 * their input in a ComponentData and reach FormatData or FormatAgingData. These build a
 * time-interval format function once per call, when a TimeDataProvider is given, and then format
 * every data row and the total row. Value cells are formatted by series position and scope cells
 * by drill-down level. The total row is passed with isTotal true, so it never gets a default Id or
 * the empty-dimension name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;

using IxbeDor.Insight.Common.DataService;

using IxbeDor.Insight.Common.TypeUtils;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Node;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
    internal static class DataRowFormatter
    {        
        internal static void FormatData(this ComponentData componentData, DataRequestConfiguration configuration, 
            Project project, SessionDocuments sessionDocuments, 
            DateTimeInterval duration, TimeDataProvider timeDataProvider = null)
        {
            // Series ids are taken in SeriesFilters order, because FormatRow pairs cell i with
            // series id i.
            componentData.FormatData(configuration.SeriesFilters.Select(filter => filter.SeriesId).ToList(), 
                configuration.DrillDownIds, configuration.ComponentDefinition, project, sessionDocuments, 
                configuration.ComponentDefinition.DateTimeFormat, duration, configuration.ComponentDefinition.TimeSettings.GetTimeIntervalType(), timeDataProvider);
        }

        internal static void FormatData(this ComponentData componentData, ProcessConfiguration configuration, 
            Project project, SessionDocuments sessionDocuments,
            DateTimeInterval duration, TimeDataProvider timeDataProvider = null)
        {
            // Without a StepGrid the aging path is used, with drill-down ids turned into strings.
            // With one, the standard path runs with no drill-downs, so scope cells get no time or
            // "Metric Name" handling.
            if (!configuration.StepGrid.HasValue)
                componentData.FormatAgingData(configuration.SeriesIds, configuration.DrillDownIds.Select(item => item.ToString()).ToList(),
                        configuration.ComponentDefinition, project, sessionDocuments,
                        configuration.ComponentDefinition.DateTimeFormat, duration, configuration.ComponentDefinition.TimeSettings.GetTimeIntervalType(), timeDataProvider);
            else
                componentData.FormatData(configuration.SeriesIds, null, configuration.ComponentDefinition, 
                    project, sessionDocuments, configuration.ComponentDefinition.DateTimeFormat,
                    duration, configuration.ComponentDefinition.TimeSettings.GetTimeIntervalType(), timeDataProvider);
        }

        internal static void FormatData(this IEnumerable<RowData> rows, RowData totalRow, DataRequestConfiguration configuration,
            Project project, SessionDocuments sessionDocuments,
            DateTimeInterval duration, TimeDataProvider timeDataProvider = null)
        {
            var componentData = new ComponentData();
            componentData.DataRows.AddRange(rows);
            componentData.TotalRow = totalRow;
            // When no provider is given, a new TimeDataProvider is supplied, so formatFunc is
            // built and time drill-down cells are formatted.
            FormatData(componentData, configuration, project, sessionDocuments, duration, timeDataProvider ?? new TimeDataProvider());
        }

        internal static void FormatTotalRow(this RowData totalRow, DataRequestConfiguration configuration, Project project, SessionDocuments sessionDocuments, DateTimeInterval duration, TimeDataProvider timeDataProvider = null)
        {
            // Formats only the total row, since the data row list is empty.
            FormatData(new List<RowData>(), totalRow, configuration, project, sessionDocuments, duration, timeDataProvider ?? new TimeDataProvider());
        }

        internal static void FormatData(this RowData row, DataRequestConfiguration configuration, 
            Project project, SessionDocuments sessionDocuments, 
            DateTimeInterval duration, TimeDataProvider timeDataProvider = null)
        {
            var rows = new List<RowData>() { row };
            // Formats the single row as a data row, with a null total row.
            FormatData(rows, null, configuration, project, sessionDocuments, duration, timeDataProvider ?? new TimeDataProvider());
        }
        
        /// <summary>
        /// Maps each interval's ToString name to its value. A drill-down level name equal to one of
        /// these names marks a time level in FormatScopeCells.
        /// </summary>
        private static readonly Dictionary<string, ETimeInterval> TimeDrillDownIntervals = Constants.TimeDrillDownIntervals.ToDictionary(interval => interval.ToString(), interval => interval);
        
        internal static void FormatData(this ComponentData componentData, List<Guid> seriesIds, List<string> drillDowns, BaseDataDefinition dataDefinition,
            Project project, SessionDocuments sessionDocuments,
            EDateTimeFormatType dateTimeFormat, DateTimeInterval duration, ETimeInterval durationType, TimeDataProvider timeDataProvider = null)
        {
            // A null componentData is ignored. When timeDataProvider is null, formatFunc stays
            // null and time scope cells keep their existing Value.
            if (componentData != null)
            {
                var formatFunc = timeDataProvider != null ? timeDataProvider.GetFormatTimeIntervalFunc(sessionDocuments, duration, 
                    durationType, dateTimeFormat, dataDefinition.TimeSettings.UseCalendarYear) : null;
                foreach (var rowData in componentData.DataRows)
                {
                    rowData.FormatRow(seriesIds, drillDowns, dataDefinition, project, sessionDocuments, false, formatFunc);
                }

                if (componentData.TotalRow != null)
                    componentData.TotalRow.FormatRow(seriesIds, drillDowns, dataDefinition, project, sessionDocuments, true, formatFunc);

            }
        }

        /// <summary>
        /// Same flow as FormatData, but every value cell is formatted as "Number, no decimal"
        /// whatever its series.
        /// </summary>
        internal static void FormatAgingData(this ComponentData componentData, List<Guid> seriesIds, List<string> drillDowns, BaseDataDefinition dataDefinition,
            Project project, SessionDocuments sessionDocuments,
            EDateTimeFormatType dateTimeFormat, DateTimeInterval duration, ETimeInterval durationType, TimeDataProvider timeDataProvider = null)
        {
            if (componentData != null)
            {
                var formatFunc = timeDataProvider != null ? timeDataProvider.GetFormatTimeIntervalFunc(sessionDocuments, duration, 
                    durationType, dateTimeFormat, dataDefinition.TimeSettings.UseCalendarYear) : null;
                foreach (var rowData in componentData.DataRows)
                {
                    rowData.FormatAgingChartRow(seriesIds, drillDowns, dataDefinition, project, sessionDocuments, false, formatFunc);
                }

                if (componentData.TotalRow != null)
                        componentData.TotalRow.FormatAgingChartRow(seriesIds, drillDowns, dataDefinition, project, sessionDocuments, true, formatFunc);

            }
        }

        private static void FormatRow(this RowData row, List<Guid> seriesIds, List<string> drillDowns, 
            BaseDataDefinition dataDefinition, Project project, SessionDocuments sessionDocuments, bool isTotal,
            Func<DateTimeInterval, ETimeInterval, string> formatData)
        {
            // Cells and seriesIds are parallel lists: if seriesIds has fewer entries than Cells,
            // the index throws. FindSeries may return null, so a null series falls back to "Full"
            // for dates and to an empty format name otherwise.
            for (int i = 0; i < row.Cells.Count; i++)
            {
                var cellData = row.Cells[i];
                var series = dataDefinition.FindSeries(seriesIds[i]);
                if (cellData.RawResult is DateTimeInterval)
                {
                    cellData.Value = DateTimeFormatAssistant.FormatDateTimeInterval(sessionDocuments.DateTimeFormat, (DateTimeInterval)cellData.RawResult, series != null ? series.Appearance.FormatName : "Full");
                }
                else if (cellData.RawResult is DateTime)
                {
                    cellData.Value = DateTimeFormatAssistant.FormatDateTime(sessionDocuments.DateTimeFormat, new DateTimeArgument((DateTime)cellData.RawResult, series != null ? series.Appearance.FormatName : "Full"));
                }
                else
                {
                    string formatName = series != null ? series.Appearance.FormatName : string.Empty;
                    bool isMetricFormat = false;
                    // For a metric group series, the metric's ResultFormat replaces the series
                    // format unless ShowHistory and DisplayHistoricDataAsPercentage are both true.
                    // If the metric is not found, the series format stays but isMetricFormat is
                    // still set, so the record-series rules below are skipped.
                    if (series != null && ComponentsHelper.IsMetricGroupSeries(series))
                    {
                        if (!series.DataDefinition.ShowHistory || !series.DataDefinition.DisplayHistoricDataAsPercentage)
                        {
                            var metric = project.Metrics.Find(cellData.MetricId);
                            if (metric != null)
                                formatName = metric.ResultFormat.Name;
                            isMetricFormat = true;
                        }
                    }

                    // For a record series, a non-total, non-aggregated cell with no Id and a
                    // non-null RawResult gets the default-formatted raw value as its Id. A Count
                    // or Undefined roll-up forces a whole-number format.
                    if (!isMetricFormat && series is RecordSeries)
                    {
                        var recordSeries = (RecordSeries)series;
                        if (string.IsNullOrEmpty(cellData.Id) && !isTotal && cellData.RawResult != null
                                && !recordSeries.HasAggregation)
                            cellData.Id = ValueFormatAssistant.FormatValueByDefault(cellData.RawResult);
                        if (recordSeries.RollUpMethod.RollUpType == EStatementType.Count
                            || recordSeries.RollUpMethod.RollUpType == EStatementType.Undefined)
                            formatName = "Number, no decimal";
                    }
                    cellData.Value = ValueFormatAssistant.FormatObjectValue(sessionDocuments.Formats, cellData.RawResult,
                                              formatName, sessionDocuments.Session.User);
                }           
            }

            // Value cells are done before scope cells, which are formatted by drill-down level.
            FormatScopeCells(project, row, dataDefinition, sessionDocuments, drillDowns, formatData, isTotal);
        }

        private static void FormatAgingChartRow(this RowData row, List<Guid> seriesIds, List<string> drillDowns, BaseDataDefinition dataDefinition,
            Project project, SessionDocuments sessionDocuments, bool isTotal, Func<DateTimeInterval, ETimeInterval, string> formatData)
        {
            for (int i = 0; i < row.Cells.Count; i++)
            {
                var cellData = row.Cells[i];
               
                cellData.Value = ValueFormatAssistant.FormatObjectValue(sessionDocuments.Formats, cellData.RawResult,
                                            "Number, no decimal", sessionDocuments.Session.User);

            }
            FormatScopeCells(project, row, dataDefinition, sessionDocuments, drillDowns, formatData, isTotal);
        }

        private static void FormatScopeCells(Project project, RowData row, BaseDataDefinition dataDefinition, SessionDocuments sessionDocuments, List<string> drillDowns, Func<DateTimeInterval, ETimeInterval, string> formatData, bool isTotal)
        {
            // Scope cell i pairs with drillDowns[i]. When drillDowns is null or shorter, the level
            // name is empty, so neither the metric nor the time branch applies.
            for (int i = 0; i < row.ScopeCells.Count; i++)
            {
                var cellData = row.ScopeCells[i];
                // For a non-total cell with no Id and a non-null RawResult, the default-formatted
                // raw value becomes both its Id and its starting Value.
                if (string.IsNullOrEmpty(cellData.Id) && !isTotal && cellData.RawResult != null)
                {
                    cellData.Id = ValueFormatAssistant.FormatValueByDefault(cellData.RawResult);
                    cellData.Value = cellData.Id;
                }

                string levelName = (drillDowns != null && i < drillDowns.Count) ? drillDowns[i] : string.Empty;
                // A "Metric Name" level shows the localized text that the project's tables give
                // for the cell Id and the session user.
                if (levelName == "Metric Name")
                {
                    cellData.Value = project.LocalizationTables.GetValue(cellData.Id, sessionDocuments.Session.User);
                }
                else
                {
                    ETimeInterval interval;
                    if (TimeDrillDownIntervals.TryGetValue(levelName, out interval))
                    {
                        var dateTimeInterval = cellData.RawResult as DateTimeInterval;
                        // A time level is formatted only when RawResult is a DateTimeInterval and
                        // a format function exists; otherwise the Value set earlier stays.
                        if (dateTimeInterval != null && formatData != null)
                        {
                            cellData.Value =
                                formatData(dateTimeInterval, interval);
                        }
                    }
                }

                // A non-total cell that still has no Id, for example one whose RawResult is null,
                // shows the value Or gives from the definition's EmptyDimensionName and the
                // localized project-wide empty dimension name.
                if (string.IsNullOrEmpty(cellData.Id) && !isTotal)
                {
                    string emptyValue = dataDefinition.EmptyDimensionName.Or(
                       project.LocalizationTables.GetValue(project.ConfigurationSettings.EmptyDimensionName,
                            sessionDocuments.Session.User));

                    cellData.Value = emptyValue;
                }
                // The last step for every scope cell, totals included: a still-empty Value becomes
                // the default-formatted RawResult.
                if (string.IsNullOrEmpty(cellData.Value))
                {
                    cellData.Value = ValueFormatAssistant.FormatValueByDefault(cellData.RawResult);
                }
            }
        }
    }
}
