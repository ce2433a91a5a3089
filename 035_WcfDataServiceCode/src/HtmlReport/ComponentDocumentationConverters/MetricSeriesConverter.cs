/*
 * Adds a "Metric Series" child section for one metric series. The section names the metric group
 * or a reference to the metric, the filter groups that affect the series, and one child row per
 * dimension filter. ComponentConverter calls it once for each metric series of a component.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Helpers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class MetricSeriesConverter
    {
        public static void FillMetricSeriesReport(ReportInsightDocument document, 
                                                  MetricSeries metricSeries,
                                                  Session session, 
                                                  ProjectStorageHolder project)
        {
            var metricSeriesDocument = document.AddChildDocument("Metric Series", false);
            
            // Group-based and single-metric series name their source differently: by group name as
            // text, or by a reference to the metric document.
            if (metricSeries.IsMetricGroupSeries())
            {
                // The as-cast gives null both when no document is attached and when the attached
                // document is not a metric group. In either case "Unknown metric group" is shown.
                var metricGroup = metricSeries.Metric.Document as MetricGroupDocument;
                metricSeriesDocument.Add("Metric group", metricGroup == null ? "Unknown metric group" : metricGroup.Name);

                // Without a known group, the series caption is the only row that still identifies
                // the series.
                if (metricGroup == null)
                {
                    metricSeriesDocument.Add("Series", metricSeries.Appearance.Caption);
                }
            }
            else
            {
                metricSeriesDocument.AddReference("Metric", metricSeries.Metric.Document as DocumentBase);
                // With no metric document, the reference carries nothing useful, so the caption is
                // added to identify the series.
                if (metricSeries.Metric.Document == null)
                {
                    metricSeriesDocument.Add("Series", metricSeries.Appearance.Caption);
                } 
            }

            if (metricSeries.AffectedDriverGroups.Count > 0)
            {
                // Group names are joined with a comma and space. For example, groups A and B give
                // "A, B".
                metricSeriesDocument.Add("Filter groups", string.Join(", ", metricSeries.AffectedDriverGroups));
            }

            // "Dimension Filter" is a heading item with an empty value. Each filtered dimension
            // becomes a child row such as "Id: <dimension id>, Values: <value list>".
            if (metricSeries.DimensionFilter.DimensionValues.Count > 0)
            {
                ReportDocumentItem item = metricSeriesDocument.Add("Dimension Filter", string.Empty);

                foreach (DimensionFilterValues dimensionValue in metricSeries.DimensionFilter.DimensionValues)
                {
                    string filter = string.Format("Id: {0}, Values: {1}", 
                        dimensionValue.DimensionId, dimensionValue.ToStringRepresentation());

                    item.AddChild(new ReportDocumentItem(filter, string.Empty, null, null));
                }
            }
        }
    }
}
