/*
 * Extension methods on Component that build DataRequestConfiguration objects for the different
 * request shapes. GetDataRequestConfiguration is the general builder: it selects series through
 * GetRequestSeries and sets paging, drill-downs and totals from the component type. The other
 * methods either adjust its result, build a configuration covering all series, or prepare a cloned
 * scatter component whose series flags decide what a later request will fetch.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using System.Collections.Generic;
using System.Linq;

namespace WcfDataService.Code.PdfHelpers
{
    public static class RequestConfigurationHelper
    {
        #region methods

        public static DataRequestConfiguration GetRecordRequestConfiguration(this Component component)
        {
            var configuration = component.GetDataRequestConfiguration();
            configuration.DisplayRecords = true;
            return configuration;
        }

        public static IEnumerable<BaseSeries> GetRequestSeries(this Component component, string specialDimension = null)
        {
            // This finds the first record series bound to the special dimension's field path; when
            // none matches, the id is null.
            var seriesId = component.DataDefinition.Series.OfType<RecordSeries>().Where(s => s.FieldPath == specialDimension).Select(s => s.SeriesId).FirstOrDefault();
            // The matched series is included even when it does not request data itself. The result
            // is a deferred query over the component's series.
            return component.DataDefinition.Series.Where(series => series.RequestData || series.SeriesId == seriesId);
        }

        public static DataRequestConfiguration GetDataRequestConfiguration(this Component component, string specialDimension = null)
        {
            var configuration = new DataRequestConfiguration();
            configuration.SeriesFilters.AddRange(GetRequestSeries(component, specialDimension).Select(series => new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId)));

            // Driver components page by their own page size; every other component uses a fixed
            // 5000.
            configuration.PageSize = component.ComponentAppearance.ComponentType.IsDriverComponent() ? component.ComponentAppearance.PageSize : 5000;
            // MetricSubTotal components leave the start index null, and all other components start
            // at 0.
            configuration.StartResultIndex = component.ComponentAppearance.ComponentType != IxbeDor.Insight.Common.EComponentType.MetricSubTotal ? 0 : (int?) null;
            // Drill-down ids are set only for components that are neither TT drivers nor record
            // components; those keep the default list.
            if (!component.IsTTDriver() && !component.IsRecordComponent())
            {
                configuration.DrillDownIds = ComponentsHelper.GetDrillDownIds(component);
            }

            if (component.ComponentAppearance.ComponentType.IsChartComponent())
            {
                var showSummaryMode = component.DataDefinition.SummaryMode;
                configuration.ShowOthers = showSummaryMode == IxbeDor.Insight.Common.EShowSummaryMode.RecordsAndSummary || showSummaryMode == IxbeDor.Insight.Common.EShowSummaryMode.Both;
                configuration.CalculateTotals = showSummaryMode == IxbeDor.Insight.Common.EShowSummaryMode.Summary || showSummaryMode == IxbeDor.Insight.Common.EShowSummaryMode.Both;
            }

            // Totals are also forced when any range uses a right-side threshold, regardless of
            // component type.
            if (!configuration.CalculateTotals)
            {
                configuration.CalculateTotals = component.DataDefinition.Ranges.Any(range => range.ThresholdType == EThresholdType.RightSide);
            }

            return configuration;
        }

        public static Component GetScatterRequestComponent(this Component component, ProjectStorageHolder project)
        {
            // The scatter component is prepared only when the first series is a record series
            // whose record document loads; otherwise the same instance is returned unchanged.
            if (component.DataDefinition.Series.FirstOrDefault() is RecordSeries recordSeria && project.Work.TryLoadDocument(recordSeria.Record, out RecordDocument document))
            {
                // The component is cloned so that clearing the sorting and rewriting the
                // RequestData flags does not alter the original component.
                var scatterComponent = component.DeepClone();
                scatterComponent.DataDefinition.Sorting.Clear();
                // The foreach casts every series to RecordSeries, so a mixed series list throws
                // here.
                foreach (RecordSeries series in scatterComponent.DataDefinition.Series)
                {
                    series.RequestData = false;
                    var item = document.Items.GetItemOrDefault(series.FieldPath);
                    // A series is requested if it is the X axis, the Y axis or the breakdown
                    // series, or if its document item is a key or display field.
                    series.RequestData |= series.SeriesId == scatterComponent.DataDefinition.XAxisSeriesId;
                    series.RequestData |= series.SeriesId == scatterComponent.DataDefinition.YAxisSeriesId;
                    series.RequestData |= series.SeriesId == scatterComponent.DataDefinition.BreakdownSeriesId;
                    series.RequestData |= item != null && (item.KeyField || item.DisplayField);
                }

                return scatterComponent;
            }

            return component;
        }

        public static DataRequestConfiguration GetTemplateComponentConfiguration(this Component component)
        {
            var dataRequest = new DataRequestConfiguration();
            // Every series is included here, whether or not it requests data.
            foreach (var series in component.DataDefinition.Series)
            {
                dataRequest.SeriesFilters.Add(new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId));
            }

            // Record components ask for raw records, and all other components ask for totals
            // instead.
            if (component.IsRecordComponent())
            {
                dataRequest.DisplayRecords = true;
            }
            else
            {
                dataRequest.CalculateTotals = true;
            }

            return dataRequest;
        }
        #endregion

    }
}
