/*
 * Adds a "components.metricSeries" child section that describes one metric series. It records the
 * series' metric or metric group, a caption fallback, the driver groups it filters on, and its
 * dimension filter values.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using System.Linq;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    static class MetricSeriesConverter
    {
        public static void FillMetricSeriesReport(ReportInsightDocument document, MetricSeries metricSeries, Session session, ProjectStorageHolder project)
        {
            var seriesDocument  = document.AddChildDocument("components.metricSeries", false);
            // A metric-group series reports the group name, or "Unknown" plus the series caption
            // when the metric's document is not a MetricGroupDocument.
            if (ComponentsHelper.IsMetricGroupSeries(metricSeries))
            {
                var metricGroupDocument = metricSeries.Metric.Document as MetricGroupDocument;
                seriesDocument.Add("components.metricGroup", metricGroupDocument == null ? "Unknown" : metricGroupDocument.Name);
                if (metricGroupDocument == null)
                    seriesDocument.Add("components.series", metricSeries.Appearance.Caption);
            }
            else
            {
                // The as-cast passes null when the document is not a DocumentBase; the caption is
                // added only when Document itself is null.
                seriesDocument.AddReference("components.metric", metricSeries.Metric.Document as DocumentBase);
                if (metricSeries.Metric.Document == null)
                    seriesDocument.Add("components.series", metricSeries.Appearance.Caption);
            }

            // Driver groups are joined with ", " into one value and are omitted when there are
            // none.
            if (metricSeries.AffectedDriverGroups.Count > 0)
                seriesDocument.Add("components.filterGroups", string.Join(", ", metricSeries.AffectedDriverGroups));

            if (metricSeries.DimensionFilter.DimensionValues.Count > 0)
            {
                // Each dimension gets its own child item with an empty value under one parent
                // entry, with text like "Id: 5, Values: ...".
                var filtersDocument = seriesDocument.Add("components.dimensionFilter", string.Empty);
                foreach (var dimensionFilterValues in metricSeries.DimensionFilter.DimensionValues)
                {
                    var item = string.Format("Id: {0}, Values: {1}", dimensionFilterValues.DimensionId, dimensionFilterValues.ToStringRepresentation());
                    filtersDocument.AddChild(new ReportDocumentItem(item, string.Empty, null));
                }
            }
        }
    }
}
