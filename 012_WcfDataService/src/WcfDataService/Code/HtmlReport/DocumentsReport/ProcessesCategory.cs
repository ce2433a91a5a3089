/*
 * Yields one report document per process in the project's work storage, producing each one only as
 * the caller enumerates. Each document gets a link for loading the process scheme snapshot, the
 * description, the steps sorted by number and the process's dimension items under "properties". An
 * exception while filling a process is recorded on its document, which is still yielded.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    class ProcessesCategory : IReportCategory
    {
        public string Category => @"strings.searchItems.processes";

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            foreach (var metric in project.Work.GetAllDocuments<IxbeDor.Insight.DataDefs.Process.Process>())
            {
                var doc = ReportInsightDocument.CreateReportDocument(metric);
                try
                {
                    // The session id, project id and document id are inserted into the query
                    // string with string.Format and are not escaped.
                    string url = string.Format(@"/WcfDataService/HtmlDataService.svc/raw/LoadProcessSchemeSnapshot?sessionId={0}&projectId={1}&documentId={2}",session.Id,project.Project.ProjectId,metric.Id);
                    doc.AddSnapshotDocument(url);

                    doc.Add("description", metric.DocumentDescription);
                    AddSteps(doc, session, project, metric);
                    DocumentationHelper.AddDimensionItems(doc, session, project, metric, "properties", false);
                }
                catch (System.Exception e)
                {
                    doc.AddError(e, null);
                }

                // The yield comes after the try/catch, so a process that failed is still returned,
                // carrying its error entry.
                yield return doc;
            }
        }

        private void AddSteps(ReportInsightDocument document, Session session, ProjectStorageHolder project, IxbeDor.Insight.DataDefs.Process.Process process)
        {
            // Without steps, no steps node is added to the document.
            if (process.Steps.Any())
            {
                var steps = new ReportInsightDocument(@"steps", "steps");
                document.Items.Add(steps);

                // OrderBy is a stable sort, so steps sharing a Number keep their stored order.
                foreach (var step in process.Steps.OrderBy(state => state.Number))
                {
                    var rep = new ReportInsightDocument(step.TitleOrEvent, @"step");
                    steps.Items.Add(rep);

                    if (step.Record != null)
                    {
                        rep.Attributes.Add(new ReportDocumentItem("record", step.Record.Document.Name, null));
                        rep.Attributes.Add(new ReportDocumentItem("recordId", step.Record.Document.Id.ToString(), null));
                    }

                    if (!string.IsNullOrEmpty(step.FieldId))
                        rep.Attributes.Add(new ReportDocumentItem(@"fieldId", step.FieldId));

                    // A display value is appended only when a field value exists. For example,
                    // value "1" with display "Active" gives "1 (Active)", while a display value
                    // with no field value is dropped.
                    if (!string.IsNullOrEmpty(step.FieldValue))
                    {
                        string value = step.FieldValue;
                        if (!string.IsNullOrEmpty(step.FieldDisplayValue))
                            value += string.Format(@" ({0})", step.FieldDisplayValue);

                        rep.Attributes.Add(new ReportDocumentItem(@"fieldValue", value));
                    }
                }
            }
        }
    }
}
