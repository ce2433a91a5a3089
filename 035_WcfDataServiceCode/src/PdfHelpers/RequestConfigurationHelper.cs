/*
 * Builds the data request settings that are sent for a component, along with a scatter-specific
 * copy of the component. GetDataRequestConfiguration derives series filters, paging, drill-down
 * ids and summary flags from the component's data definition and appearance.
 * GetRecordRequestConfiguration takes that result and adds record display.
 * GetTemplateComponentConfiguration requests every series, with no paging or drill-down.
 * GetScatterRequestComponent returns either a pruned deep copy or the original component, so
 * callers are never given a null.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Helpers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;

namespace WcfDataService.Code.PdfHelpers
{
    public static class RequestConfigurationHelper
    {
        /// <summary>
        /// Identical to GetDataRequestConfiguration, except that it also sets DisplayRecords to
        /// true.
        /// </summary>
        public static DataRequestConfiguration GetRecordRequestConfiguration(this Component component, ECombineChart combineChart = ECombineChart.Combined)
        {
            DataRequestConfiguration dataRequestConfiguration = GetDataRequestConfiguration(component, combineChart);
            dataRequestConfiguration.DisplayRecords = true;

            return dataRequestConfiguration;
        }

        public static DataRequestConfiguration GetDataRequestConfiguration(this Component component, ECombineChart combineChart = ECombineChart.Combined)
        {
            DataRequestConfiguration dataRequestConfiguration = new DataRequestConfiguration();

            // Only series flagged RequestData are included, and each is given an empty dimension
            // filter list. combineChart controls which series GetSeries yields.
            dataRequestConfiguration.SeriesFilters.AddRange(component.DataDefinition.GetSeries(combineChart).Where(series => series.RequestData).Select(series => new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId)));

            // Driver components use their own configured page size. Every other component type is
            // capped at 5000 rows.
            dataRequestConfiguration.PageSize = component.ComponentAppearance.ComponentType.IsDriverComponent() ? component.ComponentAppearance.PageSize : 5000;
            // Timelines get no start index (null). All other components start at index 0.
            dataRequestConfiguration.StartResultIndex = component.ComponentAppearance.ComponentType == EComponentType.Timeline ? (int?) null : 0;

            // Drill-down ids are attached only when the component is neither a TT driver nor a
            // record component.
            if ((!component.IsTTDriver()) && (!component.IsRecordComponent()))
                dataRequestConfiguration.DrillDownIds = component.GetDrillDownIds(combineChart);

            if (component.ComponentAppearance.ComponentType.IsChartComponent())
            {
                var showSummaryModeComponent = component.DataDefinition.SummaryMode;
                // The summary mode maps onto two flags: Others sets ShowOthers only, Total sets
                // CalculateTotals only, and All sets both.
                dataRequestConfiguration.ShowOthers = showSummaryModeComponent == EShowSummaryMode.Others ||
                                                      showSummaryModeComponent == EShowSummaryMode.All;
                dataRequestConfiguration.CalculateTotals = showSummaryModeComponent == EShowSummaryMode.Total ||
                                                           showSummaryModeComponent == EShowSummaryMode.All;
            }

            // Even when the summary mode does not ask for totals, or the component is not a chart,
            // totals are still calculated if any range uses a Value threshold.
            if (!dataRequestConfiguration.CalculateTotals)
                dataRequestConfiguration.CalculateTotals = component.DataDefinition.Ranges.Any(range => range.ThresholdType == EThresholdType.Value);

            return dataRequestConfiguration;
        }

        /// <summary>
        /// The record document is loaded from the first series only. If that series is not a
        /// RecordSeries or the load fails, the original component is returned unchanged.
        /// </summary>
        public static Component GetScatterRequestComponent(this Component component, ProjectStorageHolder project)
        {
            var innerRecordSeries = component.DataDefinition.Series.FirstOrDefault() as RecordSeries;
            RecordDocument recordDocument;
            if (innerRecordSeries != null && project.Work.TryLoadDocument(innerRecordSeries.Record, out recordDocument))
            {
                // The work is done on a deep clone, so clearing sorting and changing RequestData
                // do not alter the caller's component.
                var newComponent = component.DeepClone();

                newComponent.DataDefinition.Sorting.Clear();

                foreach (var recordSeries in newComponent.DataDefinition.Series)
                {
                    var innerSeries = (RecordSeries) recordSeries;
                    // RequestData is first reset and then rebuilt with OR. A series stays
                    // requested only if it is the X, Y or breakdown series, or if its field is a
                    // key or display field in the loaded record document.
                    innerSeries.RequestData = false;
                    DimensionItem dimensionItem = recordDocument.Items.GetItemOrDefault(innerSeries.FieldPath);
                    innerSeries.RequestData |= innerSeries.SeriesId == newComponent.DataDefinition.XAxisSeriesId;
                    innerSeries.RequestData |= innerSeries.SeriesId == newComponent.DataDefinition.YAxisSeriesId;
                    innerSeries.RequestData |= innerSeries.SeriesId == newComponent.DataDefinition.BreakdownSeriesId;
                    innerSeries.RequestData |= dimensionItem != null && (dimensionItem.KeyField || dimensionItem.DisplayField);
                }
                return newComponent;
            }
            return component;
        }

        /// <summary>
        /// Every series is added whether or not RequestData is set. Record components request
        /// records, and all others request totals.
        /// </summary>
        public static DataRequestConfiguration GetTemplateComponentConfiguration(this Component component)
        {
            DataRequestConfiguration dataRequestConfiguration = new DataRequestConfiguration();

            foreach (var series in component.DataDefinition.Series)
            {
                dataRequestConfiguration.SeriesFilters.Add(new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId));
            }

            if (component.IsRecordComponent())
                dataRequestConfiguration.DisplayRecords = true;
            else
                dataRequestConfiguration.CalculateTotals = true;

            return dataRequestConfiguration;
        }
    }
}
