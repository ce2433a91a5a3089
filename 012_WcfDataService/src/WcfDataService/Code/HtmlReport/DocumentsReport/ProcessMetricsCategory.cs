/*
 * Supplies the process-metrics category of the report: one document per process metric in the
 * project's work storage. Each document carries the description, storage settings, a text for the
 * definition kind, a reference to the process, generated queries, format, time dimension,
 * dimensions and usages. A failure while filling a document becomes an error entry on that
 * document. Documents are built lazily, as the caller enumerates GetDocuments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

// ReSharper disable once CheckNamespace
namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class ProcessMetricsCategory : IReportCategory
    {
        public string Category => "categories.processMetrics";

        private ReportInsightDocument CreateDocument(ProcessMetric metric, Session session, ProjectStorageHolder project)
        {
            // The document is created before the try block. An exception therefore still leaves a
            // document to return, holding the entries added before the failure plus the error.
            var processMetricDocument = ReportInsightDocument.CreateReportDocument(metric);
            try
            {
                processMetricDocument.Add("description", metric.DocumentDescription);
                DocumentationHelper.AddStorageSettings(processMetricDocument, metric.StorageSettings, true);
                AddProcessDefintionDocumentation(processMetricDocument, metric);
                processMetricDocument.AddReference("basedOn", metric.Process.Document);
                // The query text comes from the document provider, called with a token built from
                // the session id and the project id.
                DocumentationHelper.AddQueries(processMetricDocument,
                                               WebServiceProvider.Instance.DocumentProvider.GenerateQueryForDocument(
                                                                                                                      new ComponentToken(session.Id, project.Project.ProjectId),
                                                                                                                      metric));
                // The format entry is skipped when the metric has no result format.
                if (metric.ResultFormat != null)
                {
                    processMetricDocument.Add("format", metric.ResultFormat.Name);
                }
                processMetricDocument.Add("strings.processMetricEditor.dateTimeField", metric.TimeDimensionId);
                DocumentationHelper.AddDimensionItems(processMetricDocument, session, project, metric, "dimensions", false);
                DocumentationHelper.AddUsages(processMetricDocument, session, project, metric);
            }
            catch (Exception e)
            {
                processMetricDocument.AddError(e);
            }
            return processMetricDocument;
        }

        /// <summary>
        /// Picks a definition text by the definition's runtime type. Timing definitions also get
        /// their from-step and to-step names and their aggregation. Queue definitions get their
        /// step name and measure. A definition of any other type adds nothing.
        /// </summary>
        private void AddProcessDefintionDocumentation(ReportInsightDocument document, ProcessMetric metric)
        {
            if (metric.Definition is ProcessCountDefinition)
            {
                document.AddFormatText("strings.metricEditor.definitionTab", "strings.processMetricEditor.numberOfInstances");
            }
            else if (metric.Definition is ProcessRatioDefinition)
            {
                document.AddFormatText("strings.metricEditor.definitionTab", "strings.processMetricEditor.ratioToNumberOfInstances");
            }
            else if (metric.Definition is ProcessTimingDefinition)
            {
                var timingDefinition = (ProcessTimingDefinition)metric.Definition;
                document.AddFormatText("strings.metricEditor.definitionTab", "processMetric.processTiming",
                                       GetStepName(metric.Process.Document, timingDefinition.FromStep),
                                       GetStepName(metric.Process.Document, timingDefinition.ToStep),
                                       timingDefinition.Aggregation);
            }
            else if (metric.Definition is ProcessQueueDefinition)
            {
                var queueDefinition = (ProcessQueueDefinition)metric.Definition;
                document.AddFormatText("strings.metricEditor.definitionTab", "processMetric.processQueue", 
                                       GetStepName(metric.Process.Document, queueDefinition.Step),
                                       queueDefinition.Measure);
            }
        }

        /// <summary>
        /// Takes the first step whose Number matches. A number with no step gives "Unknown" instead
        /// of failing; for example, step 7 in a process with steps 1 to 5.
        /// </summary>
        private string GetStepName(Process process, int stepNumber)
        {
            var step = process.Steps.FirstOrDefault(step1 => step1.Number == stepNumber);
            return step == null ? "Unknown" : step.TitleOrEvent;
        }

        /// <summary>
        /// Select defers the work, so each enumeration of the result rebuilds every document and
        /// reruns query generation.
        /// </summary>
        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            return project.Work.GetAllDocuments<ProcessMetric>().Select(metric => CreateDocument(metric, session, project));
        }
    }
}
