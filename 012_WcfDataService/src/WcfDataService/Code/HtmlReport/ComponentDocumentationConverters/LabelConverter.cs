/*
 * Fills a report document for a label component. It adds the label's HTML after template
 * substitution and a reference list of the metrics and records its template components draw on. It
 * then adds the label's incoming actions through ActionsConverter.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using System.Linq;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    static class LabelConverter
    {
        public static void FillLabelReportDocument(ReportInsightDocument document, LabelComponent labelComponent, Session session, ProjectStorageHolder project)
        {
            document.AddHtml("components.text", labelComponent.ReplaceComponentTemplateText());
            if (labelComponent.TemplateComponents.Count > 0)
            {
                // The reference section is added only when the label has template components, and
                // each component is classified by its first series alone.
                var collection = document.AddReferences("components.labelTemplateComponents");
                foreach (var component in labelComponent.TemplateComponents)
                {
                    // A component with no series, or with a series of another type, gets no
                    // reference entry; metric and record entries are tagged through the
                    // "refCategory" attribute.
                    var series = component.DataDefinition.Series.FirstOrDefault();
                    if (series is MetricSeries)
                    {
                        var metricSeries = (MetricSeries) series;
                        collection.AddChildReference(metricSeries.Metric.Name, metricSeries.Metric.Id).Attributes.Add(new ReportDocumentItem("refCategory", "Metric", null));
                    }
                    else if (series is RecordSeries)
                    {
                        var recordSeries = (RecordSeries) series;
                        collection.AddChildReference(recordSeries.Record.Name, recordSeries.Record.Id).Attributes.Add(new ReportDocumentItem("refCategory", "Record", null));
                    }
                }
            }

            ActionsConverter.FillIncomingActionsReport(document, labelComponent, session, project);
        }

        static string ReplaceComponentTemplateText(this LabelComponent labelComponent)
        {
            string text = labelComponent.Html;
            // Replacements run in sequence on the same string, so each component's template is
            // replaced in the text the earlier components produced.
            foreach (Component component in labelComponent.TemplateComponents)
            {
                text = TextTemplateHelper.ReplaceTemplate(text, TextTemplateHelper.GetTemplate(component.GetLabelTemplateItems()), TextTemplateHelper.GetTemplate(component.GetLabelViewTemplate()));
            }

            return text;
        }
    }
}
