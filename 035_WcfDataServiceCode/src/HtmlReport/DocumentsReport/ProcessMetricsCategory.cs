/*
 * Builds the "Process metric" section of the documents report: GetDocuments maps each
 * ProcessMetric in the project's storage to a ReportInsightDocument, built on demand by the
 * deferred Select. CreateDocument fills a fixed sequence of entries, with
 * AddProcessDefintionDocumentation turning the metric's definition into one readable sentence and
 * GetStepName resolving step numbers to names in the process the metric is based on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.StateEngine;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class ProcessMetricsCategory : IReportCategory
    {
        public string CategoryName
        {
            get { return "Process metric"; }
        }

        /// <summary>
        /// Any exception, including one from query generation, is recorded on the metric's document
        /// and skips every later entry.
        /// </summary>
        private ReportInsightDocument CreateDocument(ProcessMetric metric, Session session, ProjectStorageHolder project)
        {
            ReportInsightDocument document = ReportInsightDocument.CreateReportDocument(metric);
            try
            {
                document.Add("Description",metric.DocumentDescription);
                DocumentationHelper.AddStorageSettings(document, metric.StorageSettings, true);
                AddProcessDefintionDocumentation(document, metric);
                document.AddReference("Based on", metric.Process.Document);
                // Unlike metric pools, the query here is always generated by the document
                // provider, never taken from stored parts.
                DocumentationHelper.AddQueries(document, ServiceProvider.Instance.DocumentProvider.GenerateQueryForDocument(
                    new ComponentToken(session.Id,project.Project.ProjectId),metric));
                if (metric.ResultFormat != null)
                {
                    document.Add("Format", metric.ResultFormat.Name);
                }
                // The time field is written as the raw TimeDimensionId, not resolved to a name.
                document.Add("Time field", metric.TimeDimensionId);
                DocumentationHelper.AddDimensionItems(document, session, project, metric, "Dimensions", false);
                DocumentationHelper.AddUsages(document, session, project, metric);
            }
            catch (Exception e)
            {
                document.AddError(e);
            }
            return document;
        }

        private void AddProcessDefintionDocumentation(ReportInsightDocument document, ProcessMetric metric)
        {
            // The definition type decides the wording; timing and queue definitions also name
            // their steps, e.g. a timing definition from step 1 to step 3 reads 'Time between
            // steps ' with the two step names and the aggregation's display name.
            if (metric.Definition is ProcessCountDefinition)
            {
                document.Add("Definition","Number of instances");
            }
            else if (metric.Definition is ProcessRatioDefinition)
            {
                document.Add("Definition", "Ratio to the number of all selected instances");
            }
            else if (metric.Definition is ProcessTimingDefinition)
            {
                ProcessTimingDefinition definition = (ProcessTimingDefinition)metric.Definition;
                document.Add("Definition",string.Format("Time between steps '{0}' and '{1}' (Aggregation: {2})",
                    GetStepName(metric.Process.Document, definition.FromStep),
                    GetStepName(metric.Process.Document, definition.ToStep),
                    EnumHelper.GetEnumDisplayName(definition.Aggregation)));
            }
            else if (metric.Definition is ProcessQueueDefinition)
            {
                ProcessQueueDefinition definition = (ProcessQueueDefinition) metric.Definition;
                document.Add("Definition",string.Format("Queue for step '{0}' (Measure: {1})", 
                    GetStepName(metric.Process.Document, definition.Step),
                    EnumHelper.GetEnumDisplayName(definition.Measure)));
            }
            else
            {
                // Any other definition type is recorded as an error instead of a Definition entry.
                document.AddError("Unknown", "Definition");
            }
        }

        /// <summary>
        /// Finds the first step whose Number equals stepNumber and returns its TitleOrEvent; a
        /// number with no matching step gives 'Unknown' instead of failing.
        /// </summary>
        private string GetStepName(Process document,int stepNumber)
        {
            ProcessStep step = document.Steps.FirstOrDefault(s => s.Number == stepNumber);
            return step == null ? "Unknown" : step.TitleOrEvent;
        }

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            return project.Work.GetAllDocuments<ProcessMetric>().Select(metric => CreateDocument(metric, session, project));
        }
    }
}
